/*
 * Installs a low-level keyboard hook and turns each key-down or key-up message into a
 * KeyEventArgs. The event carries the virtual key combined with the modifiers held at that moment.
 * Subscribers get the arguments by reference, and whatever they leave in Handled is copied back to
 * the hook, which decides whether the key is passed on.
 */
namespace MP3D.Helper
{
    using MediaPortal.Hooks;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The arguments are passed by ref, so a handler may set Handled or replace the instance, and
    /// the caller reads the result back.
    /// </summary>
    public delegate void KeyEventHandlerEx(object sender, ref KeyEventArgs e);

    /// <summary>
    /// A low-level keyboard hook that raises KeyDown and KeyUp with the key and the modifiers held, and
    /// swallows the key when a handler marks it handled.
    /// </summary>
    public class KeyboardHookEx : Hook
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        public KeyboardHookEx() : base(HookType.WH_KEYBOARD_LL)
        {
            this.HookInvoked += new HookDelegate(this.OnHookInvoked);
        }

        public event KeyEventHandlerEx KeyDown;

        public event KeyEventHandlerEx KeyUp;

        private void OnHookInvoked(object sender, HookEventArgs e)
        {
            KeyEventHandlerEx handler;
            // WParam holds the message id. The plain and the SYS variants feed the same event, and
            // any other message returns without touching e.
            switch (e.WParam.ToInt32())
            {
                case WM_KEYDOWN:
                case WM_SYSKEYDOWN:
                    handler = this.KeyDown;
                    break;

                case WM_KEYUP:
                case WM_SYSKEYUP:
                    handler = this.KeyUp;
                    break;

                default:
                    return;
            }
            if (handler != null)
            {
                // The native struct is read only when someone listens, so keys nobody subscribes
                // to cost no marshalling.
                KBDLLHOOKSTRUCT data = (KBDLLHOOKSTRUCT) Marshal.PtrToStructure(e.LParam, typeof(KBDLLHOOKSTRUCT));
                // The modifiers come from the current keyboard state, not from the struct. For
                // example, A pressed with Shift held gives Keys.A | Keys.Shift.
                KeyEventArgs args = new KeyEventArgs((Keys) data.vkCode | Control.ModifierKeys);
                handler(this, ref args);
                // Handled is copied back from args, so a handler that left it false lets the key
                // go on to other applications.
                e.Handled = args.Handled;
            }
        }

        /// <summary>
        /// What lParam points to for a low-level keyboard event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }
    }
}
