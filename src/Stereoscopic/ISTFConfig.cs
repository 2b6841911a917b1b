using System;
using System.Runtime.InteropServices;

namespace MP3D.Stereoscopic
{
    /// <summary>
    /// The GUID must match the native filter's interface ID exactly, and the method order must
    /// follow its vtable, since COM calls these slots by position; reordering, inserting or
    /// removing a method calls the wrong native entry. InterfaceIsIUnknown means no IDispatch slots
    /// precede them.
    /// </summary>
    [Guid("93D31BE0-F8BA-4a16-9C4F-BA16714C406C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISTFConfig
    {
        // Get Settings
        void GetSTFConfig(out TSTFConfig settings);

        // Set Settings
        void SetSTFConfig([In] ref TSTFConfig settings);

        // Get Property
        void GetSTFProperty(int iProperty, out int iValue);

        // Set Property
        void SetSTFProperty(int iProperty, int iValue);

        // Command
        void STFCommand([In] int iCommand, IntPtr data);

        // Get Default Size
        void GetDefaultSize(out int iWidth, out int iHeight);

        // Get Default Size Extended
        void GetDefaultSizeEx([In] ref TSTFConfig pSettings, out int iWidth, out int iHeight);

        // Get Proper Output Size
        void GetOutputSize(out int iWidth, out int iHeight);

        // Get Proper Output Size Extended
        void GetOutputSizeEx([In] ref TSTFConfig settings, out int iWidth, out int iHeight);

        // Get Proper Output Size Per Eye
        void GetOutputSizePerEye([In] ref TSTFConfig settings, out int iWidth, out int iHeight);

        // Get Proper Input Size
        void GetInputSize(out int iWidth, out int iHeight);

        // Get input aspect ratio
        void GetInputAspectRatio(out int iAspectRatioX, out int iAspectRatioY);
    }
}
