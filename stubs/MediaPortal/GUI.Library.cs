// Stand-in for MediaPortal's MediaPortal.GUI.Library (Core.dll): plug-in interfaces, messages, the window
// manager, the graphics context, render layers and skin windows, reduced to what MP3D and the example call.
// Rendering prints what a window draws instead of drawing it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MediaPortal.GUI.Library
{
    public delegate void SendMessageHandler(GUIMessage message);

    public interface ISetupForm
    {
        string PluginName();
        string Description();
        string Author();
        void ShowPlugin();
        bool CanEnable();
        int GetWindowId();
        bool DefaultEnabled();
        bool HasSetup();
        bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
    }

    public interface IShowPlugin
    {
        bool ShowDefaultHome();
    }

    public interface IPlugin
    {
        void Start();
        void Stop();
    }

    public interface IRenderLayer
    {
        bool ShouldRenderLayer();
        void RenderLayer(float timePassed);
    }

    /// <summary>
    /// Names the embedded resources the host loads as the plug-in's enabled and disabled icons.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginIconsAttribute : Attribute
    {
        public PluginIconsAttribute(string activatedResourceName, string deactivatedResourceName)
        {
            ActivatedResourceName = activatedResourceName;
            DeactivatedResourceName = deactivatedResourceName;
        }

        public string ActivatedResourceName { get; private set; }

        public string DeactivatedResourceName { get; private set; }
    }

    /// <summary>
    /// Writes the host's log to standard error.
    /// </summary>
    public static class Log
    {
        public static void Debug(string format, params object[] arg)
        {
            Write("Debug", format, arg);
        }

        public static void Warn(string format, params object[] arg)
        {
            Write("Warn", format, arg);
        }

        public static void Error(string format, params object[] arg)
        {
            Write("Error", format, arg);
        }

        private static void Write(string level, string format, object[] arg)
        {
            Console.Error.WriteLine("[{0}] {1}", level, arg.Length == 0 ? format : string.Format(format, arg));
        }
    }

    public class GUIMessage
    {
        public enum MessageType
        {
            GUI_MSG_WINDOW_INIT,
            GUI_MSG_SETFOCUS,
            GUI_MSG_PLAYBACK_STARTED,
            GUI_MSG_VIDEO_START,
            GUI_MSG_USER
        }

        public GUIMessage()
        {
        }

        /// <summary>
        /// senderId, controlId and param2 are dropped here, while MediaPortal's message keeps all
        /// three.
        /// </summary>
        public GUIMessage(MessageType message, int targetWindowId, int senderId, int controlId, int param1, int param2, object obj)
        {
            Message = message;
            TargetWindowId = targetWindowId;
            Param1 = param1;
            Object = obj;
        }

        public MessageType Message { get; set; }

        public object Object { get; set; }

        public int Param1 { get; set; }

        public bool SendToTargetWindow { get; set; }

        public int TargetWindowId { get; set; }
    }

    /// <summary>
    /// Windows by id, the active window, and the message queue that the host's main loop empties.
    /// </summary>
    public static class GUIWindowManager
    {
        public delegate void WindowActivationHandler(int windowId);

        private static readonly Queue<GUIMessage> threadMessages = new Queue<GUIMessage>();
        private static readonly Dictionary<int, GUIWindow> windows = new Dictionary<int, GUIWindow>();
        private static int previousWindow;

        public static event WindowActivationHandler OnActivateWindow;

        public static event SendMessageHandler Receivers;

        public static int ActiveWindow { get; private set; }

        public static void Add(GUIWindow window)
        {
            windows[window.GetID] = window;
        }

        public static GUIWindow GetWindow(int windowId)
        {
            GUIWindow window;
            return windows.TryGetValue(windowId, out window) ? window : null;
        }

        public static int GetPreviousActiveWindow()
        {
            return previousWindow;
        }

        /// <summary>
        /// This stub only swaps the Gui layer and raises OnActivateWindow; MediaPortal also
        /// deinitializes the old window and sends the new one GUI_MSG_WINDOW_INIT.
        /// </summary>
        public static void ActivateWindow(int windowId)
        {
            previousWindow = ActiveWindow;
            ActiveWindow = windowId;
            GUILayerManager.RegisterLayer(GetWindow(windowId), GUILayerManager.LayerType.Gui);
            WindowActivationHandler handler = OnActivateWindow;
            if (handler != null)
                handler(windowId);
        }

        public static void SendMessage(GUIMessage message)
        {
            SendMessageHandler handler = Receivers;
            if (handler != null)
                handler(message);
            Player.g_Player.OnMessage(message);
        }

        public static void SendThreadMessage(GUIMessage message)
        {
            lock (threadMessages)
                threadMessages.Enqueue(message);
        }

        /// <summary>
        /// Delivers the queued thread messages, including those queued while delivering, as the host's
        /// main loop does once per frame.
        /// </summary>
        public static void DispatchThreadMessages()
        {
            while (true)
            {
                GUIMessage message;
                lock (threadMessages)
                {
                    if (threadMessages.Count == 0)
                        return;
                    message = threadMessages.Dequeue();
                }
                SendMessage(message);
            }
        }
    }

    public static class GUIGraphicsContext
    {
        /// <summary>
        /// Focus and the 1920 by 1080 size are fixed values here, while in MediaPortal they follow
        /// the application's window and render size.
        /// </summary>
        static GUIGraphicsContext()
        {
            HasFocus = true;
            ZoomHorizontal = 1f;
            ZoomVertical = 1f;
            Width = 1920;
            Height = 1080;
        }

        public static bool HasFocus { get; set; }

        public static int Height { get; set; }

        public static int OffsetX { get; set; }

        public static int OffsetY { get; set; }

        public static int Width { get; set; }

        public static float ZoomHorizontal { get; set; }

        public static float ZoomVertical { get; set; }

        public static void SendMessage(GUIMessage message)
        {
            GUIWindowManager.SendMessage(message);
        }
    }

    public static class GUIPropertyManager
    {
        private static readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public static string GetProperty(string tag)
        {
            string value;
            return properties.TryGetValue(tag, out value) ? value : string.Empty;
        }

        public static void SetProperty(string tag, string value)
        {
            properties[tag] = value;
        }

        /// <summary>
        /// Fills in every known #tag, longest first so that a tag is not cut by a shorter one.
        /// </summary>
        public static string Parse(string text)
        {
            foreach (KeyValuePair<string, string> entry in properties.OrderByDescending(p => p.Key.Length))
                text = text.Replace(entry.Key, entry.Value);
            return text;
        }
    }

    /// <summary>
    /// The host draws the registered layers in slot order, one frame per Render call.
    /// </summary>
    public static class GUILayerManager
    {
        public enum LayerType
        {
            Gui = 1,
            Dialog = 2
        }

        private static IRenderLayer[] _layers = new IRenderLayer[15];

        public static void RegisterLayer(IRenderLayer layer, LayerType type)
        {
            _layers[(int)type] = layer;
        }

        public static void Render(float timePassed)
        {
            foreach (IRenderLayer layer in _layers)
            {
                if (layer != null && layer.ShouldRenderLayer())
                    layer.RenderLayer(timePassed);
            }
        }
    }

    public static class GUIFontManager
    {
        /// <summary>
        /// Flushes the queued text; the printed render has nothing queued.
        /// </summary>
        public static void Present()
        {
        }
    }

    public class GUIListItem
    {
        public GUIListItem(string label)
        {
            Label = label;
        }

        public string IconImage { get; set; }

        public string Label { get; private set; }
    }

    /// <summary>
    /// A skin control: a label, or an image shown by its texture name.
    /// </summary>
    public class GUIControl
    {
        private readonly string text;

        public GUIControl(int parentId, int controlId, string text)
        {
            ParentID = parentId;
            WindowId = parentId;
            GetID = controlId;
            this.text = text;
        }

        public int GetID { get; private set; }

        public int ParentID { get; set; }

        public int WindowId { get; set; }

        /// <summary>
        /// An empty body here; MediaPortal's controls load their textures and fonts in this call.
        /// </summary>
        public void AllocResources()
        {
        }

        public void Render(float timePassed)
        {
            Print(GUIPropertyManager.Parse(text));
        }

        /// <summary>
        /// Prints a drawn text with the offsets and zoom it is drawn at.
        /// </summary>
        public static void Print(string text)
        {
            Console.WriteLine("[{0},{1} zoom {2}x{3}] {4}", GUIGraphicsContext.OffsetX, GUIGraphicsContext.OffsetY,
                GUIGraphicsContext.ZoomHorizontal, GUIGraphicsContext.ZoomVertical, text);
        }
    }

    /// <summary>
    /// A window loaded from a skin file: &lt;window&gt;&lt;controls&gt;&lt;control&gt; with type (label or
    /// image), id, and label or texture.
    /// </summary>
    public class GUIWindow : IRenderLayer
    {
        protected List<GUIControl> controlList = new List<GUIControl>();
        private int windowId;

        public GUIWindow()
        {
        }

        public GUIWindow(int windowId)
        {
            this.windowId = windowId;
        }

        public virtual int GetID
        {
            get { return windowId; }
            set { windowId = value; }
        }

        public virtual bool SupportsDelayedLoad
        {
            get { return true; }
        }

        public bool WindowLoaded { get; private set; }

        public void Add(ref GUIControl control)
        {
            if (!controlList.Contains(control))
                controlList.Add(control);
        }

        public void Remove(int controlId)
        {
            controlList.RemoveAll(c => c.GetID == controlId);
        }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void DeInit()
        {
        }

        public bool Load(string skinFileName)
        {
            WindowLoaded = false;
            controlList.Clear();
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(skinFileName);
                foreach (XmlNode node in document.SelectNodes("/window/controls/control"))
                {
                    string text = node["type"].InnerText == "image" ? "image " + node["texture"].InnerText : node["label"].InnerText;
                    controlList.Add(new GUIControl(GetID, int.Parse(node["id"].InnerText), text));
                }
            }
            catch (Exception)
            {
                controlList.Clear();
                return false;
            }
            WindowLoaded = true;
            OnWindowLoaded();
            return true;
        }

        /// <summary>
        /// An empty body here; MediaPortal resets the state of each of the window's controls.
        /// </summary>
        public void ResetAllControls()
        {
        }

        public virtual bool ShouldRenderLayer()
        {
            return true;
        }

        public virtual void RenderLayer(float timePassed)
        {
            foreach (GUIControl control in controlList.ToList())
                control.Render(timePassed);
        }

        protected virtual void OnWindowLoaded()
        {
        }
    }
}
