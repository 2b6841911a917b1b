/*
 * Drives a started host with scripted input (play, key, hold, render) and checks the log text that
 * Run returns when 3D processing is turned on or off. Both directions must restart the current
 * item at the position last reported by a playback-started message, either with the stereo filter
 * or without it. Live TV is expected to start again as TV rather than as a file.
 */
using MediaPortal.GUI.Library;
using Xunit;

namespace MP3D.Tests
{
    public class ProcessingTests : HostTest
    {
        [Fact]
        public void EnablingRestartsPlaybackAtThePositionWithTheFilterAndTheNewWindowIn3D()
        {
            Configuration.Configuration settings = Defaults();
            // Keeping the filter off at start makes the first play log no filters, so the D3 press
            // has something to turn on.
            settings.LoadAutomatically = false;
            SaveSettings(settings);
            Start();
            Assert.Contains("filters: none", Run("play movie.mkv"));
            Seek(600);

            string enabled = Run("key D3\nrender", "y");
            Assert.Contains("Enable 3D processing", enabled);
            Assert.Contains("Playing movie.mkv as Video, filters: 3dtv.at Stereo Transformation", enabled);
            Assert.Contains("Seeked to 600 s", enabled);
            Assert.Contains("3D mode: True (OSD 21)", enabled);
        }

        [Fact]
        public void DisablingRestartsPlaybackWithoutTheFilterAndRevertsTheSubtitles()
        {
            Start();
            Run("play movie.mkv\nkey D3\nkey Right\nkey Right");
            Seek(600);

            // A 1100 ms hold of D3 is the input these tests use to turn processing off.
            string disabled = Run("hold D3 1100", "y");
            Assert.Contains("Playing movie.mkv as Video, filters: none", disabled);
            Assert.Contains("Seeked to 600 s", disabled);
            // With processing off, subtitles go back to the full 1920x1080 frame instead of one
            // half per eye.
            Assert.Contains("Subtitles drawn into {X=0,Y=0,Width=1920,Height=1080}", Run("render\nrender\nrender"));
        }

        [Fact]
        public void LiveTvIsRetunedThroughTheTvPlugin()
        {
            Start();
            Run("play news tv\nkey D3");

            Assert.Contains("Playing news as TV, filters: none", Run("hold D3 1100", "y"));
        }

        /// <summary>
        /// Plays on from that second, as the host does for a PLAYBACK_STARTED message that carries one.
        /// </summary>
        private static void Seek(int seconds)
        {
            // The fifth GUIMessage argument carries the position in seconds.
            GUIGraphicsContext.SendMessage(new GUIMessage(GUIMessage.MessageType.GUI_MSG_PLAYBACK_STARTED, 0, 0, 0, seconds, 0, null));
        }
    }
}
