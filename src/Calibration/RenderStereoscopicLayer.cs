/*
 * Stands in for an IRenderLayer: each render call is not drawn here but raised as
 * RenderLayerRequested, handing the wrapped BaseClass to the subscriber, while ShouldRenderLayer
 * defers to that wrapped layer.
 */
using MediaPortal.GUI.Library;

namespace MP3D.Calibration
{
    public class RenderStereoscopicLayer : IRenderLayer
    {
        public delegate void RenderLayerRequestedHandler(IRenderLayer layer, float timePassed);
        public event RenderLayerRequestedHandler RenderLayerRequested;
        
        public IRenderLayer BaseClass { get; set; }
        
        public void RenderLayer(float timePassed)
        {
            // The event is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invoke. With no subscriber, nothing is drawn for
            // this layer.
            var renderLayerRequested = RenderLayerRequested;
            if (renderLayerRequested != null)
            {
                renderLayerRequested(BaseClass, timePassed);
            }
        }
        
        public bool ShouldRenderLayer()
        {
            // BaseClass must be assigned before the layer is asked, because its answer is passed
            // straight through.
            return BaseClass.ShouldRenderLayer();
        }
    }
}
