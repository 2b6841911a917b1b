/*
 * Drives the example host with text commands and simulated hook keys, and reads MP3D's behaviour
 * from what it prints: filter property changes, menus, dialogs and OSD lines. It checks that the
 * OSD is attached only in the fullscreen video and TV windows while something plays, that hotkeys
 * run and are swallowed only while 3D mode is on, that long presses ask to disable or enable
 * processing, that set and cycle commands change the filter and GUI properties, and that menus and
 * profiles behave as configured. Render captures what one window's layer draws by briefly swapping
 * Console.Out.
 */
using System.Threading;
using System.Windows.Forms;
using MediaPortal.GUI.Library;
using MP3D.Configuration;
using MP3D.Example;
using MP3D.Stereoscopic;
using Xunit;

namespace MP3D.Tests
{
    public class MainWindowTests : HostTest
    {
        [Fact]
        public void FullscreenVideoOrTvAttachesTheOsdAndLeavingDetachesIt()
        {
            Start();

            string attached = Run("play movie.mkv\nrender");
            Assert.Contains("PROP_LAYOUT = 3", attached);
            Assert.Contains("3D mode: False (OSD 0)", attached);
            Run("window 1");
            // After leaving for window 1, the fullscreen video window 2005 draws no OSD.
            Assert.DoesNotContain("3D mode", Render(2005));
            Assert.Contains("PROP_METHOD = 13", Run("window 2005"));
            Assert.Contains("3D mode", Render(2005));
            Run("stop");
            // Stopping playback detaches the OSD, and so does "end" for TV in window 602.
            Assert.DoesNotContain("3D mode", Render(2005));
            Run("play news tv");
            Assert.Contains("3D mode", Render(602));
            Run("end");
            Assert.DoesNotContain("3D mode", Render(602));
        }

        [Fact]
        public void HotkeysFromTheHookRunTheirCommandsAndAreSwallowed()
        {
            Start();
            Run("play movie.mkv");

            // Hook.Call returns true only when a handler set Handled, so false here means that,
            // with 3D mode off, the key passes on.
            Assert.False(Host.SendKey("Right", Host.WM_KEYDOWN) || Host.SendKey("Right", Host.WM_KEYUP));
            Assert.Contains("3D mode: True (OSD 21)", Run("key D3\nrender"));
            Assert.True(Host.SendKey("Right", Host.WM_KEYDOWN));
            Assert.True(Host.SendKey("Right", Host.WM_KEYUP));
            // Run installs a fresh writer before executing, so the change caused by the hooked key
            // is expected to be printed while the empty command runs. One press from 0 with the
            // default step of 4 gives 4.
            Assert.Contains("PROP_ADJUSTHORIZONTALLY = 4", Run(string.Empty));
            Assert.Contains("3D mode: False (OSD 0)", Run("key D3\nrender"));
        }

        [Fact]
        public void LongPressOfTheModeKeyAsksToDisableAndWithProcessingOffTheKeyAsksToEnable()
        {
            Start();
            Run("play movie.mkv\nkey D3");

            // A hold of 1100 ms counts as a long press; answering "n" leaves 3D mode on.
            string longPress = Run("hold D3 1100\nrender", "n");
            Assert.Contains("Disable 3D processing", longPress);
            Assert.Contains("3D mode: True", longPress);
            // Answers are read in order: "y" disables processing on the long press, then the plain
            // D3 press asks to enable it and gets "n".
            Assert.Contains("Enable 3D processing", Run("hold D3 1100\nkey D3", "y", "n"));
        }

        [Fact]
        public void PropertyCommandsSetAndCycleTheFilterAndTheGuiFollows()
        {
            // Adds a Boolean property 5 mapped to PROP_STILLMODE, along with global hotkey
            // commands that cycle or set it and property 3.
            Configuration.Configuration settings = Defaults();
            settings.FilterProperties.Add(5, new FilterProperty { Id = 5, PropertyType = FilterProperty.FilterPropertyTypes.Boolean,
                                                                  StereoscopicFilterPropertyId = TSTFConfig.PROP_STILLMODE });
            settings.MenuCommands.Add(30, new MenuCommandPropertyCycle { Id = 30, PropertyId = 5, HotKey = Keys.F5,
                                                                         CommandType = MenuCommand.MenuCommandType.PropertyIncrease });
            settings.MenuCommands.Add(31, new MenuCommandPropertySet { Id = 31, PropertyId = 3, Value = 20, HotKey = Keys.F6,
                                                                       CommandType = MenuCommand.MenuCommandType.PropertySet });
            settings.MenuCommands.Add(32, new MenuCommandPropertySet { Id = 32, PropertyId = 5, Value = 7, HotKey = Keys.F7,
                                                                       CommandType = MenuCommand.MenuCommandType.PropertySet });
            settings.MenuCommands.Add(33, new MenuCommandPropertyCycle { Id = 33, PropertyId = 3, HotKey = Keys.F8,
                                                                         CommandType = MenuCommand.MenuCommandType.PropertyIncrease });
            settings.GlobalCommands.AddRange(new[] { 30, 31, 32, 33 });
            SaveSettings(settings);
            Start();
            Run("play movie.mkv\nkey D3");

            Assert.Contains("PROP_ADJUSTHORIZONTALLY = 20", Run("key F6"));
            // F6 sets 20, then Right adds the step of 4, giving 24, and the GUI property follows.
            Assert.Contains("PROP_ADJUSTHORIZONTALLY = 24", Run("key Right"));
            Assert.Equal("24", GUIPropertyManager.GetProperty("#MP3D.CurrentHorizontalParallax"));
            // Setting the Boolean property to 7 reaches the filter as 1.
            Assert.Contains("PROP_STILLMODE = 1", Run("key F7"));
            Assert.Contains("PROP_STILLMODE = 0", Run("key F5"));
            Assert.Contains("PROP_STILLMODE = 1", Run("key F5"));
            Assert.Contains("PROP_METHOD = 2", Run("key M", "4", "1", "3"));
            Assert.Contains("PROP_METHOD = 12", Run("key Up"));
            Assert.Equal("SIS", GUIPropertyManager.GetProperty("#MP3D.CurrentOutputFormat"));
            Assert.Contains("PROP_METHOD = 2", Run("key Down"));
            // With processing disabled, the F8 cycle runs on a background thread, so an endless
            // cycle fails the test after 10 s instead of hanging the run.
            Run("hold D3 1100", "y");
            Thread cycle = new Thread(() => Run("key F8")) { IsBackground = true };
            cycle.Start();
            Assert.True(cycle.Join(10000), "cycling without the filter does not end");
        }

        [Fact]
        public void MenusGoToAndBackListProfilesStartAtTheFilterValueAndSwitchTheOsd()
        {
            Configuration.Configuration settings = Defaults();
            // With menu 4 kept visible after a command, reopening it shows the marker on the
            // filter's current method.
            settings.Menus[4].AfterCommandAction = Configuration.Menu.MenuAfterCommandActions.Visible;
            SaveSettings(settings);
            Start();
            Run("play movie.mkv\nkey D3");

            string menus = Run("key M", "3", "6", "");
            Assert.Contains("1. Profile: 3D TV [MP3D\\option_enabled.png]", menus);
            Assert.Contains("2. Profile: Anaglyph [MP3D\\option_disabled.png]", menus);
            Assert.Contains("6. Back ...", menus);
            // After Back, the marker is on item 3, the item that opened the submenu.
            Assert.Contains("> 3. Source format ...", menus.Substring(menus.IndexOf("6. Back")));
            Assert.Contains("PROP_METHOD = 14", Run("key M", "4", "2", "2"));
            Assert.Contains("> 2. Side by side 2", Run("key M", "4", "2", ""));
            Assert.Contains("(OSD 20)", Run("key V\nrender"));
            Assert.Contains("PROP_ADJUSTVERTICALLY = 4", Run("key Up"));
            Assert.Contains("(OSD 21)", Run("key H\nrender"));
            // Returning through the settings menu must print its header only once.
            Assert.Single(Run("key M", "6", "", "2").Split('\n'), line => line.Contains("== Settings =="));
        }

        [Fact]
        public void ProfilesApplyAndTheUpdateToggleSavesIntoTheCurrentProfile()
        {
            Start();
            Run("play movie.mkv\nkey D3");

            Assert.Contains("PROP_METHOD = 39", Run("key M", "2"));
            Assert.Contains("2. Profile: Anaglyph [MP3D\\option_enabled.png]", Run("key Right\nkey M", "6", "1"));
            // Restart stops the plug-in, which saves the settings read back below.
            Restart();
            Profile saved = LoadSettings().Profiles[2];
            Assert.Equal(39, saved.ProfileProperties[2].DefaultValue);
            Assert.Equal(4, ((ProfilePropertyPerMediaType)saved.ProfileProperties[3]).Value[MediaPortal.Player.g_Player.MediaType.Video]);
            Assert.Equal(3, ((ProfilePropertyPerSource)saved.ProfileProperties[1]).Value["movie.mkv"]);

            string applied = Run("play movie.mkv");
            Assert.Contains("PROP_METHOD = 39", applied);
            Assert.Contains("PROP_ADJUSTHORIZONTALLY = 4", applied);
        }

        private static string Render(int windowId)
        {
            // The console is swapped only for the RenderLayer call, so the capture holds only what
            // that window draws.
            System.IO.StringWriter drawn = new System.IO.StringWriter();
            System.IO.TextWriter output = System.Console.Out;
            System.Console.SetOut(drawn);
            GUIWindowManager.GetWindow(windowId).RenderLayer(0);
            System.Console.SetOut(output);
            return drawn.ToString();
        }
    }
}
