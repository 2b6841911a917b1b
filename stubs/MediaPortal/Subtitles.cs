// Stand-in for MediaPortal's MediaPortal.Player.Subtitles (Core.dll): the subtitle engine chosen by the host's
// "subtitles"/"engine" setting ("MPC-HC", the default, or "FFDShow"). MPC's Render prints the rectangles it
// draws the subtitles into; FFDShow draws inside its decoder, driven through its private ffdshowAPI.
using System;
using System.Drawing;
using DirectShowLib;
using FFDShow;
using MediaPortal.Profile;

namespace MediaPortal.Player.Subtitles
{
    public enum AutoSaveTypeEnum
    {
        Never,
        Ask,
        Always
    }

    public interface ISubEngine
    {
        AutoSaveTypeEnum AutoSaveType { get; }
        bool AutoShow { get; set; }
        int Current { get; set; }
        int Delay { get; set; }
        int DelayInterval { get; }
        bool Enable { get; set; }
        void DelayMinus();
        void DelayPlus();
        void FreeSubtitles();
        int GetCount();
        string GetLanguage(int i);
        string GetSubtitleName(int i);
        bool IsModified();
        bool LoadSubtitles(IGraphBuilder graphBuilder, string filename);
        void Render(Rectangle subsRect, Rectangle frameRect);
        void SaveToDisk();
        void SetTime(long nsSampleTime);
    }

    public static class SubEngine
    {
        public static ISubEngine engine;

        public static ISubEngine GetInstance()
        {
            if (engine == null)
            {
                string name = new MPSettings().GetValueAsString("subtitles", "engine", "MPC-HC");
                engine = name == "FFDShow" ? (ISubEngine)new FFDShowEngine() : new MpcEngine();
            }
            return engine;
        }
    }

    /// <summary>
    /// The state every engine keeps; a loaded file has one subtitle stream.
    /// </summary>
    public abstract class SubEngineBase : ISubEngine
    {
        private string file;

        protected SubEngineBase()
        {
            Enable = true;
            AutoShow = true;
        }

        public AutoSaveTypeEnum AutoSaveType
        {
            get { return AutoSaveTypeEnum.Never; }
        }

        public bool AutoShow { get; set; }

        public int Current { get; set; }

        public int Delay { get; set; }

        public int DelayInterval
        {
            get { return 100; }
        }

        public bool Enable { get; set; }

        public void DelayMinus()
        {
            Delay -= DelayInterval;
        }

        public void DelayPlus()
        {
            Delay += DelayInterval;
        }

        public void FreeSubtitles()
        {
            file = null;
        }

        public int GetCount()
        {
            return file == null ? 0 : 1;
        }

        public string GetLanguage(int i)
        {
            // Throws for every index here, where MediaPortal's subtitle engines return the
            // stream's language.
            throw new NotSupportedException();
        }

        public string GetSubtitleName(int i)
        {
            return file;
        }

        public bool IsModified()
        {
            return false;
        }

        public bool LoadSubtitles(IGraphBuilder graphBuilder, string filename)
        {
            file = filename;
            return true;
        }

        public abstract void Render(Rectangle subsRect, Rectangle frameRect);

        public void SaveToDisk()
        {
        }

        public void SetTime(long nsSampleTime)
        {
        }
    }

    public class MpcEngine : SubEngineBase
    {
        public override void Render(Rectangle subsRect, Rectangle frameRect)
        {
            Console.WriteLine("Subtitles drawn into {0} of frame {1}", subsRect, frameRect);
        }
    }

    public class FFDShowEngine : SubEngineBase
    {
        private FFDShowAPI ffdshowAPI = new FFDShowAPI();

        public override void Render(Rectangle subsRect, Rectangle frameRect)
        {
        }
    }
}
