// Stand-in for the "3dtv.at Stereo Transformation" DirectShow filter: it keeps the 55 TSTFConfig properties,
// reports DXVA as supported in property 27, takes the current video frame as its input, answers the output
// size from the input size and output method, and prints each property it is set to, as the device shows
// its state. Installed under its DirectShow name with Install().
using System;
using System.Drawing;
using System.Linq;
using DirectShowLib;
using MediaPortal.Player;
using MP3D.Stereoscopic;

namespace StereoTransformation
{
    public class StereoTransformationFilter : IBaseFilter, ISTFConfig
    {
        public const string Name = "3dtv.at Stereo Transformation";

        /// <summary>
        /// The bits of property 27 that report what is supported; the filter alone sets them.
        /// </summary>
        private const int SupportedFlags = 0xFFC00;

        private readonly int[] properties = new int[55];

        public StereoTransformationFilter()
        {
            properties[TSTFConfig.PROP_PERFFLAGS] = TSTFConfig.PERFFLAGS_DXVA2SUPPORTED;
        }

        public static void Install()
        {
            InstalledFilters.Install(Name, () => new StereoTransformationFilter());
        }

        public void GetSTFProperty(int iProperty, out int iValue)
        {
            iValue = properties[iProperty];
        }

        public void SetSTFProperty(int iProperty, int iValue)
        {
            if (iProperty == TSTFConfig.PROP_PERFFLAGS)
                iValue = (iValue & ~SupportedFlags) | (properties[iProperty] & SupportedFlags);
            properties[iProperty] = iValue;
            string name = typeof(TSTFConfig).GetFields().First(f => f.Name.StartsWith("PROP_") && (int)f.GetValue(null) == iProperty).Name;
            Console.WriteLine("{0}: {1} = {2}", Name, name, iValue);
        }

        /// <summary>
        /// The size of the current video frame; 1920x1080 while there is none.
        /// </summary>
        public void GetInputSize(out int iWidth, out int iHeight)
        {
            using (Bitmap frame = FrameGrabber.GetInstance().GetCurrentImage())
            {
                iWidth = frame == null ? 1920 : frame.Width;
                iHeight = frame == null ? 1080 : frame.Height;
            }
        }

        /// <summary>
        /// The input's size, doubled in width or height by the methods that put full-size views side by side
        /// or over-under.
        /// </summary>
        public void GetOutputSize(out int iWidth, out int iHeight)
        {
            GetInputSize(out iWidth, out iHeight);
            if (properties[TSTFConfig.PROP_METHOD] == CONSTS.METHOD_SIDEBYSIDE2)
                iWidth *= 2;
            if (properties[TSTFConfig.PROP_METHOD] == CONSTS.METHOD_OVERUNDER2)
                iHeight *= 2;
        }

        // MP3D calls none of the members below.

        public void GetDefaultSize(out int iWidth, out int iHeight)
        {
            throw new NotSupportedException();
        }

        public void GetSTFConfig(out TSTFConfig settings)
        {
            throw new NotSupportedException();
        }

        public void SetSTFConfig(ref TSTFConfig settings)
        {
            throw new NotSupportedException();
        }

        public void STFCommand(int iCommand, IntPtr data)
        {
            throw new NotSupportedException();
        }

        public void GetDefaultSizeEx(ref TSTFConfig pSettings, out int iWidth, out int iHeight)
        {
            throw new NotSupportedException();
        }

        public void GetOutputSizeEx(ref TSTFConfig settings, out int iWidth, out int iHeight)
        {
            throw new NotSupportedException();
        }

        public void GetOutputSizePerEye(ref TSTFConfig settings, out int iWidth, out int iHeight)
        {
            throw new NotSupportedException();
        }

        public void GetInputAspectRatio(out int iAspectRatioX, out int iAspectRatioY)
        {
            throw new NotSupportedException();
        }
    }
}
