/*
 * Covers the features that become active once 3D is on: subtitles drawn once per eye and the swap
 * of subtitle engine, the menu drawn side by side, letterbox detection that feeds crop values into
 * the filter, and the StereoscopicFilter wrapper. The scenario tests go through the HostTest
 * script runner. The last test builds a FilterGraph by hand and checks parallax steps of 16,
 * change events that carry old and new values, bit-level property edits, and behaviour when the
 * graph has no stereo filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using DirectShowLib;
using MediaPortal.Player.Subtitles;
using MP3D.Stereoscopic;
using MP3D.Subtitles;
using StereoTransformation;
using Xunit;

namespace MP3D.Tests
{
    public class StereoTests : HostTest
    {
        [Fact]
        public void SubtitlesAreDrawnOncePerEyeWithTheParallaxAndRevertedWhenTurnedOff()
        {
            Start();
            Run("play movie.mkv\nkey D3\nkey Right\nkey Right");

            string drawn = Run("render\nrender\nrender");
            // Each eye gets a 960-wide half of the 1920 frame, moved 4 pixels toward the centre:
            // the left half starts at 0+4 and the right half at 960−4.
            Assert.Contains("Subtitles drawn into {X=4,Y=0,Width=960,Height=1080} of frame {X=4,Y=0,Width=960,Height=1080}", drawn);
            Assert.Contains("Subtitles drawn into {X=956,Y=0,Width=960,Height=1080} of frame {X=956,Y=0,Width=960,Height=1080}", drawn);
            // Menu answers 6 then 2 turn stereo subtitles off, after which the engine must be the
            // plain MpcEngine again.
            Run("key M", "6", "2");
            Assert.IsType<MpcEngine>(SubEngine.engine);

            Restart();
            // With FFDShow chosen, turning stereo subtitles on must set the stereoscopic flag and
            // install StereoFfdShowSubEngine.
            Assert.Contains("FFDShow: IDFF_subProps_isStereoscopic = 1", Run("set subtitles engine FFDShow\nplay movie.mkv\nkey D3\nkey M", "6", "2"));
            Assert.IsType<StereoFfdShowSubEngine>(SubEngine.engine);
        }

        [Fact]
        public void StereoscopicMenuDrawsEveryLayerAndDialogOncePerHalfUntilTurnedOff()
        {
            Start();
            Run("play movie.mkv\nkey D3\nkey M", "6", "4");

            string frame = Run("render");
            // Every layer is drawn twice, at x 0 and x 960, each with half horizontal zoom.
            Assert.Contains("[0,0 zoom 0.5x1] 3D mode: True", frame);
            Assert.Contains("[960,0 zoom 0.5x1] 3D mode: True", frame);
            string dialog = Run("key M", "");
            Assert.Contains("[0,0 zoom 0.5x1] == 3D ==", dialog);
            Assert.Contains("[960,0 zoom 0.5x1] == 3D ==", dialog);
            // Two Up presses switch to top-and-bottom, so the halves are stacked at y 540 with
            // vertical zoom 0.5.
            Assert.Contains("[0,540 zoom 1x0.5] 3D mode: True", Run("key Up\nkey Up\nrender"));
            Run("key M", "6", "4");
            string restored = Run("render");
            // Once the feature is off, exactly one full-size draw of the layer remains.
            Assert.Single(restored.Split('\n'), line => line.Contains("3D mode: True"));
            Assert.Contains("[0,0 zoom 1x1] 3D mode: True", restored);
        }

        [Fact]
        public void LetterboxBarsInTheFrameCropTheFilterUntilDetectionIsTurnedOff()
        {
            string file = Path.Combine(Folder, "letterbox.png");
            Directory.CreateDirectory(Folder);
            // A 320x240 black frame with a 300x180 gray block at (10,30) has bars of 10 pixels
            // left and right (320−10−300) and 30 pixels top and bottom (240−30−180), which are the
            // crop values expected.
            using (Bitmap bitmap = new Bitmap(320, 240))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Black);
                    graphics.FillRectangle(Brushes.Gray, 10, 30, 300, 180);
                }
                bitmap.Save(file, ImageFormat.Png);
            }
            Start();

            Run("play " + file + "\nkey D3\nkey M", "6", "3");
            // Detection finishes later than Run returns, so this polls for up to 50 × 100 ms (5 s)
            // until the bottom crop shows up in Output.
            for (int wait = 0; wait < 50 && !Output.Contains("PROP_CROPBOTTOM = 30"); wait++)
                Thread.Sleep(100);
            Assert.Contains("PROP_CROPLEFT = 10", Output);
            Assert.Contains("PROP_CROPTOP = 30", Output);
            Assert.Contains("PROP_CROPRIGHT = 10", Output);
            Assert.Contains("PROP_CROPBOTTOM = 30", Output);
            // Turning detection off must set all four crop properties back to 0.
            string off = Run("key M", "6", "3");
            foreach (string crop in new[] { "LEFT", "TOP", "RIGHT", "BOTTOM" })
                Assert.Contains("PROP_CROP" + crop + " = 0", off);
        }

        [Fact]
        public void FilterWrapperStepsParallaxKeepsTheOtherBitsAndRaisesChangeEvents()
        {
            FilterGraph graph = new FilterGraph();
            // The wrapper only initializes when the graph holds this filter under its registered
            // name.
            graph.AddFilter(new StereoTransformationFilter(), StereoTransformationFilter.Name);
            StereoscopicFilter filter = new StereoscopicFilter(graph);
            List<string> changes = new List<string>();
            filter.HorizontalParallaxChanged += (sender, e) => changes.Add("horizontal " + e.OldValue + " to " + e.NewValue);
            filter.VerticalParallaxChanged += (sender, e) => changes.Add("vertical " + e.OldValue + " to " + e.NewValue);
            filter.OutputFormatChanged += (sender, e) => changes.Add("output " + e.OldValue + " to " + e.NewValue);

            Assert.True(filter.Initialized && filter.SupportsDxva);
            filter.IncreaseHorizontalParallax();
            filter.IncreaseHorizontalParallax();
            filter.DecreaseHorizontalParallax();
            filter.DecreaseVerticalParallax();
            filter.SetProperty(2, 13);
            // Each parallax step is 16, and SetProperty on index 2 raises the output-format event.
            Assert.Equal(new[] { "horizontal 0 to 16", "horizontal 16 to 32", "horizontal 32 to 16", "vertical 0 to -16", "output 0 to 13" }, changes);
            filter.Dxva = true;
            // Dxva sets or clears bit 0x200 of property 27 and leaves the 0x80000 bit alone.
            Assert.Equal(0x80200, filter.GetProperty(27));
            filter.Dxva = false;
            Assert.Equal(0x80000, filter.GetProperty(27));
            filter.SetProperty(19, 6);
            filter.Deinterlace = true;
            Assert.True(filter.Deinterlace);
            // Deinterlace sets bit 0 of property 19: 6 becomes 7, then 6 again when it is turned
            // off.
            Assert.Equal(7, filter.GetProperty(19));
            filter.Deinterlace = false;
            Assert.Equal(6, filter.GetProperty(19));
            // An unknown property index throws on both get and set.
            Assert.ThrowsAny<Exception>(() => filter.GetProperty(99));
            Assert.ThrowsAny<Exception>(() => filter.SetProperty(99, 1));
            Assert.Equal(16, filter.HorizontalParallax);

            StereoscopicFilter missing = new StereoscopicFilter(new FilterGraph());
            // Without the stereo filter in the graph, the wrapper reports false instead of
            // throwing.
            Assert.False(missing.Initialized || missing.SetProperty(11, 4) || missing.IncreaseHorizontalParallax());
        }
    }
}
