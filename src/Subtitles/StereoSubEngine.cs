/*
 * Wraps an existing subtitle engine so subtitles can be drawn for stereoscopic video. The abstract
 * base forwards the subtitle calls and properties to the wrapped engine, and adds parallax, output
 * format and video size as plain values that the caller sets. The MPC variant overrides Render to
 * draw each subtitle twice, once in each half of the frame, with the two copies shifted apart by
 * the parallax. The ffdshow variant does no drawing of its own. It reaches a private field of the
 * wrapped engine by reflection, switches on ffdshow's stereoscopic subtitle flag, and switches it
 * off again in its finalizer.
 */
using System.Drawing;

using FFDShow;

using MediaPortal.Player.Subtitles;

using MP3D.Stereoscopic;

namespace MP3D.Subtitles
{
    public abstract class StereoSubEngine : ISubEngine
    {
        #region Variables & Properties

        /// <summary>
        /// Set once by the constructor; every forwarded call goes to this engine.
        /// </summary>
        public ISubEngine BaseEngine { get; private set; }

        #endregion

        #region Constructor, Destructor

        protected StereoSubEngine(ISubEngine baseEngine)
        {
            BaseEngine = baseEngine;
        }

        #endregion

        #region ISubEngine Members

        public virtual void DelayMinus()
        {
            BaseEngine.DelayMinus();
        }

        public virtual void DelayPlus()
        {
            BaseEngine.DelayPlus();
        }

        public virtual void FreeSubtitles()
        {
            BaseEngine.FreeSubtitles();
        }

        public virtual int GetCount()
        {
            return BaseEngine.GetCount();
        }

        public virtual string GetLanguage(int i)
        {
            return BaseEngine.GetLanguage(i);
        }

        public virtual string GetSubtitleName(int i)
        {
            return BaseEngine.GetSubtitleName(i);
        }

        public virtual bool IsModified()
        {
            return BaseEngine.IsModified();
        }

        public virtual bool LoadSubtitles(DirectShowLib.IGraphBuilder graphBuilder, string filename)
        {
            return BaseEngine.LoadSubtitles(graphBuilder, filename);
        }

        public virtual void Render(Rectangle subsRect, Rectangle frameRect)
        {
            BaseEngine.Render(subsRect, frameRect);
        }

        public virtual void SaveToDisk()
        {
            BaseEngine.SaveToDisk();
        }

        public virtual void SetTime(long nssampleTime)
        {
            BaseEngine.SetTime(nssampleTime);
        }

        public virtual AutoSaveTypeEnum AutoSaveType
        {
            get { return BaseEngine.AutoSaveType; }
        }

        public virtual bool AutoShow
        {
            get { return BaseEngine.AutoShow; }
            set { BaseEngine.AutoShow = value; }
        }

        public virtual int Current
        {
            get { return BaseEngine.Current; }
            set { BaseEngine.Current = value; }
        }

        public virtual int Delay
        {
            get { return BaseEngine.Delay; }
            set { BaseEngine.Delay = value; }
        }

        public virtual int DelayInterval
        {
            get { return BaseEngine.DelayInterval; }
        }

        public virtual bool Enable
        {
            get { return BaseEngine.Enable; }
            set { BaseEngine.Enable = value; }
        }

        /// <summary>
        /// Parallax is in video pixels; StereoMpcSubEngine.Render halves it and scales it to
        /// subtitle-rect pixels.
        /// </summary>
        public virtual int HorizontalParallax { get; set; }

        /// <summary>
        /// Matched against the CONSTS layout constants; any other value renders a single unchanged
        /// copy.
        /// </summary>
        public virtual int OutputFormat { get; set; }

        public virtual int VerticalParallax { get; set; }

        /// <summary>
        /// A zero height or width is replaced by 1 in Render's scaling, so it never divides by
        /// zero.
        /// </summary>
        public virtual int VideoHeight { get; set; }

        public int VideoWidth { get; set; }

        #endregion
    }

    public class StereoMpcSubEngine : StereoSubEngine
    {
        #region Variables

        /// <summary>
        /// Counts Render calls; because of the post-increment, calls 0 and 1 draw nothing and
        /// drawing starts with the third call.
        /// </summary>
        private int renderCount;

        #endregion

        #region Constructor

        public StereoMpcSubEngine(ISubEngine baseEngine) : base(baseEngine)
        {
        }

        #endregion

        #region Overrides

        public override void Render(Rectangle subsRect, Rectangle frameRect)
        {
            // Example: HorizontalParallax 20, subsRect width 1920 and VideoWidth 1280 give 10 *
            // 1.5 = 15; the cast truncates toward zero.
            int hp = (int)((HorizontalParallax / 2.0) * ((double)subsRect.Width / (VideoWidth == 0 ? 1 : VideoWidth)));
            int vp = (int)((VerticalParallax / 2.0) * ((double)subsRect.Height / (VideoHeight == 0 ? 1 : VideoHeight)));

            if(renderCount++ <= 1) return;

            switch(OutputFormat)
            {
                case CONSTS.METHOD_OVERUNDER1:
                case CONSTS.METHOD_OVERUNDER2:
                    // vertical split - top and bottom
                    subsRect.Y = vp;
                    // Each eye gets half the height. With height 1080 and vp 5, the first copy is
                    // drawn at Y 5 and the second at Y 540 - 5 = 535; frameRect is left untouched
                    // here.
                    subsRect.Height = subsRect.Height / 2;
                    base.Render(subsRect, frameRect);
                    subsRect.Y = subsRect.Height - vp;
                    base.Render(subsRect, frameRect);
                    break;

                case CONSTS.METHOD_SIDEBYSIDE1:
                case CONSTS.METHOD_SIDEBYSIDE2:
                    // left and right
                    subsRect.X += hp;
                    frameRect.X += hp;
                    subsRect.Y -= vp;
                    frameRect.Y -= vp;
                    // Both rects are halved so that each copy fits into one half of the picture.
                    subsRect.Width = subsRect.Width / 2;
                    frameRect.Width = frameRect.Width / 2;
                    base.Render(subsRect, frameRect);
                    // Unlike frameRect, subsRect.X is set outright rather than shifted, so the
                    // left offset is dropped: with width 1920 and hp 10 it becomes 960 - 10 = 950.
                    subsRect.X = subsRect.Width - hp;
                    // Moves on by half the width and takes back 2*hp, which undoes the first shift
                    // and applies the opposite one, and likewise 2*vp vertically. With X 0, width
                    // 1920 and hp 10, the first X is 10 and the second is 950.
                    frameRect.X += frameRect.Width - (hp * 2);
                    subsRect.Y += vp * 2;
                    frameRect.Y += vp * 2;
                    base.Render(subsRect, frameRect);
                    break;

                // Unknown or 2D formats pass straight through with one render.
                default:
                    base.Render(subsRect, frameRect);
                    break;
            }
        }

        #endregion
    }

    public class StereoFfdShowSubEngine : StereoSubEngine
    {
        #region Variables & Properties

        private readonly FFDShowAPI ffdshowApi;

        #endregion

        #region Constructor, Destructor

        public StereoFfdShowSubEngine(ISubEngine baseEngine) : base(baseEngine)
        {
            // Looks up a non-public instance field named ffdshowAPI on the wrapped engine's
            // runtime type; if it is missing or null, the object stays a plain pass-through and
            // the flag is never set.
            var field = baseEngine.GetType().GetField("ffdshowAPI", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if(field == null) return;

            ffdshowApi = (FFDShowAPI)field.GetValue(baseEngine);
            if(ffdshowApi == null) return;

            ffdshowApi.setIntParam(FFDShowConstants.FFDShowDataId.IDFF_subProps_isStereoscopic, 1);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, at no set time, and clears
        /// the flag only if the constructor obtained the API.
        /// </summary>
        ~StereoFfdShowSubEngine()
        {
            if(ffdshowApi == null) return;

            ffdshowApi.setIntParam(FFDShowConstants.FFDShowDataId.IDFF_subProps_isStereoscopic, 0);
        }

        #endregion
    }
}
