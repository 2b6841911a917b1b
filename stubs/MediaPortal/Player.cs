// Stand-in for MediaPortal's MediaPortal.Player (Core.dll): g_Player, the video and TV players that keep their
// DirectShow graph, and the frame grabber. A player builds its graph from the filters that the host's
// settings enable for its section; nothing is decoded, and a played image file is the video's only frame.
using System;
using System.Collections.Generic;
using System.Drawing;
using DirectShowLib;
using MediaPortal.GUI.Library;
using MediaPortal.Profile;

namespace MediaPortal.Player
{
    public static class g_Player
    {
        public enum MediaType
        {
            Video,
            TV,
            Radio,
            Music,
            Recording,
            Unknown
        }

        public delegate void ChangedHandler(MediaType type, int stoptime, string filename);

        public delegate void EndedHandler(MediaType type, string filename);

        public delegate void StoppedHandler(MediaType type, int stoptime, string filename);

        private static MediaType currentType = MediaType.Unknown;

        public static event ChangedHandler PlayBackChanged;

        public static event EndedHandler PlayBackEnded;

        public static event StoppedHandler PlayBackStopped;

        public static string CurrentFile
        {
            get { return Player == null ? string.Empty : Player.CurrentFile; }
        }

        public static double CurrentPosition
        {
            get { return Player == null ? 0 : Player.CurrentPosition; }
        }

        public static bool FullScreen { get; set; }

        public static bool HasVideo
        {
            get { return IsVideo || IsTV || IsTVRecording; }
        }

        public static bool IsMusic
        {
            get { return Is(MediaType.Music); }
        }

        public static bool IsRadio
        {
            get { return Is(MediaType.Radio); }
        }

        public static bool IsTV
        {
            get { return Is(MediaType.TV); }
        }

        public static bool IsTVRecording
        {
            get { return Is(MediaType.Recording); }
        }

        public static bool IsVideo
        {
            get { return Is(MediaType.Video); }
        }

        public static BasePlayer Player { get; private set; }

        /// <summary>
        /// Builds the graph from the section's enabled filters ("mytv" for TV, else "movieplayer") and starts
        /// playing; a file already playing is replaced and PlayBackChanged raised for it.
        /// </summary>
        public static bool Play(string strFile, MediaType type)
        {
            if (Player != null)
            {
                BasePlayer previous = Player;
                Player = null;
                ChangedHandler changed = PlayBackChanged;
                if (changed != null)
                    changed(currentType, (int)previous.CurrentPosition, previous.CurrentFile);
            }
            string section = type == MediaType.TV ? "mytv" : "movieplayer";
            FilterGraph graph = new FilterGraph();
            Settings settings = new MPSettings();
            List<string> names = new List<string>();
            string name;
            for (int index = 0; (name = settings.GetValueAsString(section, "filter" + index, "undefined")) != "undefined"; index++)
            {
                IBaseFilter filter = settings.GetValueAsBool(section, "usefilter" + index, false) ? InstalledFilters.Create(name) : null;
                if (filter != null)
                {
                    graph.AddFilter(filter, name);
                    names.Add(name);
                }
            }
            currentType = type;
            Player = type == MediaType.TV ? (BasePlayer)new TSReaderPlayer(strFile, graph) : new VideoPlayerVMR7(strFile, graph);
            Console.WriteLine("Playing {0} as {1}, filters: {2}", strFile, type, names.Count == 0 ? "none" : string.Join(", ", names));
            return true;
        }

        public static void Stop()
        {
            StopPlayer(false);
        }

        /// <summary>
        /// The file played to its end.
        /// </summary>
        public static void EndOfFile()
        {
            StopPlayer(true);
        }

        /// <summary>
        /// A PLAYBACK_STARTED message whose Param1 is set seeks to that second.
        /// </summary>
        internal static void OnMessage(GUIMessage message)
        {
            if (message.Message == GUIMessage.MessageType.GUI_MSG_PLAYBACK_STARTED && message.Param1 > 0 && Player != null)
            {
                Player.CurrentPosition = message.Param1;
                Console.WriteLine("Seeked to {0} s", message.Param1);
            }
        }

        private static bool Is(MediaType type)
        {
            return Player != null && currentType == type;
        }

        private static void StopPlayer(bool ended)
        {
            if (Player == null)
                return;
            BasePlayer previous = Player;
            Player = null;
            if (ended && PlayBackEnded != null)
                PlayBackEnded(currentType, previous.CurrentFile);
            else if (!ended && PlayBackStopped != null)
                PlayBackStopped(currentType, (int)previous.CurrentPosition, previous.CurrentFile);
        }
    }

    public abstract class BasePlayer
    {
        protected BasePlayer(string file)
        {
            CurrentFile = file;
        }

        public string CurrentFile { get; private set; }

        public double CurrentPosition { get; set; }

        public int CurrentSubtitleStream { get; set; }

        public bool EnableSubtitle { get; set; }
    }

    /// <summary>
    /// The video player; its graph is the private field graphBuilder.
    /// </summary>
    public class VideoPlayerVMR7 : BasePlayer
    {
        private IGraphBuilder graphBuilder;

        public VideoPlayerVMR7(string file, IGraphBuilder graphBuilder) : base(file)
        {
            this.graphBuilder = graphBuilder;
        }
    }

    /// <summary>
    /// The TV player; its graph is the private field _graphBuilder.
    /// </summary>
    public class TSReaderPlayer : BasePlayer
    {
        private IGraphBuilder _graphBuilder;

        public TSReaderPlayer(string file, IGraphBuilder graphBuilder) : base(file)
        {
            _graphBuilder = graphBuilder;
        }
    }

    public class FrameGrabber
    {
        private static readonly FrameGrabber instance = new FrameGrabber();

        public static FrameGrabber GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// A copy of the current video frame, or null when there is none (nothing plays, or the file is no
        /// image).
        /// </summary>
        public Bitmap GetCurrentImage()
        {
            if (!g_Player.HasVideo)
                return null;
            try
            {
                return new Bitmap(g_Player.CurrentFile);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
