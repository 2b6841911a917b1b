/*
 * Stands in for the MediaPortal host around the MP3D plug-in. The constructor points configuration
 * at a folder, installs the stereo filter, registers the windows and dialogs, and then starts the
 * plug-in. Execute turns each typed line into player, window, key, render or setting calls. It
 * then delivers the queued thread messages, so anything those calls posted reaches its handler
 * before the next line is read. SendKey feeds synthetic key events through the low-level keyboard
 * hook chain, as Windows would.
 */
namespace MP3D.Example
{
    using MediaPortal.Configuration;
    using MediaPortal.Dialogs;
    using MediaPortal.GUI.Library;
    using MediaPortal.Hooks;
    using MediaPortal.Player;
    using MediaPortal.Player.Subtitles;
    using MediaPortal.Profile;
    using StereoTransformation;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using TvPlugin;

    /// <summary>
    /// Does MediaPortal's part for MP3D: sets up the host, starts the plug-in, and carries out typed
    /// commands, delivering the queued thread messages after each as the host's main loop does.
    /// </summary>
    public class Host
    {
        public const string Help =
            "play FILE [video|tv]  play a file (an image file is its own video) or a TV channel fullscreen\n" +
            "window ID             activate a window (2005 fullscreen video, 602 fullscreen TV, 0 home)\n" +
            "key KEY               press and release a key (a System.Windows.Forms.Keys name)\n" +
            "hold KEY MS           hold a key down for MS milliseconds\n" +
            "render                draw one frame: every layer and the subtitles\n" +
            "set SECTION ENTRY VALUE  change a MediaPortal setting (subtitles engine MPC-HC|FFDShow)\n" +
            "stop | end            stop playback | play to the end\n" +
            "help | quit\n" +
            "A dialog's answer is the next line.";

        /// <summary>
        /// The Windows key-down and key-up message numbers, passed as wParam to the keyboard hooks.
        /// </summary>
        public const int WM_KEYDOWN = 0x100;
        public const int WM_KEYUP = 0x101;

        public Host(string folder)
        {
            // Set before anything else, so the filter, windows and plug-in all read their settings
            // under this folder.
            Config.BasePath = folder;
            StereoTransformationFilter.Install();
            // Registered before the plug-in starts, so activating 2005 or 602 and showing the
            // yes/no and menu dialogs find a registered window by id.
            GUIWindowManager.Add(new GUIWindow(2005));
            GUIWindowManager.Add(new GUIWindow(602));
            GUIWindowManager.Add(new GUIDialogYesNo());
            GUIWindowManager.Add(new GUIDialogMenu());
            this.Plugin = new Plugin();
            this.Plugin.Start();
        }

        public Plugin Plugin { get; private set; }

        /// <summary>
        /// Carries out one typed command; false for quit.
        /// </summary>
        public bool Execute(string line)
        {
            // Repeated spaces yield no empty words. An empty or blank line gives no words and
            // falls to the default case, which prints the help.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words.Length == 0 ? string.Empty : words[0])
            {
                case "play":
                    // Only a third word of tv takes the channel path; play with video, or with no
                    // third word, plays the file as video. Either way, the fullscreen window is
                    // then picked from what the player reports: 602 for TV, 2005 otherwise.
                    if (words.Length > 2 && words[2] == "tv")
                    {
                        TVHome.ViewChannel(new Channel(words[1]));
                    }
                    else
                    {
                        g_Player.Play(words[1], g_Player.MediaType.Video);
                    }
                    g_Player.FullScreen = true;
                    GUIWindowManager.ActivateWindow(g_Player.IsTV ? 602 : 2005);
                    break;

                case "window":
                    // Only the fullscreen video and TV windows show the video fullscreen.
                    g_Player.FullScreen = words[1] == "2005" || words[1] == "602";
                    GUIWindowManager.ActivateWindow(int.Parse(words[1]));
                    break;

                case "key":
                    SendKey(words[1], WM_KEYDOWN);
                    SendKey(words[1], WM_KEYUP);
                    break;

                case "hold":
                    SendKey(words[1], WM_KEYDOWN);
                    // The key stays down for the whole sleep. Thread messages are dispatched only
                    // after the key-up, at the end of Execute.
                    Thread.Sleep(int.Parse(words[2]));
                    SendKey(words[1], WM_KEYUP);
                    break;

                case "render":
                    // Layers are drawn first, so the subtitles land on top. Subtitles are drawn
                    // only while there is video, with the full graphics-context rectangle passed
                    // for both arguments.
                    GUILayerManager.Render(0);
                    if (g_Player.HasVideo)
                    {
                        Rectangle screen = new Rectangle(0, 0, GUIGraphicsContext.Width, GUIGraphicsContext.Height);
                        SubEngine.GetInstance().Render(screen, screen);
                    }
                    break;

                case "set":
                    new MPSettings().SetValue(words[1], words[2], words[3]);
                    break;

                case "stop":
                    g_Player.Stop();
                    break;

                case "end":
                    g_Player.EndOfFile();
                    break;

                case "quit":
                    // Returns before DispatchThreadMessages, so messages queued while the plug-in
                    // stops are not delivered.
                    this.Plugin.Stop();
                    return false;

                default:
                    Console.WriteLine(Help);
                    break;
            }
            // Runs after every command except quit, standing in for one pass of the host's message
            // loop.
            GUIWindowManager.DispatchThreadMessages();
            return true;
        }

        /// <summary>
        /// Delivers a key event to the keyboard hooks as Windows does: the message in wParam and a
        /// KBDLLHOOKSTRUCT, whose first field is the virtual key code, in lParam. True when a hook
        /// swallowed it.
        /// </summary>
        public static bool SendKey(string key, int message)
        {
            // 24 bytes covers KBDLLHOOKSTRUCT in both 32-bit processes (20 bytes) and 64-bit
            // processes (24 bytes). Its fields are vkCode, scanCode, flags and time, then the
            // pointer-sized extra info.
            IntPtr data = Marshal.AllocHGlobal(24);
            try
            {
                // AllocHGlobal memory is not cleared, so the block is zeroed and scan code, flags,
                // time and extra info read as 0.
                Marshal.Copy(new byte[24], 0, data, 24);
                // The name is parsed case-insensitively, so "right" gives Keys.Right, 39, written
                // as vkCode. An unknown name throws before any hook is called, and finally still
                // frees the block.
                Marshal.WriteInt32(data, (int) (Keys) Enum.Parse(typeof(Keys), key, true));
                return Hook.Call(HookType.WH_KEYBOARD_LL, new IntPtr(message), data);
            }
            finally
            {
                // Freed as soon as Hook.Call returns, so no hook may keep the pointer.
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
