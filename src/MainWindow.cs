/*
 * Runs the MP3D on-screen layer for 3D video playback in MediaPortal. At Init it loads its skin,
 * reaches the player's DirectShow graph through reflection, wraps it in a StereoscopicFilter, then
 * applies the current profile, letterbox detection and calibration. OnKeyDown and OnKeyUp match
 * key events against three hotkey collections and the current OSD menu's commands, and post the
 * matched command as a GUI_MSG_USER message to this window. ExecuteCommand runs commands: it
 * changes filter properties, walks nested dialog or OSD menus through ShowMenu with a shared
 * backward-step counter, and toggles settings. Filter changes are mirrored to skin properties, the
 * stereo subtitle engine and the calibrator, and may be saved into the active profile globally,
 * per media type or per source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DirectShowLib;
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Player.Subtitles;
using MP3D.Calibration;
using MP3D.Configuration;
using MP3D.Helper;
using MP3D.Stereoscopic;
using MP3D.Subtitles;
using MP3D.Zoom;
using Menu = MP3D.Configuration.Menu;

namespace MP3D
{
    /// <summary>
    /// The controls come from this window's own skin file but are shown inside the window named by
    /// ActiveWindowId. SetupGuiControls moves them there and DeInit moves them back.
    /// </summary>
    public class MainWindow : GUIWindow
    {
        #region Constants

        /// <summary>
        /// Skin property names written by UpdateGuiProperties. The skin reads them to show the 3D
        /// state, the current formats, the parallax values and translated labels.
        /// </summary>
        private const string TagCurrentHorizontalParallax = "#MP3D.CurrentHorizontalParallax";
        private const string TagCurrentOsd = "#MP3D.CurrentOSD";
        private const string TagCurrentOutputFormat = "#MP3D.CurrentOutputFormat";
        private const string TagCurrentOutputFormatLabel = "#MP3D.CurrentOutputFormatLabel";
        private const string TagCurrentSourceFormat = "#MP3D.CurrentSourceFormat";
        private const string TagCurrentSourceFormatLabel = "#MP3D.CurrentSourceFormatLabel";
        private const string TagCurrentVerticalParallax = "#MP3D.CurrentVerticalParallax";
        private const string TagCycleOutputFormatsLabel = "#MP3D.CycleOutputFormatsLabel";
        private const string TagCycleSourceFormatsLabel = "#MP3D.CycleSourceFormatsLabel";
        private const string TagHorizontalParallaxLabel = "#MP3D.HorizontalParallaxLabel";
        private const string TagIsMode3D = "#MP3D.IsMode3D";
        private const string TagMode3DTitleLabel = "#MP3D.Mode3DTitleLabel";
        private const string TagVerticalParallaxLabel = "#MP3D.VerticalParallaxLabel";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Exists only while Settings.StereoscopicMenu is on and the filter is initialized. Each
        /// Calibrate call recreates it, and DeInit disposes it.
        /// </summary>
        private Calibrator calibrator;
        /// <summary>
        /// True while the modal dialog in ShowDialogMenu is open; the key handlers and the public
        /// ShowMenu return early then. It is marked volatile, so reads in the key handlers see the
        /// latest write.
        /// </summary>
        private volatile bool contextMenuShown;
        /// <summary>
        /// Dialog window fetched once from the window manager and reused for every dialog menu.
        /// </summary>
        private GUIDialogMenu dlg;
        /// <summary>
        /// Key and modifiers of the hotkey currently held, with the time it first went down.
        /// IsCommandsHotkeyDown sets them and IsCommandsHotkeyUp clears them to Keys.None.
        /// </summary>
        private Keys hotKeyDown;
        private Keys hotKeyDownModifiers;
        private DateTime hotKeyDownTick;
        /// <summary>
        /// Result of the last hotkey release: true when the key was held at least
        /// Settings.LongPressMilliseconds. ExecuteCommand reads it for SetMode3D.
        /// </summary>
        private bool longPress;
        /// <summary>
        /// Global commands whose hotkeys work whether or not 3D mode is on.
        /// </summary>
        private Collection<MenuCommand> monitorCommands;
        /// <summary>
        /// Global commands flagged HotKeyMode3DDependent; their hotkeys only act while IsMode3D is
        /// true.
        /// </summary>
        private Collection<MenuCommand> monitorCommandsConditionally;
        /// <summary>
        /// Commands of the menu last passed to ShowMenu, so that menu's hotkeys stay active in 3D
        /// mode.
        /// </summary>
        private Collection<MenuCommand> monitorCommandsFromMenu;
        /// <summary>
        /// Entries 1 and 2 of Settings.FilterProperties, cast to enums in SetupGuiControls and used
        /// by UpdateGuiProperties to turn raw format values into names.
        /// </summary>
        private FilterPropertyEnum outputFormatProperty;
        private FilterPropertyEnum sourceFormatProperty;
        /// <summary>
        /// Exists only while letterbox detection is on; its Crop event drives the filter's crop
        /// properties.
        /// </summary>
        private ViewModeSwitcher viewModeSwitcher;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Picks the media type once, checking video, then TV, then recording. A source that is
        /// none of these is Unknown, and SaveProperty refuses per-media-type values for it. Nothing
        /// else in this class assigns CurrentMediaType.
        /// </summary>
        public MainWindow()
        {
            if (g_Player.IsVideo)
                CurrentMediaType = g_Player.MediaType.Video;
            else if (g_Player.IsTV)
                CurrentMediaType = g_Player.MediaType.TV;
            else if (g_Player.IsTVRecording)
                CurrentMediaType = g_Player.MediaType.Recording;
            else
                CurrentMediaType = g_Player.MediaType.Unknown;

            // Each skin asset is written from an embedded resource only when the file is missing,
            // so files already in the skin folder are kept.
            if (!File.Exists(Helper.Helper.SkinFileOsd))
                Helper.Helper.SaveResourceToFilename(Helper.Helper.SkinFileOsd, "MP3D.Skin.MP3D_OSD.xml");
            if (!File.Exists(Path.Combine(Helper.Helper.SkinPathMedia, "Mode3d.png")))
                Helper.Helper.SaveResourceToFilename(Path.Combine(Helper.Helper.SkinPathMedia, "Mode3d.png"),
                                                     "MP3D.Skin.Media.MP3D.Mode3d.png");
            if (!File.Exists(Path.Combine(Helper.Helper.SkinPathMedia, "Back_bottom.png")))
                Helper.Helper.SaveResourceToFilename(Path.Combine(Helper.Helper.SkinPathMedia, "Back_bottom.png"),
                                                     "MP3D.Skin.Media.MP3D.Back_bottom.png");
            if (!File.Exists(Path.Combine(Helper.Helper.SkinPathMedia, "Back_top.png")))
                Helper.Helper.SaveResourceToFilename(Path.Combine(Helper.Helper.SkinPathMedia, "Back_top.png"),
                                                     "MP3D.Skin.Media.MP3D.Back_top.png");
            if (!File.Exists(Path.Combine(Helper.Helper.SkinPathMedia, "option_enabled.png")))
                Helper.Helper.SaveResourceToFilename(Path.Combine(Helper.Helper.SkinPathMedia, "option_enabled.png"),
                                                     "MP3D.Skin.Media.MP3D.option_enabled.png");
            if (!File.Exists(Path.Combine(Helper.Helper.SkinPathMedia, "option_disabled.png")))
                Helper.Helper.SaveResourceToFilename(Path.Combine(Helper.Helper.SkinPathMedia, "option_disabled.png"),
                                                     "MP3D.Skin.Media.MP3D.option_disabled.png");
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Window that hosts this window's controls; a value of 0 makes DeInit skip moving the
        /// controls back.
        /// </summary>
        public int ActiveWindowId { get; set; }

        /// <summary>
        /// Cached source key for per-source profile values, filled lazily by GetCurrentMediaHash.
        /// </summary>
        public string CurrentFileHash { get; set; }

        public g_Player.MediaType CurrentMediaType { get; set; }

        /// <summary>
        /// Id of the menu in Settings.Menus used as the on-screen OSD. Its commands' hotkeys are
        /// checked in 3D mode.
        /// </summary>
        public int CurrentOsd { get; set; }

        public StereoscopicFilter FilterWrapper { get; set; }

        /// <summary>
        /// Window id that OnKeyUp aims its command messages at.
        /// </summary>
        public override int GetID
        {
            get { return 298375; }
        }

        public bool IsMode3D { get; set; }

        public Menu Menu { get; set; }

        public Plugin ParentPlugin { get; set; }

        public Configuration.Configuration Settings { get; set; }

        public override bool SupportsDelayedLoad
        {
            get { return false; }
        }

        #endregion Properties

        #region Public/Internal Methods

        /// <summary>
        /// Prefixes the method name and message with a fixed tag, then logs the result as an error.
        /// </summary>
        public static void LogError(string methodName, string message)
        {
            string strOut = string.Format("[MP3D]: MainWindow.cs: {0}: {1}", methodName, message);
            Log.Error(strOut);
            Debug.Assert(true, strOut);
        }

        /// <summary>
        /// Formats the message with string.Format first, so braces in formatMessage act as
        /// placeholders.
        /// </summary>
        public static void LogWarn(string methodName, string formatMessage, params object[] formatParameters)
        {
            LogWarn(methodName, string.Format(formatMessage, formatParameters));
        }

        public static void LogWarn(string methodName, string message)
        {
            string strOut = string.Format("[MP3D]: MainWindow.cs: {0}: {1}", methodName, message);
            Log.Warn(strOut);
            Debug.Assert(true, strOut);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Reverses SetupGuiControls: each control is removed from the host window and handed back
        /// to this window's id. The letterbox switcher and the calibrator are then disposed and
        /// nulled, so later calls create fresh ones.
        /// </summary>
        public override void DeInit()
        {
            if (ActiveWindowId != 0)
            {
                foreach (GUIControl c in controlList)
                {
                    if (c != null)
                    {
                        GUIWindowManager.GetWindow(ActiveWindowId).Remove(c.GetID);
                        c.WindowId = GetID;
                        c.ParentID = GetID;
                    }
                }
            }
            if (viewModeSwitcher != null)
            {
                viewModeSwitcher.Dispose();
                viewModeSwitcher = null;
            }
            if (calibrator != null)
            {
                calibrator.Dispose();
                calibrator = null;
            }
            base.DeInit();
        }

        /// <summary>
        /// Called at Init, on a full Refresh and when the DetectLetterbox command toggles the
        /// setting. In the enabled case each call builds a new switcher and subscribes to its Crop
        /// event.
        /// </summary>
        public void DetectLetterbox()
        {
            if (Settings.DetectLetterbox && FilterWrapper.Initialized)
            {
                viewModeSwitcher =
                    new ViewModeSwitcher();
                viewModeSwitcher.Crop += OnViewModeSwitcherCrop;
            }
            else if (viewModeSwitcher != null)
            {
                // A zero crop on all four sides undoes any crop the switcher applied before it
                // goes away.
                OnViewModeSwitcherCrop(0, 0, 0, 0);
                viewModeSwitcher.Dispose();
                viewModeSwitcher = null;
            }
        }

        /// <summary>
        /// Runs a command outside any menu chain; the backward-step result is discarded.
        /// </summary>
        public bool ExecuteCommand(MenuCommand command)
        {
            int dummy = 0;
            return ExecuteCommand(command, ref dummy);
        }

        /// <summary>
        /// Order matters: loading the skin and the light Refresh set up controls and labels first.
        /// FilterWrapper must exist before UpdateSubtitles, LoadProperties, DetectLetterbox and
        /// Calibrate, which all read it. Every failed check returns false before FilterWrapper is
        /// created.
        /// </summary>
        public override bool Init()
        {
            if (Load(Helper.Helper.SkinFileOsd))
            {
                // Set before Refresh so UpdateGuiProperties has an OSD menu id to publish.
                CurrentOsd = 21;
                // Light refresh only: the subtitle, letterbox and calibration steps need
                // FilterWrapper, which does not exist yet.
                Refresh(true);

                if (g_Player.Player == null)
                {
                    LogError("Init", "MP3D could not be initialized because g_Player is null");
                    return false;
                }

                FieldInfo graphBuilderInfo;
                // There is no built in way to do this, so need to hack.
                if (g_Player.Player is VideoPlayerVMR7)
                {
                    graphBuilderInfo = g_Player.Player.GetType().GetField("graphBuilder",
                                                                 BindingFlags.NonPublic | BindingFlags.Instance |
                                                                 BindingFlags.Public);
                }
                else
                {
                    graphBuilderInfo = g_Player.Player.GetType().GetField("_graphBuilder",
                                                                          BindingFlags.NonPublic | BindingFlags.Instance |
                                                                          BindingFlags.Public);
                }

                // A player type whose field has neither name leaves graphBuilderInfo null.
                if (graphBuilderInfo == null)
                {
                    LogError("Init", "MP3D could not be initialized because graphBuilder could not be found!!");
                    return false;
                }

                // The cast expects the field to hold a DirectShow IGraphBuilder.
                IGraphBuilder graphBuilder = (IGraphBuilder)graphBuilderInfo.GetValue(g_Player.Player);

                FilterWrapper = new StereoscopicFilter(graphBuilder);
                // Subscribing here, before UpdateSubtitles, means later filter changes reach the
                // subtitle engine and the calibrator through these handlers.
                FilterWrapper.OutputFormatChanged += OnOutputFormatChanged;
                FilterWrapper.HorizontalParallaxChanged += OnHorizontalParallaxChanged;
                FilterWrapper.VerticalParallaxChanged += OnVerticalParallaxChanged;

                // FilterWrapper is set now, so this also replays the current output format and
                // parallax into the subtitle engine.
                UpdateSubtitles();

                // Source and output format are reset to filter value 0 and deinterlacing is turned
                // on before the profile is applied. Any property the profile does not hold keeps
                // these starting values.
                FilterWrapper.SourceFormat = 0;
                FilterWrapper.OutputFormat = 0;
                FilterWrapper.Deinterlace = true;
                // DXVA is only requested when the filter reports that it supports it.
                if (FilterWrapper.SupportsDxva)
                {
                    FilterWrapper.Dxva = true;
                }

                LoadProperties();
                DetectLetterbox();
                Calibrate();

                return true;
            }

            LogError("Init", "MP3D could not be initialized because the skin is invalid");
            return false;
        }

        /// <summary>
        /// Resolves which profile is active and applies it. Profile id 0 means no usable profile,
        /// and then the filter values stay as they are.
        /// </summary>
        public void LoadProperties()
        {
            Settings.CurrentProfile = GetCurrentProfile();

            if (Settings.CurrentProfile == 0)
                return;

            ApplyProfile(Settings.Profiles[Settings.CurrentProfile]);
        }

        /// <summary>
        /// Only records which hotkey is held and marks the event handled; the command itself runs
        /// on key release in OnKeyUp. Keys are ignored while a dialog is open or the filter is
        /// processing.
        /// </summary>
        public void OnKeyDown(object sender, ref KeyEventArgs e)
        {
            if (contextMenuShown)
                return;

            if (FilterWrapper != null && FilterWrapper.Processing)
                return;

            // Global hotkeys are tried first. The 3D-dependent global ones, the last shown menu's
            // commands and the current OSD menu's commands count only in 3D mode, in that order.
            if (IsCommandsHotkeyDown(monitorCommands, e))
            {
                e.Handled = true;
                return;
            }
            if (IsMode3D)
            {
                if (IsCommandsHotkeyDown(monitorCommandsConditionally, e))
                {
                    e.Handled = true;
                    return;
                }
                if (IsCommandsHotkeyDown(monitorCommandsFromMenu, e))
                {
                    e.Handled = true;
                    return;
                }
                if (IsCommandsHotkeyDown(GetMenuCommands(CurrentOsd), e))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches the released key in the same order as OnKeyDown. On a match it does not run the
        /// command here; it posts the command as the Object of a GUI_MSG_USER thread message aimed
        /// at this window. IsCommandsHotkeyUp sets longPress before the post, so the command can
        /// tell whether the key was held long.
        /// </summary>
        public void OnKeyUp(object sender, ref KeyEventArgs e)
        {
            if (contextMenuShown)
            {
                return;
            }

            if (FilterWrapper != null && FilterWrapper.Processing)
                return;

            MenuCommand foundCommand;
            if (IsCommandsHotkeyUp(monitorCommands, e, out foundCommand))
            {
                GUIMessage msg = new GUIMessage();
                msg.Message = GUIMessage.MessageType.GUI_MSG_USER;
                msg.Object = foundCommand;
                msg.SendToTargetWindow = true;
                msg.TargetWindowId = GetID;
                GUIWindowManager.SendThreadMessage(msg);
                e.Handled = true;
                return;
            }
            // Outside 3D mode, a key that is not a non-conditional global hotkey is left
            // unhandled.
            if (!IsMode3D) return;
            if (IsCommandsHotkeyUp(monitorCommandsConditionally, e, out foundCommand))
            {
                GUIMessage msg = new GUIMessage();
                msg.Message = GUIMessage.MessageType.GUI_MSG_USER;
                msg.Object = foundCommand;
                msg.SendToTargetWindow = true;
                msg.TargetWindowId = GetID;
                GUIWindowManager.SendThreadMessage(msg);
                e.Handled = true;
                return;
            }
            if (IsCommandsHotkeyUp(monitorCommandsFromMenu, e, out foundCommand))
            {
                GUIMessage msg = new GUIMessage();
                msg.Message = GUIMessage.MessageType.GUI_MSG_USER;
                msg.Object = foundCommand;
                msg.SendToTargetWindow = true;
                msg.TargetWindowId = GetID;
                GUIWindowManager.SendThreadMessage(msg);
                e.Handled = true;
                return;
            }
            if (IsCommandsHotkeyUp(GetMenuCommands(CurrentOsd), e, out foundCommand))
            {
                GUIMessage msg = new GUIMessage();
                msg.Message = GUIMessage.MessageType.GUI_MSG_USER;
                msg.Object = foundCommand;
                msg.SendToTargetWindow = true;
                msg.TargetWindowId = GetID;
                GUIWindowManager.SendThreadMessage(msg);
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// A light refresh rebuilds the controls, the hotkey lists and the skin properties. A full
        /// refresh also resyncs subtitles, letterbox detection and calibration, which need
        /// FilterWrapper.
        /// </summary>
        public void Refresh(bool lightRefresh)
        {
            SetupGuiControls();
            UpdateGuiProperties();
            if (lightRefresh)
                return;
            UpdateSubtitles();
            DetectLetterbox();
            Calibrate();
        }

        /// <summary>
        /// Writes every filter property into the active profile. SaveProperty does nothing when
        /// profile updating is off or when the profile has no entry for that property.
        /// </summary>
        public void SaveProperties()
        {
            foreach (KeyValuePair<int, FilterProperty> entry in Settings.FilterProperties)
            {
                SaveProperty(entry.Value);
            }
        }

        /// <summary>
        /// Moves this window's controls into the host window and rebuilds the hotkey lists from
        /// Settings.GlobalCommands. It must run after Settings is set and before any key is
        /// handled. The monitor collections are recreated, which drops the menu commands gathered
        /// by an earlier ShowMenu.
        /// </summary>
        public void SetupGuiControls()
        {
            foreach (GUIControl c in controlList)
            {
                if (c != null)
                {
                    // Add takes the control by ref, and a foreach variable cannot be passed by
                    // ref, so a local copy is passed.
                    GUIControl control = c;
                    c.AllocResources();
                    GUIWindowManager.GetWindow(ActiveWindowId).Add(ref control);
                    c.WindowId = ActiveWindowId;
                    c.ParentID = ActiveWindowId;
                }
            }

            sourceFormatProperty = (FilterPropertyEnum)Settings.FilterProperties[1];
            outputFormatProperty = (FilterPropertyEnum)Settings.FilterProperties[2];

            monitorCommands = new Collection<MenuCommand>();
            monitorCommandsConditionally = new Collection<MenuCommand>();
            monitorCommandsFromMenu = new Collection<MenuCommand>();
            // Each global command goes into exactly one list, chosen by HotKeyMode3DDependent.
            foreach (int id in Settings.GlobalCommands)
            {
                MenuCommand command = Settings.MenuCommands[id];
                if (command.HotKeyMode3DDependent)
                    monitorCommandsConditionally.Add(command);
                else
                    monitorCommands.Add(command);
            }
        }

        /// <summary>
        /// Entry point for opening a menu from outside. It refuses while a dialog is already open,
        /// and starts backward steps at -1, meaning no step back is pending.
        /// </summary>
        public bool ShowMenu(Menu menu)
        {
            if (contextMenuShown)
                return false;

            int dummy = -1;
            return ShowMenu(menu, ref dummy);
        }

        /// <summary>
        /// Labels are always published, translated by name. The current parallax and format values
        /// are published only in 3D mode with a filter, so in 2D mode those properties keep their
        /// last values.
        /// </summary>
        public void UpdateGuiProperties()
        {
            GUIPropertyManager.SetProperty(TagIsMode3D, IsMode3D.ToString());
            // Publishes 0 as the OSD id outside 3D mode.
            GUIPropertyManager.SetProperty(TagCurrentOsd, IsMode3D ? CurrentOsd.ToString() : "0");
            GUIPropertyManager.SetProperty(TagMode3DTitleLabel, Translations.GetByName("Mode3DTitleLabel"));
            GUIPropertyManager.SetProperty(TagCurrentSourceFormatLabel, Translations.GetByName("CurrentSourceFormatLabel"));
            GUIPropertyManager.SetProperty(TagCurrentOutputFormatLabel, Translations.GetByName("CurrentOutputFormatLabel"));
            GUIPropertyManager.SetProperty(TagCycleSourceFormatsLabel, Translations.GetByName("CycleSourceFormatsLabel"));
            GUIPropertyManager.SetProperty(TagCycleOutputFormatsLabel, Translations.GetByName("CycleOutputFormatsLabel"));
            GUIPropertyManager.SetProperty(TagHorizontalParallaxLabel, Translations.GetByName("HorizontalParallaxLabel"));
            GUIPropertyManager.SetProperty(TagVerticalParallaxLabel, Translations.GetByName("VerticalParallaxLabel"));
            if (!IsMode3D || FilterWrapper == null) return;
            GUIPropertyManager.SetProperty(TagCurrentHorizontalParallax, FilterWrapper.HorizontalParallax.ToString());
            GUIPropertyManager.SetProperty(TagCurrentVerticalParallax, FilterWrapper.VerticalParallax.ToString());
            // The format shown is found in three hops: the raw filter value maps to a property
            // value id, that id maps to a FilterPropertyValue, and that value's Name is
            // translated.
            GUIPropertyManager.SetProperty(TagCurrentSourceFormat,
                                           Translations.GetByName(Settings.FilterPropertyValues[
                                               sourceFormatProperty.StereoscopicValueToFilterPropertyValueIds[
                                                   FilterWrapper.SourceFormat]].Name));
            GUIPropertyManager.SetProperty(TagCurrentOutputFormat,
                                           Translations.GetByName(Settings.FilterPropertyValues[
                                               outputFormatProperty.StereoscopicValueToFilterPropertyValueIds[
                                                   FilterWrapper.OutputFormat]].Name));
        }

        /// <summary>
        /// Switches the global subtitle engine between the plain engine and a stereo wrapper around
        /// it, following Settings.UpdateSubtitles.
        /// </summary>
        public void UpdateSubtitles()
        {
            if (!Settings.UpdateSubtitles)
            {
                // Turning the option off unwraps the stereo engine back to its base engine, and
                // nothing else changes.
                if (SubEngine.engine is StereoSubEngine)
                    SubEngine.engine = ((StereoSubEngine)SubEngine.engine).BaseEngine;

                return;
            }

            // Only MPC and FFDShow engines get a stereo wrapper. Any other engine is left as it
            // is, and the change handlers then skip it because it is not a StereoSubEngine.
            if (SubEngine.GetInstance() is MpcEngine)
            {
                SubEngine.engine = new StereoMpcSubEngine(SubEngine.GetInstance());
            }
            else if (SubEngine.GetInstance() is FFDShowEngine)
            {
                SubEngine.engine = new StereoFfdShowSubEngine(SubEngine.GetInstance());
            }

            // Before Init creates the filter there are no values to pass on.
            if (FilterWrapper == null) return;

            // Calls the change handlers directly with the current values. A freshly wrapped engine
            // thus gets the output format, video size and parallax without waiting for a filter
            // event.
            FilterPropertyChangedEventArgs eventArgsOutputFormat = new FilterPropertyChangedEventArgs
            {
                NewValue = FilterWrapper.OutputFormat
            };
            OnOutputFormatChanged(this, eventArgsOutputFormat);

            FilterPropertyChangedEventArgs eventArgsHorizontalParallax = new FilterPropertyChangedEventArgs
            {
                NewValue = FilterWrapper.HorizontalParallax
            };
            OnHorizontalParallaxChanged(this, eventArgsHorizontalParallax);

            FilterPropertyChangedEventArgs eventArgsVerticalParallax = new FilterPropertyChangedEventArgs
            {
                NewValue = FilterWrapper.VerticalParallax
            };
            OnVerticalParallaxChanged(this, eventArgsVerticalParallax);
        }

        #endregion Overrides

        #region Private Methods

        /// <summary>
        /// Returns false when no key is pressed or the key differs from the hotkey. A hotkey with
        /// no first modifier matches whatever modifiers are held. Each further modifier that is set
        /// is compared with the held modifiers too.
        /// </summary>
        private static bool IsHotKey(Keys currentKeys, Keys currentModifiers,
            Keys hotkey, Keys hotkeyModifier1, Keys hotkeyModifier2, Keys hotkeyModifier3)
        {
            if (currentKeys == Keys.None)
                return false;

            if (hotkey != currentKeys)
                return false;

            if (hotkeyModifier1 == Keys.None)
                return true;

            if (currentModifiers != hotkeyModifier1)
                return false;

            if (hotkeyModifier2 == Keys.None)
                return true;

            if (currentModifiers != hotkeyModifier2)
                return false;

            if (hotkeyModifier3 == Keys.None)
                return true;

            return currentModifiers == hotkeyModifier3;
        }

        /// <summary>
        /// Each profile property starts from its DefaultValue, which is the value SaveGlobally
        /// properties use. Per-media-type and per-source properties override it when a value is
        /// stored for the current media type or source key. The profile property id is mapped to
        /// the filter's own property id before the value is set. Example: a per-source property
        /// with DefaultValue 0 and 12 stored under the current file's key sets 12; for a new file
        /// it sets 0.
        /// </summary>
        private void ApplyProfile(Profile profile)
        {
            if (profile == null)
            {
                LogError("ApplyProfile", "Could not apply null profile");
                return;
            }
            if (!profile.Enabled)
            {
                LogError("ApplyProfile", "Could not apply disabled profile");
                return;
            }
            // Marks the profile as active before its values are applied.
            Settings.CurrentProfile = profile.Id;

            foreach (KeyValuePair<int, ProfileProperty> entry in profile.ProfileProperties)
            {
                ProfileProperty profileProperty = entry.Value;
                int valueToSet = profileProperty.DefaultValue;
                switch (profileProperty.PropertyType)
                {
                    case ProfileProperty.ProfilePropertyType.SavePerMediaType:
                        ProfilePropertyPerMediaType propertyPerMediaType = (ProfilePropertyPerMediaType)profileProperty;
                        if (propertyPerMediaType.Value.ContainsKey(CurrentMediaType))
                        {
                            valueToSet = propertyPerMediaType.Value[CurrentMediaType];
                        }
                        break;
                    case ProfileProperty.ProfilePropertyType.SavePerSource:
                        ProfilePropertyPerSource propertyPerSource = (ProfilePropertyPerSource)profileProperty;
                        string fileHash = GetCurrentMediaHash();
                        if (propertyPerSource.Value.ContainsKey(fileHash))
                        {
                            valueToSet = propertyPerSource.Value[fileHash];
                        }
                        break;
                }
                int stereoscopicFilterPropertyId = Settings.FilterProperties[profileProperty.PropertyId].StereoscopicFilterPropertyId;
                FilterWrapper.SetProperty(stereoscopicFilterPropertyId, valueToSet);
            }
            // Refreshes the skin values once, after all properties are set.
            UpdateGuiProperties();
        }

        /// <summary>
        /// Does nothing until the filter is initialized. Each call disposes any existing
        /// calibrator; when the stereoscopic menu option is on, it builds a new one with the
        /// current output format and starts it. Turning the option off therefore just disposes it.
        /// </summary>
        private void Calibrate()
        {
            if (!FilterWrapper.Initialized)
                return;
            if (calibrator != null)
            {
                calibrator.Dispose();
                calibrator = null;
            }
            if (Settings.StereoscopicMenu)
            {
                calibrator = new Calibrator { OutputFormat = FilterWrapper.OutputFormat };
                calibrator.Start();
            }
        }

        /// <summary>
        /// The return value tells the menu chain whether to go on: false ends it, and ShowMenu then
        /// returns false up every level. backwardSteps tells ShowMenu how many menu levels to step
        /// back: -1 for none and 1 for PrevMenu. GotoMenu hands the counter to the nested menu.
        /// </summary>
        private bool ExecuteCommand(MenuCommand command, ref int backwardSteps)
        {
            switch (command.CommandType)
            {
                case MenuCommand.MenuCommandType.Nothing:
                    backwardSteps = -1;
                    return true;

                case MenuCommand.MenuCommandType.PropertySet:
                    backwardSteps = -1;
                    return ExecuteCommandPropertySet(command);

                case MenuCommand.MenuCommandType.PropertyIncrease:
                    backwardSteps = -1;
                    return ExecuteCommandPropertyCycle(command, 1);

                case MenuCommand.MenuCommandType.PropertyDecrease:
                    backwardSteps = -1;
                    return ExecuteCommandPropertyCycle(command, -1);

                case MenuCommand.MenuCommandType.GotoMenu:
                    return ExecuteCommandGoTo(command, ref backwardSteps);

                case MenuCommand.MenuCommandType.PrevMenu:
                    backwardSteps = 1;
                    return true;

                case MenuCommand.MenuCommandType.UpdateProfile:
                    // Turning updating on saves every current value into the profile at once;
                    // turning it off makes SaveProperties do nothing.
                    Settings.UpdateProfile = !Settings.UpdateProfile;
                    SaveProperties();
                    backwardSteps = -1;
                    return true;

                case MenuCommand.MenuCommandType.ApplyProfile:
                    backwardSteps = -1;
                    return ExecuteCommandApplyProfile(command);

                // The first press enables 3D processing in the plugin. A long press while it is
                // enabled disables it. A short press toggles IsMode3D and shows the current OSD
                // menu, and only that case keeps the menu chain going.
                case MenuCommand.MenuCommandType.SetMode3D:
                    if (!ParentPlugin.Mode3DIsEnabled)
                    {
                        ParentPlugin.Enable3DProcessing();
                        return false;
                    }

                    if (longPress)
                    {
                        ParentPlugin.Disable3DProcessing();
                        return false;
                    }

                    IsMode3D = !IsMode3D;
                    UpdateGuiProperties();
                    ShowMenu(Settings.Menus[CurrentOsd]);
                    backwardSteps = -1;
                    return true;
                // The remaining toggles flip a setting, apply it and return false.
                case MenuCommand.MenuCommandType.UpdateSubtitles:
                    Settings.UpdateSubtitles = !Settings.UpdateSubtitles;
                    UpdateSubtitles();
                    return false;
                case MenuCommand.MenuCommandType.DetectLetterbox:
                    Settings.DetectLetterbox = !Settings.DetectLetterbox;
                    DetectLetterbox();
                    return false;
                case MenuCommand.MenuCommandType.StereoscopicMenu:
                    Settings.StereoscopicMenu = !Settings.StereoscopicMenu;
                    Calibrate();
                    return false;
            }

            // Reached only for a command type that no case handles.
            LogError("ExecuteCommand", "CommandType out of range");
            return false;
        }

        /// <summary>
        /// Applies the profile named by the command; a wrong command type or an unknown profile id
        /// is logged and ends the chain.
        /// </summary>
        private bool ExecuteCommandApplyProfile(MenuCommand command)
        {
            MenuCommandApplyProfile cmdApplyProfile = command as MenuCommandApplyProfile;
            if (cmdApplyProfile == null)
            {
                LogError("ExecuteCommandApplyProfile", "Could not cast to MenuCommandApplyProfile");
                return false;
            }
            if (!Settings.Profiles.ContainsKey(cmdApplyProfile.ProfileId))
            {
                LogError("ExecuteCommandApplyProfile", "Could not find profile id " + cmdApplyProfile.ProfileId);
                return false;
            }

            ApplyProfile(Settings.Profiles[cmdApplyProfile.ProfileId]);
            return true;
        }

        /// <summary>
        /// A missing target menu is only a warning and returns true, so the current menu chain
        /// carries on.
        /// </summary>
        private bool ExecuteCommandGoTo(MenuCommand command, ref int backwardSteps)
        {
            if (!(command is MenuCommandGoTo))
            {
                LogError("ExecuteCommandGoTo", "MenuCommand is not of type MenuCommandGoto");
                return false;
            }

            if (Settings == null)
            {
                LogError("ExecuteCommandGoTo", "Settings are not initialized");
                return false;
            }

            MenuCommandGoTo cmdGoTo = (MenuCommandGoTo)command;
            if (!Settings.Menus.ContainsKey(cmdGoTo.MenuId))
            {
                LogWarn("ExecuteCommandGoTo", "MenuId {0} not found", cmdGoTo.MenuId);
                return true;
            }
            Menu newMenu = Settings.Menus[cmdGoTo.MenuId];

            // The nested menu shares backwardSteps, which is how a PrevMenu deeper down reaches
            // this level.
            return ShowMenu(newMenu, ref backwardSteps);
        }

        /// <summary>
        /// Moves a property one step forward (directionSign 1) or back (-1). Enumerations follow
        /// the linked value list, integers step through FixCycleProperty, and booleans flip between
        /// 0 and 1. Each change is saved with SaveProperties; missing configuration only logs a
        /// warning and returns true.
        /// </summary>
        private bool ExecuteCommandPropertyCycle(MenuCommand command, int directionSign)
        {
            if (!(command is MenuCommandPropertyCycle))
            {
                LogError("ExecuteCommandPropertyCycle", "MenuCommand is not of type MenuCommandPropertyCycle");
                return false;
            }

            if (Settings == null)
            {
                LogError("ExecuteCommandPropertyCycle", "Settings are not initialized");
                return false;
            }

            MenuCommandPropertyCycle cmdPropCycle = (MenuCommandPropertyCycle)command;
            if (!Settings.FilterProperties.ContainsKey(cmdPropCycle.PropertyId))
            {
                LogWarn("ExecuteCommandPropertyCycle", "PropertyId {0} not found", cmdPropCycle.PropertyId);
                return true;
            }
            FilterProperty filterProperty = Settings.FilterProperties[cmdPropCycle.PropertyId];
            // The current raw value is read from the filter, not from settings, so the cycle
            // starts from the value the filter actually holds.
            int currentValue = FilterWrapper.GetProperty(filterProperty.StereoscopicFilterPropertyId);

            switch (filterProperty.PropertyType)
            {
                case FilterProperty.FilterPropertyTypes.Enumeration:
                    if (!(filterProperty is FilterPropertyEnum))
                    {
                        LogWarn("ExecuteCommandPropertyCycle", "Property Id {0} is not of type FilterPropertyEnum",
                            filterProperty.Id);
                        return true;
                    }
                    FilterPropertyEnum filterPropertyEnum = (FilterPropertyEnum)filterProperty;
                    // A raw value with no mapped property value leaves the filter unchanged.
                    if (filterPropertyEnum.StereoscopicValueToFilterPropertyValueIds.ContainsKey(currentValue))
                    {
                        int currentPropertyValueId =
                            filterPropertyEnum.StereoscopicValueToFilterPropertyValueIds[currentValue];
                        if (!(Settings.FilterPropertyValues[currentPropertyValueId] is FilterPropertyValueEnum))
                        {
                            LogWarn("ExecuteCommandPropertyCycle", "PropertyId {0} is not of type FilterPropertyValueEnum",
                                currentPropertyValueId);
                            return true;
                        }
                        FilterPropertyValueEnum currentFilterPropertyValue =
                            (FilterPropertyValueEnum)(Settings.FilterPropertyValues[currentPropertyValueId]);

                        // Forward example: values A, B and C are linked A to B to C to A, and B is
                        // disabled. From A the loop reads B, finds it disabled, follows B's next
                        // link to C and stops at C. The loop runs at most 100 steps.
                        int newValueId = currentFilterPropertyValue.NextPropertyValueId;
                        FilterPropertyValue newFilterPropertyValue = null;
                        int iterations = 0;
                        while (newValueId != currentFilterPropertyValue.Id && iterations++ < 100)
                        {
                            if (directionSign == -1)
                            {
                                newValueId = currentFilterPropertyValue.PrevPropertyValueId;
                            }
                            if (!Settings.FilterPropertyValues.ContainsKey(newValueId))
                            {
                                LogWarn("ExecuteCommandPropertyCycle", "PropertyId {0} not found to cycle", newValueId);
                                return true;
                            }

                            newFilterPropertyValue = Settings.FilterPropertyValues[newValueId];
                            if (newFilterPropertyValue.Enabled)
                                break;

                            if (!(newFilterPropertyValue is FilterPropertyValueEnum))
                            {
                                LogWarn("ExecuteCommandPropertyCycle",
                                    "Disabled propertyId {0} is not Enum to get the next enabled", newValueId);
                                return true;
                            }
                            currentFilterPropertyValue = (FilterPropertyValueEnum)newFilterPropertyValue;

                            newValueId = currentFilterPropertyValue.NextPropertyValueId;
                        }
                        // Null here means the value's next link points back to itself, so the loop
                        // never ran.
                        if (newFilterPropertyValue == null)
                        {
                            LogWarn("ExecuteCommandPropertyCycle", "PropertyId {0} does not have a valid cycle",
                                currentFilterPropertyValue.Id);
                            return true;
                        }
                        FilterWrapper.SetProperty(filterProperty.StereoscopicFilterPropertyId, newFilterPropertyValue.Value);
                        UpdateGuiProperties();

                    }
                    SaveProperties();
                    return true;

                case FilterProperty.FilterPropertyTypes.Integer:
                    FixCycleProperty(currentValue, directionSign, filterProperty.StereoscopicFilterPropertyId, cmdPropCycle.Step);
                    UpdateGuiProperties();
                    SaveProperties();
                    return true;

                case FilterProperty.FilterPropertyTypes.Boolean:
                    // Any nonzero value counts as on and becomes 0; 0 becomes 1.
                    FilterWrapper.SetProperty(filterProperty.StereoscopicFilterPropertyId,
                                              currentValue == 0 ? 1 : 0);
                    UpdateGuiProperties();
                    SaveProperties();
                    return true;
            }

            LogError("ExecuteCommandPropertyCycle", "PropertyType out of range");
            return false;
        }

        /// <summary>
        /// Unlike the cycle, this saves only the changed property, through SaveProperty.
        /// </summary>
        private bool ExecuteCommandPropertySet(MenuCommand command)
        {
            if (!(command is MenuCommandPropertySet))
            {
                LogError("ExecuteCommandPropertySet", "MenuCommand is not of type MenuCommandPropertySet");
                return false;
            }

            if (Settings == null)
            {
                LogError("ExecuteCommandPropertySet", "Settings are not initialized");
                return false;
            }

            MenuCommandPropertySet cmdPropSet = (MenuCommandPropertySet)command;
            if (!Settings.FilterProperties.ContainsKey(cmdPropSet.PropertyId))
            {
                LogWarn("ExecuteCommandPropertySet", "PropertyId {0} not found", cmdPropSet.PropertyId);
                return true;
            }
            FilterProperty settingsProperty = Settings.FilterProperties[cmdPropSet.PropertyId];
            switch (settingsProperty.PropertyType)
            {
                case FilterProperty.FilterPropertyTypes.Enumeration:
                    // For enumerations the command's Value is a property value id, not a raw
                    // filter value; the raw value comes from that entry.
                    if (!Settings.FilterPropertyValues.ContainsKey(cmdPropSet.Value))
                    {
                        LogWarn("ExecuteCommandPropertySet", "PropertyValueId {0} not found", cmdPropSet.Value);
                        return true;
                    }
                    FilterPropertyValue selectedValue = Settings.FilterPropertyValues[cmdPropSet.Value];
                    FilterWrapper.SetProperty(settingsProperty.StereoscopicFilterPropertyId, selectedValue.Value);
                    UpdateGuiProperties();
                    break;

                case FilterProperty.FilterPropertyTypes.Integer:
                    // Integer commands carry the raw filter value itself.
                    FilterWrapper.SetProperty(settingsProperty.StereoscopicFilterPropertyId, cmdPropSet.Value);
                    UpdateGuiProperties();
                    break;

                case FilterProperty.FilterPropertyTypes.Boolean:
                    // Any nonzero Value is normalized to 1.
                    FilterWrapper.SetProperty(settingsProperty.StereoscopicFilterPropertyId,
                                              cmdPropSet.Value == 0
                                                  ? 0
                                                  : 1);
                    UpdateGuiProperties();
                    break;

                default:
                    LogError("ExecuteCommandPropertySet", "PropertyType out of range");
                    return false;
            }

            SaveProperty(settingsProperty);
            return true;
        }

        /// <summary>
        /// The step is 1 unless the command asks for ParallaxStep, which uses
        /// Settings.ParallaxStep. The first write tries the current value plus one step in the
        /// given direction, which is enough when the filter accepts the value as it is.
        /// </summary>
        private void FixCycleProperty(int currentValue, int directionSign, int stereoscopicFilterPropertyId,
                                      MenuCommandPropertyCycle.CycleStep step)
        {
            int extraDelta = 0;

            int stepCycleNormal = 1;

            switch (step)
            {
                case MenuCommandPropertyCycle.CycleStep.ParallaxStep:
                    stepCycleNormal = Settings.ParallaxStep;
                    break;
            }

            // Example: with ParallaxStep 2, current value 10 and direction -1, this writes 8.
            FilterWrapper.SetProperty(stereoscopicFilterPropertyId, currentValue + stepCycleNormal * directionSign);

            int updatedValue = FilterWrapper.GetProperty(stereoscopicFilterPropertyId);
            int iterations = 0;

            // The filter may round or clamp what it is given, so the value is pushed further in
            // the same direction until the read-back changes. With step 1 from 5, it tries 6, then
            // 6 again, then 7, 8 and so on. The loop ends once the filter reports something other
            // than the starting value, or after 100 tries, e.g. at a limit the filter clamps to.
            while (updatedValue == currentValue && iterations++ < 100)
            {
                extraDelta = extraDelta + stepCycleNormal * directionSign;
                currentValue = updatedValue;
                FilterWrapper.SetProperty(stereoscopicFilterPropertyId, currentValue + extraDelta);
                updatedValue = FilterWrapper.GetProperty(stereoscopicFilterPropertyId);
            }
        }

        /// <summary>
        /// The first call fixes the key: the TV channel name when that skin property is set,
        /// otherwise the current file path. Later calls return the cached value until
        /// CurrentFileHash is set from outside.
        /// </summary>
        private string GetCurrentMediaHash()
        {
            if (!String.IsNullOrEmpty(CurrentFileHash))
                return CurrentFileHash;

            CurrentFileHash = !String.IsNullOrEmpty(GUIPropertyManager.GetProperty("#TV.View.channel")) ?
                GUIPropertyManager.GetProperty("#TV.View.channel") :
                g_Player.CurrentFile;

            return CurrentFileHash;
        }

        /// <summary>
        /// Returns 0 when there are no profiles or none is enabled, and callers treat 0 as no
        /// profile. When no profile is current yet, the first enabled one met while enumerating
        /// Settings.Profiles is chosen. A nonzero current id is returned without checking, even if
        /// that profile is disabled; ApplyProfile then rejects it.
        /// </summary>
        private int GetCurrentProfile()
        {
            if (Settings.Profiles == null || Settings.Profiles.Count == 0)
            {
                LogError("SaveProperty", "No profiles found!");
                return 0;
            }
            if (Settings.CurrentProfile == 0)
            {
                LogWarn("SaveProperty", "No default profile found, using the first one");
                foreach (KeyValuePair<int, Profile> entry in Settings.Profiles)
                {
                    if (!entry.Value.Enabled)
                        continue;

                    return entry.Key;
                }
                LogError("SaveProperty", "No enabled profiles found!!");
                return 0;
            }
            return Settings.CurrentProfile;
        }

        /// <summary>
        /// Builds a fresh list on every key event. A menu id of 0 or below yields an empty list, as
        /// does an id larger than the number of menus.
        /// </summary>
        private IEnumerable<MenuCommand> GetMenuCommands(int menuId)
        {
            Collection<MenuCommand> menuCommands = new Collection<MenuCommand>();

            if (Settings.Menus.Count < menuId || menuId <= 0)
                return menuCommands;

            foreach (int commandId in Settings.Menus[menuId].MenuCommandIds)
            {
                menuCommands.Add(Settings.MenuCommands[commandId]);
            }

            return menuCommands;
        }

        /// <summary>
        /// The down time is stored only when the held combination changes, so repeated key-down
        /// events for the same held key keep the first time. Example: holding a hotkey for 1500 ms
        /// produces repeats, but hotKeyDownTick stays at the first press, and the release is
        /// measured from that.
        /// </summary>
        private bool IsCommandsHotkeyDown(IEnumerable<MenuCommand> commands, KeyEventArgs e)
        {
            foreach (MenuCommand c in commands)
            {
                if (!IsHotKey(e.KeyCode, e.Modifiers, c.HotKey, c.HotKeyModifier1, c.HotKeyModifier2, c.HotKeyModifier3)) continue;
                if (e.KeyCode != hotKeyDown || e.Modifiers != hotKeyDownModifiers)
                {
                    hotKeyDown = e.KeyCode;
                    hotKeyDownModifiers = e.Modifiers;
                    hotKeyDownTick = DateTime.Now;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A release counts as long when key-down recorded the same combination and at least
        /// Settings.LongPressMilliseconds have passed. With a 1000 ms threshold, holding for 1200
        /// ms gives true and 300 ms gives false. A release with no matching recorded down counts as
        /// short. The held key is cleared afterwards, so the next press starts new timing.
        /// </summary>
        private bool IsCommandsHotkeyUp(IEnumerable<MenuCommand> commands, KeyEventArgs e, out MenuCommand foundCommand)
        {
            foundCommand = null;
            {
                foreach (MenuCommand c in commands)
                {
                    if (!IsHotKey(e.KeyCode, e.Modifiers, c.HotKey, c.HotKeyModifier1, c.HotKeyModifier2, c.HotKeyModifier3)) continue;
                    if (hotKeyDown == e.KeyCode && hotKeyDownModifiers == e.Modifiers &&
                        (DateTime.Now - hotKeyDownTick).TotalMilliseconds >= Settings.LongPressMilliseconds)
                    {
                        longPress = true;
                    }
                    else
                    {
                        longPress = false;
                    }
                    hotKeyDown = Keys.None;
                    hotKeyDownModifiers = Keys.None;
                    foundCommand = c;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes horizontal parallax to the stereo subtitle engine. It does nothing without a
        /// filter or while the plain engine is active.
        /// </summary>
        private void OnHorizontalParallaxChanged(object sender, FilterPropertyChangedEventArgs e)
        {
            if (FilterWrapper.Filter == null) return;
            if (!(SubEngine.engine is StereoSubEngine)) return;

            ((StereoSubEngine)SubEngine.engine).HorizontalParallax = e.NewValue;
        }

        /// <summary>
        /// Besides the format, the subtitle engine gets the filter's output size, read only when
        /// the filter implements ISTFConfig. The calibrator, if there is one, gets the new format
        /// too.
        /// </summary>
        private void OnOutputFormatChanged(object sender, FilterPropertyChangedEventArgs e)
        {
            if (FilterWrapper.Filter == null) return;

            if (SubEngine.engine is StereoSubEngine && FilterWrapper.Filter is ISTFConfig)
            {
                int width;
                int height;
                ((ISTFConfig)FilterWrapper.Filter).GetOutputSize(out width, out height);
                ((StereoSubEngine)SubEngine.engine).OutputFormat = e.NewValue;
                ((StereoSubEngine)SubEngine.engine).VideoWidth = width;
                ((StereoSubEngine)SubEngine.engine).VideoHeight = height;
            }
            if (calibrator != null)
            {
                calibrator.OutputFormat = e.NewValue;
            }
        }

        private void OnVerticalParallaxChanged(object sender, FilterPropertyChangedEventArgs e)
        {
            if (FilterWrapper.Filter == null) return;
            if (!(SubEngine.engine is StereoSubEngine)) return;

            ((StereoSubEngine)SubEngine.engine).VerticalParallax = e.NewValue;
        }

        /// <summary>
        /// Receives crop sizes from the letterbox switcher and writes each side to the filter.
        /// DetectLetterbox calls it with zeros to clear the crop.
        /// </summary>
        private void OnViewModeSwitcherCrop(int left, int top, int right, int bottom)
        {
            // The filter's crop ids run left, right, top, bottom, unlike the argument order.
            FilterWrapper.SetProperty(TSTFConfig.PROP_CROPLEFT, left);
            FilterWrapper.SetProperty(TSTFConfig.PROP_CROPTOP, top);
            FilterWrapper.SetProperty(TSTFConfig.PROP_CROPRIGHT, right);
            FilterWrapper.SetProperty(TSTFConfig.PROP_CROPBOTTOM, bottom);
        }

        /// <summary>
        /// Stores the filter's current value of one property in the active profile. This happens
        /// only while Settings.UpdateProfile is on and the profile has an entry for that property.
        /// Global entries overwrite DefaultValue. Per-media-type entries are keyed by
        /// CurrentMediaType and per-source entries by GetCurrentMediaHash, and the key is added the
        /// first time.
        /// </summary>
        private void SaveProperty(FilterProperty property)
        {
            if (!Settings.UpdateProfile)
                return;

            Settings.CurrentProfile = GetCurrentProfile();

            if (Settings.CurrentProfile == 0)
                return;

            Profile profile = Settings.Profiles[Settings.CurrentProfile];

            ProfileProperty profileProperty;
            if (!profile.ProfileProperties.TryGetValue(property.Id, out profileProperty))
            {
                return;
            }

            switch (profileProperty.PropertyType)
            {
                case ProfileProperty.ProfilePropertyType.SaveGlobally:
                    profileProperty.DefaultValue = FilterWrapper.GetProperty(property.StereoscopicFilterPropertyId);
                    break;
                case ProfileProperty.ProfilePropertyType.SavePerMediaType:
                    // With an Unknown media type nothing is saved for this property.
                    if (CurrentMediaType == g_Player.MediaType.Unknown)
                    {
                        LogError("SaveProperty", "Current media type not supported");
                        break;
                    }
                    ProfilePropertyPerMediaType propertyPerMediaType = (ProfilePropertyPerMediaType)profileProperty;
                    if (propertyPerMediaType.Value.ContainsKey(CurrentMediaType))
                    {
                        propertyPerMediaType.Value[CurrentMediaType] = FilterWrapper.GetProperty(property.StereoscopicFilterPropertyId);
                    }
                    else
                    {
                        propertyPerMediaType.Value.Add(CurrentMediaType, FilterWrapper.GetProperty(property.StereoscopicFilterPropertyId));
                    }
                    break;
                case ProfileProperty.ProfilePropertyType.SavePerSource:
                    string fileHash = GetCurrentMediaHash();
                    ProfilePropertyPerSource propertyPerSource = (ProfilePropertyPerSource)profileProperty;
                    if (propertyPerSource.Value.ContainsKey(fileHash))
                    {
                        propertyPerSource.Value[fileHash] = FilterWrapper.GetProperty(property.StereoscopicFilterPropertyId);
                    }
                    else
                    {
                        propertyPerSource.Value.Add(fileHash, FilterWrapper.GetProperty(property.StereoscopicFilterPropertyId));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fills the shared dialog with the menu's items, optionally preceded by one entry per
        /// profile, shows it modally and runs the chosen command. The dialog's selected id is
        /// matched against newCommands, whose keys are the 1-based positions in which items were
        /// added. Profile entries and menu entries therefore share one numbering.
        /// </summary>
        private bool ShowDialogMenu(Menu menu, ref int backwardSteps)
        {
            if (dlg == null)
            {
                dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(2012);
            }

            if (dlg == null)
            {
                LogError("ShowDialogMenu", "Dialog menu could not be initialized");
                return false;
            }

            dlg.Reset();
            dlg.SetHeading(Translations.GetByName(menu.Name));

            Dictionary<int, MenuCommand> newCommands = new Dictionary<int, MenuCommand>();

            int initialCommandId = -1;
            // Some menus open on the item matching a filter value: the current raw value is mapped
            // through InitialOptionValues to a command id. A value with no entry keeps the stored
            // InitialOption.
            if (menu.InitialOptionType == Menu.MenuInitialOptionTypes.FromFilterProperty && menu.InitialOptionPropertyId > -1)
            {
                int stereoscopicFilterPropertyId = Settings.FilterProperties[menu.InitialOptionPropertyId].StereoscopicFilterPropertyId;
                int currentValue = FilterWrapper.GetProperty(stereoscopicFilterPropertyId);
                if (menu.InitialOptionValues.ContainsKey(currentValue))
                {
                    initialCommandId = menu.InitialOptionValues[currentValue];
                }
            }

            // The profile list appears only when there is more than one profile. Its commands are
            // built on the fly with ids -1, -2 and so on, and the active profile gets the enabled
            // icon.
            if (menu.MenuType == Menu.MenuTypes.DialogWithProfiles && Settings.Profiles.Count > 1)
            {
                int profileCommandId = -1;
                foreach (KeyValuePair<int, Profile> entry in Settings.Profiles)
                {
                    Profile profile = entry.Value;
                    string description = Translations.GetByName("Profile") + ": " + profile.Name;
                    string fileName;
                    if (Settings.CurrentProfile == profile.Id)
                    {
                        fileName = "MP3D\\option_enabled.png";
                    }
                    else
                    {
                        fileName = "MP3D\\option_disabled.png";
                    }
                    GUIListItem item = new GUIListItem(description) { IconImage = fileName };
                    dlg.Add(item);
                    MenuCommandApplyProfile command = new MenuCommandApplyProfile
                    {
                        Id = profileCommandId--,
                        CommandType = MenuCommand.MenuCommandType.ApplyProfile,
                        Enabled = true,
                        ProfileId = profile.Id,
                    };
                    newCommands.Add(newCommands.Count + 1, command);
                }
            }
            {
                foreach (int commandId in menu.MenuCommandIds)
                {
                    if (Settings == null)
                    {
                        LogError("ShowDialogMenu", "Configuration is not initialized");
                        return false;
                    }
                    if (!Settings.MenuCommands.ContainsKey(commandId))
                    {
                        LogWarn("ShowDialogMenu", "CommandId {0} not found. Ignoring", commandId);
                        continue;
                    }
                    MenuCommand command = Settings.MenuCommands[commandId];
                    string description = Translations.GetByName(command.Name);
                    // An icon named after the command is used only when that file exists under the
                    // skin's Media folder; otherwise the item has no icon.
                    string fileName = "MP3D" + "\\" + command.Name + ".png";
                    if (!File.Exists(Path.Combine(Config.GetFolder(Config.Dir.Skin), @"Media\" + fileName)))
                    {
                        fileName = string.Empty;
                    }

                    // Items that open another menu get a trailing ellipsis. Toggle commands show
                    // the enabled or disabled icon for their current setting.
                    if (command.CommandType == MenuCommand.MenuCommandType.GotoMenu ||
                        command.CommandType == MenuCommand.MenuCommandType.PrevMenu)
                    {
                        description = description + " ...";
                    }
                    else if (command.CommandType == MenuCommand.MenuCommandType.UpdateProfile)
                    {
                        if (Settings.UpdateProfile)
                        {
                            fileName = "MP3D\\option_enabled.png";
                        }
                        else
                        {
                            fileName = "MP3D\\option_disabled.png";
                        }
                    }
                    else if (command.CommandType == MenuCommand.MenuCommandType.UpdateSubtitles)
                    {
                        if (Settings.UpdateSubtitles)
                        {
                            fileName = "MP3D\\option_enabled.png";
                        }
                        else
                        {
                            fileName = "MP3D\\option_disabled.png";
                        }
                    }
                    else if (command.CommandType == MenuCommand.MenuCommandType.DetectLetterbox)
                    {
                        if (Settings.DetectLetterbox)
                        {
                            fileName = "MP3D\\option_enabled.png";
                        }
                        else
                        {
                            fileName = "MP3D\\option_disabled.png";
                        }
                    }
                    else if (command.CommandType == MenuCommand.MenuCommandType.StereoscopicMenu)
                    {
                        if (Settings.StereoscopicMenu)
                        {
                            fileName = "MP3D\\option_enabled.png";
                        }
                        else
                        {
                            fileName = "MP3D\\option_disabled.png";
                        }
                    }
                    GUIListItem item = new GUIListItem(description) { IconImage = fileName };
                    dlg.Add(item);
                    newCommands.Add(newCommands.Count + 1, command);
                    // InitialOption is a 0-based label index, and Count - 1 is this item's index,
                    // counting any profile items above it.
                    if (command.Id == initialCommandId)
                    {
                        menu.InitialOption = newCommands.Count - 1;
                    }
                }
            }

            // contextMenuShown brackets DoModal, so the key handlers and the public ShowMenu
            // ignore input while the dialog is open.
            dlg.SelectedLabel = menu.InitialOption;
            contextMenuShown = true;
            dlg.DoModal(ActiveWindowId);
            contextMenuShown = false;
            // -1 means the dialog was closed without a choice. Like the toggle commands, this
            // ends the whole menu chain, so a menu that stays visible is not shown again.
            if (dlg.SelectedId == -1)
            {
                return false;
            }

            // A selected id with no command is logged, but the chain keeps going.
            if (!newCommands.ContainsKey(dlg.SelectedId))
            {
                LogWarn("ShowDialogMenu", "The command selected was not found in commands added to dialog");
                return true;
            }

            // RememberLast menus reopen on the label just chosen.
            if (menu.InitialOptionType == Menu.MenuInitialOptionTypes.RememberLast)
            {
                menu.InitialOption = dlg.SelectedLabel;
            }

            // The chosen command runs with the shared backwardSteps, so its outcome decides
            // whether ShowMenu shows this menu again.
            return ExecuteCommand(newCommands[dlg.SelectedId], ref backwardSteps);
        }

        /// <summary>
        /// Shows a menu, then checks backwardSteps to decide whether to show it again. -1 means the
        /// command finished, and the menu reappears only if AfterCommandAction is Visible. 0 means
        /// a nested menu stepped back to this level, so the menu reappears and the counter resets
        /// to -1. Larger values are counted down and this level closes. Trace: in menu A, Goto B,
        /// then PrevMenu in B sets 1; B closes leaving 0, so A is shown again.
        /// </summary>
        private bool ShowMenu(Menu menu, ref int backwardSteps)
        {
            if (menu == null)
                return false;
            bool processAfterMenu;
            do
            {
                // Rebuilt on each pass, so the hotkeys monitored in 3D mode belong to the menu on
                // screen.
                monitorCommandsFromMenu.Clear();
                foreach (int commandId in menu.MenuCommandIds)
                {
                    monitorCommandsFromMenu.Add(Settings.MenuCommands[commandId]);
                }
                switch (menu.MenuType)
                {
                    // An OSD menu is not modal: it only becomes the current OSD and updates the
                    // skin properties.
                    case Menu.MenuTypes.Osd:
                        CurrentOsd = menu.Id;
                        UpdateGuiProperties();
                        break;
                    case Menu.MenuTypes.Dialog:
                    case Menu.MenuTypes.DialogWithProfiles:
                        // A false result, from a cancelled dialog or a command that ends the
                        // chain, closes every menu level.
                        if (!ShowDialogMenu(menu, ref backwardSteps))
                            return false;
                        break;
                    default:
                        LogError("ExecuteCommand", "MenuType out of range");
                        return false;
                }

                if (backwardSteps == -1)
                    processAfterMenu = menu.AfterCommandAction == Menu.MenuAfterCommandActions.Visible;
                else if (backwardSteps == 0)
                {
                    processAfterMenu = true;
                    backwardSteps = -1;
                }
                else
                {
                    processAfterMenu = false;
                    backwardSteps = backwardSteps - 1;
                }
            }
            while (processAfterMenu);

            return true;
        }

        #endregion Private Methods
    }
}
