/*
 * Attaches a 3D rendering window (MainWindow) to MediaPortal whenever fullscreen video or TV is
 * shown, and tears it down when the window changes or playback changes, stops or ends. One
 * Configuration object is handed to each new window and taken back from it before teardown, so
 * that changes survive until Stop writes them to the XML config file. Mode3DIsEnabled turns a
 * named filter entry on or off in the movieplayer and mytv sections of MediaPortal's settings.
 * Enable3DProcessing and Disable3DProcessing change that flag, then stop and replay the current
 * media and send a reattach message back to themselves. Start must run before any event arrives,
 * because it creates the keyboard hook that every handler switches.
 */
namespace MP3D
{
    using MediaPortal.Configuration;
    using MediaPortal.Dialogs;
    using MediaPortal.GUI.Library;
    using MediaPortal.Player;
    using MediaPortal.Player.Subtitles;
    using MediaPortal.Profile;
    using MP3D.Configuration;
    using MP3D.Helper;
    using MP3D.Subtitles;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    [PluginIcons("MP3D.Media.MP3D.png", "MP3D.Media.MP3D_disabled.png")]
    public class Plugin : ISetupForm, IShowPlugin, MediaPortal.GUI.Library.IPlugin
    {
        /// <summary>
        /// This hash is handed to each new window and taken back from it in Disable3DProcessing. It
        /// is cleared whenever the window is detached or playback changes.
        /// </summary>
        private string currentFileHash;
        /// <summary>
        /// The hook is created in Start and switched on only while a window is attached. Every
        /// detach path switches it off, so keys pass through untouched when no 3D window is
        /// present.
        /// </summary>
        private KeyboardHookEx hook;
        private bool mode3DIsEnabled;
        /// <summary>
        /// While a confirmation dialog is modal, this flag is true, and OnKeyDown and OnKeyUp stop
        /// forwarding keys to the 3D window.
        /// </summary>
        private bool popupIsShown;
        /// <summary>
        /// This holds the window that was active before the 3D window attached. Activating that id
        /// again counts as leaving fullscreen and detaches the window.
        /// </summary>
        private int prevWindow;
        /// <summary>
        /// A one-shot flag given to the next window as IsMode3D. It is reset only after that
        /// window's Init succeeds, so a failed attach keeps it for the next try.
        /// </summary>
        private bool proposedMode3D;
        private MP3D.Configuration.Configuration settings;
        private MainWindow window;

        public Plugin()
        {
            Log.Debug("MP3D Started");
        }

        /// <summary>
        /// Example: filter0 is some other filter, filter1 is missing, and value is true. The helper
        /// finds no match and returns false with intCount 1, so usefilter1 becomes true and filter1
        /// gets the name. Calling again later finds filter1 and only flips usefilter1.
        /// </summary>
        private void ApplyFilterToConfiguration(string section, bool value)
        {
            Settings settings = new MPSettings();
            int intCount;
            // When the filter is found, the helper has already written the new flag and reports
            // the flag's value. When it is not found, it returns false and intCount is the first
            // free slot. Turning a filter off that is already there returns false too, so only a
            // free slot is written here, and the filter keeps its name.
            if (!this.GetIfMode3DIsEnabled(section, out intCount, value) &&
                settings.GetValueAsString(section, "filter" + intCount, "undefined") == "undefined")
            {
                settings.SetValueAsBool(section, "usefilter" + intCount, value);
                settings.SetValue(section, "filter" + intCount, value ? "3dtv.at Stereo Transformation" : "undefined");
            }
        }

        public string Author() => 
            "AlsaRia";

        public bool CanEnable() => 
            true;

        public bool DefaultEnabled() => 
            true;

        public void Disable3DProcessing()
        {
            // The window with id 100 is used as the yes/no dialog. If it is not found, the method
            // does nothing.
            GUIDialogYesNo dialog = (GUIDialogYesNo) GUIWindowManager.GetWindow(100);
            if (dialog != null)
            {
                this.popupIsShown = true;
                dialog.SetHeading(Translations.GetByName("DlgDisable3DProcessingHeading"));
                dialog.SetLine(1, Translations.GetByName("DlgDisable3DProcessingLine1"));
                dialog.SetLine(2, Translations.GetByName("DlgDisable3DProcessingLine2"));
                dialog.DoModal(GUIWindowManager.ActiveWindow);
                this.popupIsShown = false;
                if (dialog.IsConfirmed)
                {
                    if (this.window != null)
                    {
                        // Settings and hash are pulled from the window before DeInit, so the
                        // values the window held are not lost with it.
                        this.settings = this.window.Settings;
                        this.currentFileHash = this.window.CurrentFileHash;
                        this.window.DeInit();
                        this.window = null;
                        this.hook.IsEnabled = false;
                    }
                    // The setter rewrites the filter flags in MediaPortal's settings first, so the
                    // replay below is built without the filter.
                    this.Mode3DIsEnabled = false;
                    this.proposedMode3D = false;
                    // Position, file, subtitle state and media type are captured before Stop,
                    // because after Stop the player object cannot be relied on to hold them.
                    double currentPosition = g_Player.CurrentPosition;
                    string currentFile = g_Player.CurrentFile;
                    int currentSubtitleStream = g_Player.Player.CurrentSubtitleStream;
                    bool enableSubtitle = g_Player.Player.EnableSubtitle;
                    g_Player.MediaType currentMediaType = this.GetCurrentMediaType();
                    string fileHash = this.currentFileHash;
                    // Stop raises PlayBackStopped, which clears window, hook and currentFileHash.
                    // That is why the window was already disposed and the hash is put back after.
                    g_Player.Stop();
                    this.currentFileHash = fileHash;
                    this.ResumePlayer(currentFile, currentMediaType);
                    // Replay can fail, or the TV path may find no channel, which leaves Player
                    // null. In that case subtitles are not restored and no start message is sent.
                    if (g_Player.Player != null)
                    {
                        g_Player.Player.EnableSubtitle = enableSubtitle;
                        g_Player.Player.CurrentSubtitleStream = currentSubtitleStream;
                        // Unwrapping the StereoSubEngine puts the plain subtitle engine back for
                        // 2D playback.
                        this.RevertSubtitlesToOriginal();
                        // Param1 carries the old position in seconds, truncated to int. For
                        // example, 754.9 becomes 754.
                        GUIMessage message = new GUIMessage(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STARTED, 0, 0, 0, 0, 0, null) {
                            Param1 = (int) currentPosition
                        };
                        GUIGraphicsContext.SendMessage(message);
                    }
                    // OnGuiWindowManagerReceivers handles this message. It matches target 297287
                    // with SETFOCUS and Param1 1, then re-runs OnActivateWindow for the active
                    // window, so the 3D window re-attaches to the new playback.
                    GUIMessage reattachMessage = new GUIMessage {
                        Message = GUIMessage.MessageType.GUI_MSG_SETFOCUS,
                        SendToTargetWindow = true,
                        TargetWindowId = 297287,
                        Param1 = 1
                    };
                    GUIWindowManager.SendThreadMessage(reattachMessage);
                }
            }
        }

        public void Enable3DProcessing()
        {
            GUIDialogYesNo dialog = (GUIDialogYesNo) GUIWindowManager.GetWindow(100);
            if (dialog != null)
            {
                this.popupIsShown = true;
                dialog.SetHeading(Translations.GetByName("DlgEnable3DProcessingHeading"));
                dialog.SetLine(1, Translations.GetByName("DlgEnable3DProcessingLine1"));
                dialog.SetLine(2, Translations.GetByName("DlgEnable3DProcessingLine2"));
                dialog.DoModal(GUIWindowManager.ActiveWindow);
                this.popupIsShown = false;
                if (dialog.IsConfirmed)
                {
                    if (this.window != null)
                    {
                        this.window.DeInit();
                        this.window = null;
                        this.hook.IsEnabled = false;
                    }
                    this.Mode3DIsEnabled = true;
                    // Setting this to true makes the window created on the next attach start with
                    // IsMode3D on.
                    this.proposedMode3D = true;
                    double currentPosition = g_Player.CurrentPosition;
                    string currentFile = g_Player.CurrentFile;
                    int currentSubtitleStream = g_Player.Player.CurrentSubtitleStream;
                    bool enableSubtitle = g_Player.Player.EnableSubtitle;
                    g_Player.MediaType currentMediaType = this.GetCurrentMediaType();
                    // Stopping raises PlayBackStopped, and OnPlayBackChanged then clears
                    // currentFileHash and switches the hook off before replay starts.
                    g_Player.Stop();
                    this.ResumePlayer(currentFile, currentMediaType);
                    if (g_Player.Player != null)
                    {
                        g_Player.Player.EnableSubtitle = enableSubtitle;
                        g_Player.Player.CurrentSubtitleStream = currentSubtitleStream;
                        GUIMessage message = new GUIMessage(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STARTED, 0, 0, 0, 0, 0, null) {
                            Param1 = (int) currentPosition
                        };
                        GUIGraphicsContext.SendMessage(message);
                    }
                    GUIMessage reattachMessage = new GUIMessage {
                        Message = GUIMessage.MessageType.GUI_MSG_SETFOCUS,
                        TargetWindowId = 297287,
                        Param1 = 1
                    };
                    GUIWindowManager.SendThreadMessage(reattachMessage);
                }
            }
        }

        /// <summary>
        /// Returning false with empty strings means the plugin offers no home-screen button.
        /// </summary>
        public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
        {
            strButtonText = string.Empty;
            strButtonImage = string.Empty;
            strButtonImageFocus = string.Empty;
            strPictureImage = string.Empty;
            return false;
        }

        /// <summary>
        /// The checks run in order and the first true one wins. For example, a source reporting
        /// both IsVideo and IsTV is treated as Video, and one matching none of the five checks
        /// gives Unknown.
        /// </summary>
        private MediaPortal.Player.g_Player.MediaType GetCurrentMediaType()
        {
            if (g_Player.IsVideo)
            {
                return MediaPortal.Player.g_Player.MediaType.Video;
            }
            if (g_Player.IsTV)
            {
                return MediaPortal.Player.g_Player.MediaType.TV;
            }
            if (g_Player.IsRadio)
            {
                return MediaPortal.Player.g_Player.MediaType.Radio;
            }
            if (g_Player.IsMusic)
            {
                return MediaPortal.Player.g_Player.MediaType.Music;
            }
            return (!g_Player.IsTVRecording ? MediaPortal.Player.g_Player.MediaType.Unknown : MediaPortal.Player.g_Player.MediaType.Recording);
        }

        /// <summary>
        /// Scans filter0, filter1 and so on until an entry reads "undefined", so the first gap ends
        /// the search. When newValue is given, the matching usefilter flag is written before it is
        /// read, so the return is the new value. If nothing matches, intCount ends on the first
        /// free index and the result is false.
        /// </summary>
        private bool GetIfMode3DIsEnabled(string section, out int intCount, bool? newValue = null)
        {
            Settings settings = new MPSettings();
            intCount = 0;
            while (settings.GetValueAsString(section, "filter" + intCount, "undefined") != "undefined")
            {
                if (settings.GetValueAsString(section, "filter" + intCount, "undefined") == "3dtv.at Stereo Transformation")
                {
                    if (newValue.HasValue)
                    {
                        settings.SetValueAsBool(section, "usefilter" + intCount, newValue.Value);
                    }
                    return settings.GetValueAsBool(section, "usefilter" + intCount, false);
                }
                intCount++;
            }
            return false;
        }

        public int GetWindowId() => 
            0;

        public bool HasSetup() => 
            true;

        /// <summary>
        /// Returns false when the file cannot be opened or deserialized, or when
        /// VerifyConfiguration rejects it. Start then replaces this.settings with fresh defaults.
        /// The stream is closed on both the normal path and the exception path.
        /// </summary>
        private bool LoadSettings()
        {
            FileStream stream = null;
            bool isValid = false;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MP3D.Configuration.Configuration));
                stream = new FileStream(Helper.Helper.ConfigFile, FileMode.Open, FileAccess.Read);
                this.settings = (MP3D.Configuration.Configuration) serializer.Deserialize(stream);
                stream.Close();
                isValid = this.settings.VerifyConfiguration();
                if (!isValid)
                {
                    MainWindow.LogWarn("LoadSettings", "Settings could not be verified");
                    return false;
                }
            }
            catch (Exception exception)
            {
                if (stream != null)
                {
                    stream.Close();
                }
                Log.Warn(exception.ToString());
                return false;
            }
            return true;
        }

        [STAThread]
        public static void Main()
        {
            // When run as a standalone program, this opens only the configuration dialog. No
            // playback hooks are installed.
            new Plugin().ShowPlugin();
        }

        /// <summary>
        /// Attaches the 3D window only when the id is 2005 or 602 and either a video or TV is
        /// playing. Otherwise it detaches, provided no video or TV is playing, the id repeats the
        /// previous window or is 0, or playback is not fullscreen.
        /// </summary>
        private void OnActivateWindow(int windowId)
        {
            if (((windowId != 2005) && (windowId != 602)) || ((!g_Player.HasVideo || !g_Player.IsVideo) && !g_Player.IsTV))
            {
                if ((!g_Player.HasVideo && !g_Player.IsTV) || ((windowId == this.prevWindow) || ((windowId == 0) || !g_Player.FullScreen)))
                {
                    this.currentFileHash = string.Empty;
                    if (this.window != null)
                    {
                        this.settings = this.window.Settings;
                        this.window.DeInit();
                        this.window = null;
                    }
                    this.hook.IsEnabled = false;
                }
            }
            else
            {
                // Taken at attach time, this lets a later activation of the window the user came
                // from be recognised as leaving fullscreen.
                this.prevWindow = GUIWindowManager.GetPreviousActiveWindow();
                if (this.window == null)
                {
                    this.window = new MainWindow { 
                        ActiveWindowId = windowId,
                        Settings = this.settings,
                        ParentPlugin = this,
                        IsMode3D = this.proposedMode3D,
                        CurrentFileHash = this.currentFileHash
                    };
                    // If Init fails, the half-built window is discarded and the method returns
                    // early. The hook is left as it was, and proposedMode3D keeps its value.
                    if (!this.window.Init())
                    {
                        this.window.DeInit();
                        this.window = null;
                        return;
                    }
                    this.proposedMode3D = false;
                }
                else
                {
                    // When a window already exists, it is refreshed in place rather than rebuilt,
                    // so its state and settings carry over.
                    this.window.Refresh(false);
                }
                // The hook is switched off and then on, so it ends enabled whatever state it was
                // in before.
                this.hook.IsEnabled = false;
                this.hook.IsEnabled = true;
            }
        }

        /// <summary>
        /// Messages from this plugin are marked by target id 297287 and SETFOCUS. Param1 = 0
        /// carries a MenuCommand in Object; Param1 = 1 asks for a reattach. The window hands over
        /// its hotkey commands as GUI_MSG_USER addressed to its own id, with the MenuCommand in
        /// Object.
        /// </summary>
        private void OnGuiWindowManagerReceivers(GUIMessage message)
        {
            // Hotkey commands the window posts to its own id come back here and are run on it.
            // This check does not depend on the SETFOCUS branch below.
            if ((this.window != null) && (message.TargetWindowId == this.window.GetID) && (message.Message == GUIMessage.MessageType.GUI_MSG_USER))
            {
                this.window.ExecuteCommand((MenuCommand) message.Object);
            }
            if ((message.TargetWindowId == 297287) && (message.Message == GUIMessage.MessageType.GUI_MSG_SETFOCUS))
            {
                switch (message.Param1)
                {
                    case 0:
                        if (this.window != null)
                        {
                            this.window.ExecuteCommand((MenuCommand) message.Object);
                        }
                        break;

                    case 1:
                        // The currently active window is evaluated again, which re-attaches the 3D
                        // window after a restart of playback.
                        this.OnActivateWindow(GUIWindowManager.ActiveWindow);
                        break;
                }
            }
        }

        /// <summary>
        /// A key is forwarded only when MediaPortal has focus, no dialog is up, and a loaded window
        /// exists. Otherwise e is left unhandled, and KeyboardHookEx lets the key pass on.
        /// </summary>
        private void OnKeyDown(object sender, ref KeyEventArgs e)
        {
            if (GUIGraphicsContext.HasFocus && !this.popupIsShown)
            {
                if (this.window != null)
                {
                    if (this.window.WindowLoaded)
                    {
                        this.window.OnKeyDown(sender, ref e);
                    }
                }
            }
        }

        private void OnKeyUp(object sender, ref KeyEventArgs e)
        {
            if (GUIGraphicsContext.HasFocus && !this.popupIsShown)
            {
                if (this.window != null)
                {
                    if (this.window.WindowLoaded)
                    {
                        this.window.OnKeyUp(sender, ref e);
                    }
                }
            }
        }

        /// <summary>
        /// This handler serves both PlayBackChanged and PlayBackStopped, and OnPlayBackEnded also
        /// calls it. The window's settings are kept, the window and hash are dropped, and the hook
        /// is switched off.
        /// </summary>
        private void OnPlayBackChanged(MediaPortal.Player.g_Player.MediaType type, int stoptime, string filename)
        {
            if (this.window != null)
            {
                this.settings = this.window.Settings;
                this.window.DeInit();
            }
            this.currentFileHash = string.Empty;
            this.window = null;
            this.hook.IsEnabled = false;
        }

        private void OnPlayBackEnded(MediaPortal.Player.g_Player.MediaType type, string filename)
        {
            // PlayBackEnded has no stop time, so 0 is passed.
            this.OnPlayBackChanged(type, 0, filename);
        }

        /// <summary>
        /// TV is resumed through reflection on TvPlugin.TVHome: the static Navigator gives the
        /// current Channel, which is passed to the static ViewChannel. If any of these is missing
        /// or null, nothing is played, and file is not used for TV.
        /// </summary>
        private void ResumePlayer(string file, MediaPortal.Player.g_Player.MediaType mediaType)
        {
            if (mediaType == MediaPortal.Player.g_Player.MediaType.TV)
            {
                Type type = Type.GetType("TvPlugin.TVHome, TvPlugin");
                if (type != null)
                {
                    PropertyInfo property = type.GetProperty("Navigator", BindingFlags.Static | BindingFlags.Public);
                    if (property != null)
                    {
                        object navigator = property.GetValue(null, null);
                        if (navigator != null)
                        {
                            PropertyInfo channelProperty = navigator.GetType().GetProperty("Channel");
                            if (channelProperty != null)
                            {
                                object channel = channelProperty.GetValue(navigator, null);
                                if (channel != null)
                                {
                                    MethodInfo viewChannel = type.GetMethod("ViewChannel", BindingFlags.Static | BindingFlags.Public);
                                    if (viewChannel != null)
                                    {
                                        viewChannel.Invoke(null, new object[] { channel });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                g_Player.Play(file, mediaType);
            }
        }

        /// <summary>
        /// Only one layer of StereoSubEngine is unwrapped, and any other engine is left in place.
        /// </summary>
        private void RevertSubtitlesToOriginal()
        {
            if (SubEngine.engine is StereoSubEngine)
            {
                SubEngine.engine = ((StereoSubEngine) SubEngine.engine).BaseEngine;
            }
        }

        /// <summary>
        /// FileMode.Create overwrites the config file. With settings null, nothing is written and
        /// the old file stays.
        /// </summary>
        private void SaveSettings()
        {
            if (this.settings != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MP3D.Configuration.Configuration));
                FileStream stream = new FileStream(Helper.Helper.ConfigFile, FileMode.Create, FileAccess.Write);
                serializer.Serialize(stream, this.settings);
                stream.Close();
            }
        }

        public bool ShowDefaultHome() => 
            false;

        public void ShowPlugin()
        {
            new ConfigurationForm().ShowDialog();
        }

        public void Start()
        {
            GUIWindowManager.OnActivateWindow += new GUIWindowManager.WindowActivationHandler(this.OnActivateWindow);
            g_Player.PlayBackChanged += new g_Player.ChangedHandler(this.OnPlayBackChanged);
            g_Player.PlayBackStopped += new g_Player.StoppedHandler(this.OnPlayBackChanged);
            g_Player.PlayBackEnded += new g_Player.EndedHandler(this.OnPlayBackEnded);
            GUIWindowManager.Receivers += new SendMessageHandler(this.OnGuiWindowManagerReceivers);
            // The hook is created here but is switched on only by OnActivateWindow when a window
            // attaches.
            this.hook = new KeyboardHookEx();
            this.hook.KeyDown += new KeyEventHandlerEx(this.OnKeyDown);
            this.hook.KeyUp += new KeyEventHandlerEx(this.OnKeyUp);
            if (!this.LoadSettings())
            {
                this.settings = new MP3D.Configuration.Configuration();
                this.settings.Initialize();
            }
            // At every start, the filter flags in MediaPortal's settings are rewritten to match
            // LoadAutomatically.
            this.Mode3DIsEnabled = this.settings.LoadAutomatically;
        }

        public void Stop()
        {
            if (this.window != null)
            {
                // The window's copy of the settings is taken back before saving, so changes made
                // while it was attached are written.
                this.settings = this.window.Settings;
                this.window.DeInit();
            }
            this.window = null;
            this.hook.IsEnabled = false;
            this.hook = null;
            this.SaveSettings();
            // The filter flags are turned off in MediaPortal's settings after the config is saved.
            this.Mode3DIsEnabled = false;
        }

        public string Description() => 
            "Render 3D via MediaPortal!";

        public string PluginName() => 
            "MP3D";

        /// <summary>
        /// The getter returns the cached field and never re-reads MediaPortal's settings. The
        /// setter writes both sections before updating that field.
        /// </summary>
        public bool Mode3DIsEnabled
        {
            get => 
                this.mode3DIsEnabled;
            set
            {
                this.ApplyFilterToConfiguration("movieplayer", value);
                this.ApplyFilterToConfiguration("mytv", value);
                this.mode3DIsEnabled = value;
            }
        }
    }
}
