/*
 * Holds the integer codes used for stereoscopic output, grouped by name prefix: glasses control,
 * event codes, output methods, property ids and render modes.
 */
namespace MP3D.Stereoscopic
{
    /// <summary>
    /// The groups share numeric values: 3 is GLASSESCONTROL_BLC, EVENT_CLOSEREQUEST,
    /// METHOD_DUALOUTPUT, PROP_RENDERMODE and RENDERMODE_DIRECTXEXCL. A bare int therefore does not
    /// tell which group it belongs to, and the field it is stored in must say.
    /// </summary>
    public struct CONSTS
    {
        /// <summary>
        /// The GLASSESCONTROL_ values cover 0 through 6 with each used once, though BLC, SOCKET and
        /// CMO are declared further down.
        /// </summary>
        public const int GLASSESCONTROL_ED = 2;
        public const int GLASSESCONTROL_NONE = 0;
        public const int GLASSESCONTROL_RTSDTR = 4;
        public const int GLASSESCONTROL_VR920 = 1;
        /// <summary>
        /// The EVENT_ codes run from 0 to 3.
        /// </summary>
        public const int EVENT_CLOSEREQUEST = 3;
        public const int EVENT_LOSTFOCUS = 0;
        public const int EVENT_NOD3DDEVICE = 2;
        public const int EVENT_OUTOFVIDEOMEM = 1;
        public const int GLASSESCONTROL_BLC = 3;
        /// <summary>
        /// The METHOD_ values are written in mixed hex and decimal, but together they use each
        /// number from 0 to 0x35 (53) exactly once. For example, the COLORANA run is 0x27, 40, 0x29
        /// to 0x2c, which is 39 to 44 in a row.
        /// </summary>
        public const int METHOD_CHECKERBOARD1 = 0x15;
        public const int METHOD_CHECKERBOARD2 = 0x16;
        public const int METHOD_COLORANA1 = 0x27;
        public const int METHOD_COLORANA2 = 40;
        public const int METHOD_COLORANA3 = 0x29;
        public const int METHOD_COLORANA4 = 0x2a;
        public const int METHOD_COLORANA5 = 0x2b;
        public const int METHOD_COLORANA6 = 0x2c;
        public const int METHOD_DUALOUTPUT = 3;
        public const int METHOD_DXDUALSCREEN = 0x35;
        public const int METHOD_GREYANA1 = 0x1b;
        public const int METHOD_GREYANA2 = 0x1c;
        public const int METHOD_GREYANA3 = 0x1d;
        public const int METHOD_GREYANA4 = 30;
        public const int METHOD_GREYANA5 = 0x1f;
        public const int METHOD_GREYANA6 = 0x20;
        public const int METHOD_IZ3D07GLASSES = 10;
        public const int METHOD_IZ3D09GLASSES = 11;
        public const int METHOD_INTERLEAVED1 = 0x11;
        public const int METHOD_INTERLEAVED2 = 0x12;
        public const int METHOD_INTERLEAVED3 = 0x13;
        public const int METHOD_INTERLEAVED4 = 20;
        public const int METHOD_MONOSCOPIC1 = 1;
        public const int METHOD_MONOSCOPIC2 = 2;
        public const int METHOD_NVIDIA = 5;
        public const int METHOD_OPENGL = 6;
        public const int METHOD_OPTANA1 = 0x2d;
        public const int METHOD_OPTANA2 = 0x2e;
        public const int METHOD_OPTANA3 = 0x2f;
        public const int METHOD_OPTANA4 = 0x30;
        public const int METHOD_OPTANA5 = 0x31;
        public const int METHOD_OPTANA6 = 50;
        public const int METHOD_OVERUNDER1 = 15;
        public const int METHOD_OVERUNDER2 = 0x10;
        public const int METHOD_PUREANA1 = 0x17;
        public const int METHOD_PUREANA2 = 0x18;
        public const int METHOD_PUREANA3 = 0x19;
        public const int METHOD_PUREANA4 = 0x1a;
        public const int METHOD_SHADEANA1 = 0x21;
        public const int METHOD_SHADEANA2 = 0x22;
        public const int METHOD_SHADEANA3 = 0x23;
        public const int METHOD_SHADEANA4 = 0x24;
        public const int METHOD_SHADEANA5 = 0x25;
        public const int METHOD_SHADEANA6 = 0x26;
        public const int METHOD_SHARP = 8;
        public const int METHOD_SIDEBYSIDE1 = 13;
        public const int METHOD_SIDEBYSIDE2 = 14;
        public const int METHOD_SIS = 12;
        public const int METHOD_SOFTPAGEFLIP = 7;
        public const int METHOD_SOURCE = 0;
        public const int METHOD_STEREOBRIGHT = 4;
        public const int METHOD_STEREOBRIGHTLEFT = 0x33;
        public const int METHOD_STEREOBRIGHTRIGHT = 0x34;
        public const int METHOD_TRIDELITY = 9;
        /// <summary>
        /// The PROP_ ids run from 0 to 4, and each value is used once.
        /// </summary>
        public const int PROP_CANCLOSE = 4;
        public const int PROP_EVENTCODE = 2;
        public const int PROP_GLASSESCONTROL = 0;
        public const int PROP_LATENESS = 1;
        public const int PROP_RENDERMODE = 3;
        /// <summary>
        /// The RENDERMODE_ values run from 0 to 4. NONE is 0.
        /// </summary>
        public const int RENDERMODE_DIRECTX = 2;
        public const int RENDERMODE_DIRECTXEXCL = 3;
        public const int RENDERMODE_GDI = 1;
        public const int RENDERMODE_NONE = 0;
        public const int RENDERMODE_OPENGL = 4;
        public const int GLASSESCONTROL_SOCKET = 5;
        public const int GLASSESCONTROL_CMO = 6;
    }
}
