// Stand-in for MediaPortal's MediaPortal.Hooks (Core.dll): a Windows hook. An enabled hook is installed; the
// host (the example here, Windows in MediaPortal) delivers each event to every installed hook of its type
// through Hook.Call, as the hook chain does.
using System;
using System.Collections.Generic;

namespace MediaPortal.Hooks
{
    public enum HookType
    {
        WH_KEYBOARD_LL = 13
    }

    public class HookEventArgs : EventArgs
    {
        public HookEventArgs(IntPtr wParam, IntPtr lParam)
        {
            WParam = wParam;
            LParam = lParam;
        }

        /// <summary>
        /// Set by a handler to swallow the event, so that it goes no further down the chain.
        /// </summary>
        public bool Handled { get; set; }

        public IntPtr LParam { get; private set; }

        public IntPtr WParam { get; private set; }
    }

    public delegate void HookDelegate(object sender, HookEventArgs e);

    public class Hook
    {
        private static readonly List<Hook> installed = new List<Hook>();
        private readonly HookType hookType;

        public Hook(HookType hookType)
        {
            this.hookType = hookType;
        }

        public event HookDelegate HookInvoked;

        public bool IsEnabled
        {
            get
            {
                lock (installed)
                    return installed.Contains(this);
            }
            set
            {
                lock (installed)
                {
                    installed.Remove(this);
                    if (value)
                        installed.Insert(0, this);
                }
            }
        }

        /// <summary>
        /// Runs the chain of installed hooks of that type, the last installed first, until one handles the
        /// event; true when one did.
        /// </summary>
        public static bool Call(HookType hookType, IntPtr wParam, IntPtr lParam)
        {
            List<Hook> chain;
            lock (installed)
                chain = installed.FindAll(h => h.hookType == hookType);
            foreach (Hook hook in chain)
            {
                HookEventArgs e = new HookEventArgs(wParam, lParam);
                HookDelegate handler = hook.HookInvoked;
                if (handler != null)
                    handler(hook, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }
    }
}
