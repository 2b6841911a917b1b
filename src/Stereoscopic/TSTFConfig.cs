/*
 * Holds integer codes and a fixed block of Int32 fields for a configuration record: layout codes,
 * property indices, command codes and several groups of bit flags. The fields iLayout through
 * iFlipFlags follow the order of PROP_LAYOUT (0) through PROP_FLIPFLAGS (22), with iFlags in the
 * place of PROP_FLAGS1. The four tile fields match PROP_HORIZONTALTILES to PROP_RIGHTTILE. Values
 * are plain Int32, so flag groups are combined with OR and tested with AND.
 */
using System;
using System.Runtime.InteropServices;

namespace MP3D.Stereoscopic
{
    public struct TSTFConfig
    {
        /// <summary>
        /// Layout codes run from 0 to 13 without gaps and are distinct values, not bits. OR-ing
        /// them gives another code, for example 1 | 2 = 3 = LAYOUT_SIDEBYSIDE1.
        /// </summary>
        public const Int32 LAYOUT_MONOSCOPIC = 0;
        public const Int32 LAYOUT_INTERLEAVED1 = 1;
        public const Int32 LAYOUT_INTERLEAVED2 = 2;
        public const Int32 LAYOUT_SIDEBYSIDE1 = 3;
        public const Int32 LAYOUT_SIDEBYSIDE2 = 4;
        public const Int32 LAYOUT_OVERUNDER1 = 5;
        public const Int32 LAYOUT_OVERUNDER2 = 6;
        public const Int32 LAYOUT_DUALSTREAM = 7;
        public const Int32 LAYOUT_2DDEPTH = 8;
        public const Int32 LAYOUT_DEPTH2D = 9;
        public const Int32 LAYOUT_TILED = 10;
        public const Int32 LAYOUT_TILEDREVERSED = 11;
        public const Int32 LAYOUT_FRAMESEQENTIALRF = 12;
        public const Int32 LAYOUT_FRAMESEQENTIALLF = 13;

        /// <summary>
        /// Property indices run from 0 to 54 in sequence. Only 0 to 22 and 37 to 40 have a matching
        /// field in this struct.
        /// </summary>
        public const Int32 PROP_LAYOUT = 0;
        public const Int32 PROP_ORDER = 1;
        public const Int32 PROP_METHOD = 2;
        public const Int32 PROP_WIDTH = 3;
        public const Int32 PROP_HEIGHT = 4;
        public const Int32 PROP_INPUTSEPARATION = 5;
        public const Int32 PROP_OUTPUTSEPARATION = 6;
        public const Int32 PROP_CROPLEFT = 7;
        public const Int32 PROP_CROPRIGHT = 8;
        public const Int32 PROP_CROPTOP = 9;
        public const Int32 PROP_CROPBOTTOM = 10;
        public const Int32 PROP_ADJUSTHORIZONTALLY = 11;
        public const Int32 PROP_ADJUSTVERTICALLY = 12;
        public const Int32 PROP_ADJUSTWINDOW = 13;
        public const Int32 PROP_LEFTROTATION = 14;
        public const Int32 PROP_RIGHTROTATION = 15;
        public const Int32 PROP_ASPECTRATIOX = 16;
        public const Int32 PROP_ASPECTRATIOY = 17;
        public const Int32 PROP_ASPECTRATIOFLAGS = 18;
        public const Int32 PROP_FLAGS1 = 19;
        public const Int32 PROP_INPUTFORMATS = 20;
        public const Int32 PROP_OUTPUTFORMATS = 21;
        public const Int32 PROP_FLIPFLAGS = 22;
        public const Int32 PROP_OPTANAREDCYAN_FACTORGREEN = 23;
        public const Int32 PROP_OPTANAREDCYAN_FACTORBLUE = 24;
        public const Int32 PROP_OPTANAREDCYAN_GAMMA = 25;
        public const Int32 PROP_PERFORMANCE = 26;
        public const Int32 PROP_PERFFLAGS = 27;
        public const Int32 PROP_DROPPEDFRAMESDECODER = 28;
        public const Int32 PROP_DROPPEDFRAMESSTF = 29;
        public const Int32 PROP_MULTICPUMODE = 30;
        public const Int32 PROP_NUMTHREADS = 31;
        public const Int32 PROP_NUMINPUTBUFFERS = 32;
        public const Int32 PROP_NUMOUTPUTBUFFERS = 33;
        public const Int32 PROP_INPUTFRAMEDURATION = 34;
        public const Int32 PROP_EXPOSEREFCLOCK = 35;
        public const Int32 PROP_STOREDFRAMEAVAILABLE = 36;
        public const Int32 PROP_HORIZONTALTILES = 37;
        public const Int32 PROP_VERTICALTILES = 38;
        public const Int32 PROP_LEFTTILE = 39;
        public const Int32 PROP_RIGHTTILE = 40;
        public const Int32 PROP_LOWQUALITYFRAMES = 41;
        public const Int32 PROP_PREVENTDROPPEDFRAMES = 42;
        public const Int32 PROP_OPTANAYELLOWBLUE_FACTORRED = 43;
        public const Int32 PROP_OPTANAYELLOWBLUE_FACTORGREEN = 44;
        public const Int32 PROP_OPTANAYELLOWBLUE_GAMMA = 45;
        public const Int32 PROP_OPTANAGREENPURPLE_FACTORRED = 46;
        public const Int32 PROP_OPTANAGREENPURPLE_FACTORBLUE = 47;
        public const Int32 PROP_OPTANAGREENPURPLE_GAMMA = 48;
        public const Int32 PROP_RENDEREROVERRIDE = 49;
        public const Int32 PROP_LOWRESMODE = 50;
        public const Int32 PROP_STILLMODE = 51;
        public const Int32 PROP_SENSIODECODINGMODE = 52;
        public const Int32 PROP_OUTPUTFRAMEDURATION = 53;
        public const Int32 PROP_MONOOVERRIDE = 54;

        /// <summary>
        /// Command codes are a separate numbering, so a value of 0 here shares its number with
        /// PROP_LAYOUT but not its meaning.
        /// </summary>
        public const Int32 STF_COMMAND_CHECKMONITOR = 0;
        public const Int32 STF_COMMAND_SENDSTOREDFRAME = 1;

        /// <summary>
        /// Single-bit flags that can be combined, for example ARFLAGS_INPUTHALFWIDTH |
        /// ARFLAGS_INPUTHALFHEIGHT = 0x03.
        /// </summary>
        public const Int32 ARFLAGS_INPUTHALFWIDTH = 0x01;
        public const Int32 ARFLAGS_INPUTHALFHEIGHT = 0x02;
        public const Int32 ARFLAGS_OUTPUTHALFWIDTH = 0x04;
        public const Int32 ARFLAGS_OUTPUTHALFHEIGHT = 0x08;

        /// <summary>
        /// Bits for iFlags. No flag uses 0x08, so the values jump from 0x04 to 0x10.
        /// </summary>
        public const Int32 FLAGS_DEINTERLACE = 0x01;
        public const Int32 FLAGS_SWAPLEFTRIGHT = 0x02;
        public const Int32 FLAGS_USEASPECTRATIOFORDEFAULTSIZE = 0x04;
        public const Int32 FLAGS_REMOVETIMESTAMPS = 0x10;
        public const Int32 FLAGS_SENSIODECODING = 0x20;
        public const Int32 FLAGS_TIMINGLEFTAHEAD = 0x40;
        public const Int32 FLAGS_TIMINGRIGHTAHEAD = 0x80;

        /// <summary>
        /// PERFFLAGS form three ten-bit groups in one Int32: the USE bits sit in bits 0 to 9,
        /// SUPPORTED in bits 10 to 19 and INUSE in bits 20 to 29. Each feature keeps its place in
        /// every group, so USESSE2 0x004 &lt;&lt; 10 = 0x01000 = SSE2SUPPORTED, and &lt;&lt; 20 =
        /// 0x400000 = SSE2INUSE.
        /// </summary>
        public const Int32 PERFFLAGS_USEMMX = 0x001;
        public const Int32 PERFFLAGS_USESSE = 0x002;
        public const Int32 PERFFLAGS_USESSE2 = 0x004;
        public const Int32 PERFFLAGS_USESSE3 = 0x008;
        public const Int32 PERFFLAGS_USERES1 = 0x010;
        public const Int32 PERFFLAGS_USERES2 = 0x020;
        public const Int32 PERFFLAGS_USERES3 = 0x040;
        public const Int32 PERFFLAGS_USERES4 = 0x080;
        public const Int32 PERFFLAGS_USERES5 = 0x100;
        public const Int32 PERFFLAGS_USEDXVA2 = 0x200;

        public const Int32 PERFFLAGS_MMXSUPPORTED = 0x00400;
        public const Int32 PERFFLAGS_SSESUPPORTED = 0x00800;
        public const Int32 PERFFLAGS_SSE2SUPPORTED = 0x01000;
        public const Int32 PERFFLAGS_SSE3SUPPORTED = 0x02000;
        public const Int32 PERFFLAGS_RES1SUPPORTED = 0x04000;
        public const Int32 PERFFLAGS_RES2SUPPORTED = 0x08000;
        public const Int32 PERFFLAGS_RES3SUPPORTED = 0x10000;
        public const Int32 PERFFLAGS_RES4SUPPORTED = 0x20000;
        public const Int32 PERFFLAGS_RES5SUPPORTED = 0x40000;
        public const Int32 PERFFLAGS_DXVA2SUPPORTED = 0x80000;

        /// <summary>
        /// The highest INUSE bit is 0x20000000 (bit 29), so every group stays below the Int32 sign
        /// bit.
        /// </summary>
        public const Int32 PERFFLAGS_MMXINUSE = 0x100000;
        public const Int32 PERFFLAGS_SSEINUSE = 0x200000;
        public const Int32 PERFFLAGS_SSE2INUSE = 0x400000;
        public const Int32 PERFFLAGS_SSE3INUSE = 0x800000;
        public const Int32 PERFFLAGS_RES1INUSE = 0x1000000;
        public const Int32 PERFFLAGS_RES2INUSE = 0x2000000;
        public const Int32 PERFFLAGS_RES3INUSE = 0x4000000;
        public const Int32 PERFFLAGS_RES4INUSE = 0x8000000;
        public const Int32 PERFFLAGS_RES5INUSE = 0x10000000;
        public const Int32 PERFFLAGS_DXVA2INUSE = 0x20000000;

        /// <summary>
        /// One bit per pixel format, from 0x0001 to 0x0800, so a set of formats is a mask.
        /// </summary>
        public const Int32 FORMAT_RGB24 = 0x0001;
        public const Int32 FORMAT_RGB32 = 0x0002;
        public const Int32 FORMAT_YUY2 = 0x0004;
        public const Int32 FORMAT_UYVY = 0x0008;
        public const Int32 FORMAT_YV12 = 0x0010;
        public const Int32 FORMAT_I420 = 0x0020;
        public const Int32 FORMAT_IYUV = 0x0040;
        public const Int32 FORMAT_P420 = 0x0080;
        public const Int32 FORMAT_P422 = 0x0100;
        public const Int32 FORMAT_P444 = 0x0200;
        public const Int32 FORMAT_NV12 = 0x0400;
        public const Int32 FORMAT_ARGB = 0x0800;
        /// <summary>
        /// 0x0CFF is bits 0x001 to 0x080 plus NV12 (0x400) and ARGB (0x800), which leaves out P422
        /// and P444.
        /// </summary>
        public const Int32 FORMAT_ALL = 0x0CFF;
        /// <summary>
        /// 0x0C7F also drops P420: it is bits 0x001 to 0x040 plus NV12 and ARGB.
        /// </summary>
        public const Int32 FORMAT_ALLINPUT = 0x0C7F;
        /// <summary>
        /// 0x01F7 sets RGB24, RGB32, YUY2, YV12, I420, IYUV, P420 and P422. It leaves out UYVY,
        /// P444, NV12 and ARGB.
        /// </summary>
        public const Int32 FORMAT_ALLOUTPUT = 0x01F7;

        /// <summary>
        /// Two bits per side, horizontal then vertical, so flipping the left side both ways is
        /// 0x0001 | 0x0002 = 0x0003.
        /// </summary>
        public const Int32 FLIPFLAGS_FLIPLEFTHORIZONTALLY = 0x0001;
        public const Int32 FLIPFLAGS_FLIPLEFTVERTICALLY = 0x0002;
        public const Int32 FLIPFLAGS_FLIPRIGHTHORIZONTALLY = 0x0004;
        public const Int32 FLIPFLAGS_FLIPRIGHTVERTICALLY = 0x0008;

        /// <summary>
        /// Rotation codes 0 to 3 are exclusive values, not flags.
        /// </summary>
        public const Int32 ROTATED_NONE = 0;
        public const Int32 ROTATED_LEFT = 1;
        public const Int32 ROTATED_RIGHT = 2;
        public const Int32 ROTATED_TURNED = 3;

        public const Int32 SENSIODECODINGMODE_SENSIO = 0;
        public const Int32 SENSIODECODINGMODE_BREIDE = 1;
        public const Int32 SENSIODECODINGMODE_SENSIODEMO = 2;
        public const Int32 SENSIODECODINGMODE_BREIDEDEMO = 3;
        public const Int32 SENSIODECODINGMODE_SENSIOVSBREIDE = 4;

        /// <summary>
        /// With 28 Int32 fields and no other instance members, the struct marshals to 28 × 4 = 112
        /// bytes, the size the constructor stores here. The fields must keep this order and type
        /// for that layout to hold.
        /// </summary>
        public Int32 iSize;
        public Int32 iLayout;
        public Int32 iOrder;
        public Int32 iMethod;
        public Int32 iWidth;
        public Int32 iHeight;
        public Int32 iInputSeparation;
        public Int32 iOutputSeparation;
        public Int32 iCropLeft;
        public Int32 iCropRight;
        public Int32 iCropTop;
        public Int32 iCropBottom;
        public Int32 iAdjustHorizontally;
        public Int32 iAdjustVertically;
        public Int32 iAdjustWindow;
        public Int32 iLeftRotation;
        public Int32 iRightRotation;
        public Int32 iAspectRatioX;
        public Int32 iAspectRatioY;
        public Int32 iAspectRatioFlags;
        public Int32 iFlags;
        public Int32 iInputFormats;
        public Int32 iOutputFormats;
        public Int32 iFlipFlags;
        public Int32 iHorzTiles;
        public Int32 iVertTiles;
        public Int32 iLeftTile;
        public Int32 iRightTile;

        /// <summary>
        /// A struct at this language level can't declare a parameterless constructor, so the string
        /// argument only selects this initializer and is never read. new TSTFConfig() or
        /// default(TSTFConfig) skips it, leaving iSize, the format masks and the tile fields at 0.
        /// </summary>
        public TSTFConfig(string unused)
        {
            iSize = Marshal.SizeOf(typeof(TSTFConfig));
            iLayout = 0;
            iOrder = 0;
            iMethod = 0;
            iWidth = 0;
            iHeight = 0;
            iInputSeparation = 0;
            iOutputSeparation = 0;
            iCropLeft = 0;
            iCropRight = 0;
            iCropTop = 0;
            iCropBottom = 0;
            iAdjustHorizontally = 0;
            iAdjustVertically = 0;
            iAdjustWindow = 0;
            iLeftRotation = 0;
            iRightRotation = 0;
            iAspectRatioX = 0;
            iAspectRatioY = 0;
            iAspectRatioFlags = 0;
            iFlags = 0;
            // Besides iSize, only the two format masks and the four tile fields get non-zero
            // defaults.
            iInputFormats = FORMAT_ALLINPUT;
            iOutputFormats = FORMAT_ALLOUTPUT;
            iFlipFlags = 0;
            iHorzTiles = 4;
            iVertTiles = 2;
            iLeftTile = 1;
            iRightTile = 2;
        }
    }
}
