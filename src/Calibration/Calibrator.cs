using System;
using System.Reflection;

using MediaPortal.GUI.Library;
using MediaPortal.Dialogs;
using MP3D.Stereoscopic;

namespace MP3D.Calibration
{
	/// <summary>
	/// Changes global GUIGraphicsContext zoom and offsets and wraps GUILayerManager layers. Dispose
	/// restores both, so every instance must be disposed.
	/// </summary>
	public class Calibrator : IDisposable
	{
		private readonly int originalOffsetX;
		private readonly int originalOffsetY;
		private readonly float originalZoomHorizontal;
		private readonly float originalZoomVertical;
		private bool disposing = false;
		private IRenderLayer[] layers = new IRenderLayer[15];
		private int outputFormat;

		/// <summary>
		/// Captures the context before anything changes it. Dispose restores exactly these values.
		/// </summary>
		public Calibrator()
		{
			originalZoomHorizontal = GUIGraphicsContext.ZoomHorizontal;
			originalZoomVertical = GUIGraphicsContext.ZoomVertical;
			originalOffsetX = GUIGraphicsContext.OffsetX;
			originalOffsetY = GUIGraphicsContext.OffsetY;
		}

		/// <summary>
		/// The X - offset used when rendering left side
		/// </summary>
		public int FirstOffsetX { get; set; }

		/// <summary>
		/// The Y - offset used when rendering left side
		/// </summary>
		public int FirstOffsetY { get; set; }

		/// <summary>
		/// The output format that offsets are calculated for.
		/// </summary>
		public int OutputFormat
		{
			get
			{
				return outputFormat;
			}
			// Setting the format immediately rewrites the global zoom and all four offsets.
			set
			{
				outputFormat = value;
				CalculateOffsets();
			}
		}

        /// <summary>
        /// The X - offset used when rendering right side
        /// </summary>
        public int SecondOffsetX { get; set; }

		/// <summary>
		/// The Y - offset used when rendering right side
		/// </summary>
		public int SecondOffsetY { get; set; }

		public void Start()
		{
			HookLayers();
			GUIWindowManager.Receivers += OnGuiWindowManagerReceivers;
		}

		public void Dispose()
		{
			disposing = true;
			GUIWindowManager.Receivers -= OnGuiWindowManagerReceivers;
			GUIGraphicsContext.ZoomHorizontal = originalZoomHorizontal;
			GUIGraphicsContext.ZoomVertical = originalZoomVertical;
			GUIGraphicsContext.OffsetX = originalOffsetX;
			GUIGraphicsContext.OffsetY = originalOffsetY;
			UnHookLayers();
		}

		/// <summary>
		/// Side by side halves horizontal zoom and puts the second view in the right half. Over/under
		/// does the same vertically. The origin offset is halved too, because it is
		/// scaled by the halved zoom. For example, Width 1920 and OffsetX 10 give SecondOffsetX 960
		/// + 5 = 965.
		/// </summary>
		private void CalculateOffsets()
		{
			switch (OutputFormat)
			{
				case CONSTS.METHOD_SIDEBYSIDE1:
				case CONSTS.METHOD_SIDEBYSIDE2:
					GUIGraphicsContext.ZoomHorizontal = originalZoomHorizontal/2;
					GUIGraphicsContext.ZoomVertical = originalZoomVertical;
                    FirstOffsetX = originalOffsetX;
                    FirstOffsetY = originalOffsetY;
					SecondOffsetX = GUIGraphicsContext.Width/2 + originalOffsetX/2;
					SecondOffsetY = originalOffsetY;
					break;
				case CONSTS.METHOD_OVERUNDER1:
				case CONSTS.METHOD_OVERUNDER2:
					GUIGraphicsContext.ZoomHorizontal = originalZoomHorizontal;
					GUIGraphicsContext.ZoomVertical = originalZoomVertical/2;
					FirstOffsetX = originalOffsetX;
					FirstOffsetY = originalOffsetY;
					SecondOffsetX = originalOffsetX;
					SecondOffsetY = GUIGraphicsContext.Height/2 + originalOffsetY/2;
					break;
				default:
					GUIGraphicsContext.ZoomHorizontal = originalZoomHorizontal;
					GUIGraphicsContext.ZoomVertical = originalZoomVertical;
					FirstOffsetX = originalOffsetX;
					FirstOffsetY = originalOffsetY;
					SecondOffsetX = originalOffsetX;
					SecondOffsetY = originalOffsetY;
					break;
			}
		}

        /// <summary>
        /// Uses reflection to get a hold of the layers in GUILayerManager
        /// </summary>
        private void GetLayersFromReflection()
        {
            // The _layers field is private. If it is not found, the previous array is kept.
            FieldInfo layerField = typeof(GUILayerManager).GetField("_layers", BindingFlags.Static | BindingFlags.NonPublic);
            if (layerField != null)
                layers = (IRenderLayer[])layerField.GetValue(null);
        }

        /// <summary>
        /// This method obscures the 3D dirtyness when rendering layers,
        /// that normally will break the rendering pipeline.
        /// </summary>
        /// <param name="layer">The layer that should be hooked.</param>
        /// <returns></returns>
        private IRenderLayer HookLayer(IRenderLayer layer)
        {
            // Only hook for some layers
            if (ShouldHookLayer(layer))
            {
                RenderStereoscopicLayer stereoscopicLayer = new RenderStereoscopicLayer();
                stereoscopicLayer.BaseClass = layer;
                layer = stereoscopicLayer;
                stereoscopicLayer.RenderLayerRequested += OnRenderLayerRequested;

                if (stereoscopicLayer.BaseClass is GUIWindow)
                {
                    GUIWindow window = (GUIWindow)stereoscopicLayer.BaseClass;
                    // This throws if OnWindowLoaded cannot be found. Reloading the window makes
                    // its controls pick up the new layer.
                    window.GetType().GetMethod("OnWindowLoaded", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                    window.ResetAllControls();
                }
            }
            return layer;
        }

		private void HookLayers()
		{
			GetLayersFromReflection();

			// Can be called repeatedly. ShouldHookLayer skips layers already wrapped, so nothing
			// is double-wrapped.
			for (int index = 0; index < layers.Length; index++)
			{
				layers[index] = HookLayer(layers[index]);
			}
		}

        private void OnGuiWindowManagerReceivers(GUIMessage message)
        {
            if (message.Message == GUIMessage.MessageType.GUI_MSG_WINDOW_INIT || message.Message == GUIMessage.MessageType.GUI_MSG_VIDEO_START)
            {
				GUIWindow targetWindow = GUIWindowManager.GetWindow(message.TargetWindowId);
				if (targetWindow is GUIDialogWindow)
				{
					// Dialogs register new layers when they open, so the wrapping must be repeated
					// for them.
					HookLayers();
				}
            }
        }

        private void OnRenderLayerRequested(IRenderLayer layer, float timePassed)
        {
            // Stops drawing while Dispose is restoring the context.
            if (disposing)
                return;

            // The first view is drawn, then the second. Both use the same layer with only the
            // offsets changed.
            GUIGraphicsContext.OffsetX = FirstOffsetX;
            GUIGraphicsContext.OffsetY = FirstOffsetY;
            layer.RenderLayer(timePassed);
			// A 3D patch to GUILayerManager causes Z order problems when rendering top and bottom images.
			// Presenting the fonts here keeps the order of rendered fonts.
            GUIFontManager.Present(); 

            GUIGraphicsContext.OffsetX = SecondOffsetX;
            GUIGraphicsContext.OffsetY = SecondOffsetY;
            layer.RenderLayer(timePassed);
        }

        /// <summary>
        /// Determines if bending a layer is needed. Basically this
        /// method returns if our original assumption that doubleheight/width graphics
        /// contexts would break for a certain layer.
        /// </summary>
        /// <param name="layer">The layer to test</param>
        /// <returns><b>true</b> if the layer should have serialized rendering instead of
        /// rendering outside calculated bounds (breaking the render pipeline).</returns>
        private bool ShouldHookLayer(IRenderLayer layer)
        {
            // Null slots and already wrapped layers are left alone.
            return !(layer is RenderStereoscopicLayer) && layer != null;
        }

        /// <summary>
        /// Restores the original layer
        /// </summary>
        /// <param name="layer">The layer that is hooked.</param>
        /// <returns>The original (restored) layer.</returns>
        private IRenderLayer UnHookLayer(IRenderLayer layer)
        {
            IRenderLayer originalLayer = layer;
            if (layer is RenderStereoscopicLayer)
            {
                RenderStereoscopicLayer stereoscopicLayer = (RenderStereoscopicLayer)layer;
                originalLayer = stereoscopicLayer.BaseClass;
                stereoscopicLayer.RenderLayerRequested -= OnRenderLayerRequested;


                if (originalLayer is GUIWindow)
                {
                    GUIWindow window = (GUIWindow)originalLayer;
                    window.GetType().GetMethod("OnWindowLoaded", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                    window.ResetAllControls();
                }

            }
            return originalLayer;
        }

        /// <summary>
        /// Unhooks all layers.
        /// </summary>
        /// <seealso cref="HookLayers"/>
        private void UnHookLayers()
        {
            GetLayersFromReflection();

            for (int index = 0; index < layers.Length; index++)
            {
                layers[index] = UnHookLayer(layers[index]);
                // Each slot index is cast to LayerType, so the array order must match that enum.
                GUILayerManager.RegisterLayer(layers[index], (GUILayerManager.LayerType) index);
            }

            // Reloads the array, because RegisterLayer may have changed what the field holds.
            GetLayersFromReflection();
        }
    }
}
