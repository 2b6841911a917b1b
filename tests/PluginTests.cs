/*
 * Checks the plugin's registration with the host and how Start and Stop handle the host settings,
 * using the HostTest helpers Start, Defaults, SaveSettings and LoadSettings. The first test checks
 * the identity strings and setup flags, and that both embedded icons load as bitmaps. The second
 * checks that Start puts the stereo filter into slot 0 of the movieplayer and mytv sections and
 * enables it, and that Stop clears only the enable flag. The third checks what happens when the
 * stored configuration fails verification.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using MediaPortal.GUI.Library;
using MediaPortal.Profile;
using Xunit;

namespace MP3D.Tests
{
    public class PluginTests : HostTest
    {
        [Fact]
        public void RegistersWithTheHost()
        {
            Plugin plugin = new Plugin();
            string text, image, focus, picture;

            Assert.Equal("MP3D", plugin.PluginName());
            Assert.Equal("AlsaRia", plugin.Author());
            Assert.Equal("Render 3D via MediaPortal!", plugin.Description());
            Assert.True(plugin.HasSetup() && plugin.CanEnable() && plugin.DefaultEnabled());
            // GetHome returning false and ShowDefaultHome false mean no home-screen entry is
            // expected.
            Assert.False(plugin.GetHome(out text, out image, out focus, out picture) || plugin.ShowDefaultHome());
            PluginIconsAttribute icons = typeof(Plugin).GetCustomAttribute<PluginIconsAttribute>();
            // Each name from the attribute must match a manifest resource, because a wrong name
            // gives a null stream and the Bitmap constructor then throws.
            foreach (string resource in new[] { icons.ActivatedResourceName, icons.DeactivatedResourceName })
            {
                using (Stream stream = typeof(Plugin).Assembly.GetManifestResourceStream(resource))
                using (Bitmap icon = new Bitmap(stream))
                    Assert.True(icon.Width > 0);
            }
        }

        [Fact]
        public void StartLoadsDefaultsAndSwitchesTheFilterSlots()
        {
            Settings settings = new MPSettings();

            Start();

            foreach (string section in new[] { "movieplayer", "mytv" })
            {
                Assert.Equal("3dtv.at Stereo Transformation", settings.GetValueAsString(section, "filter0", null));
                Assert.True(settings.GetValueAsBool(section, "usefilter0", false));
            }
            Host.Plugin.Stop();
            Host = null;
            // After Stop, usefilter0 must read false in both sections while filter0 keeps the
            // filter name.
            Assert.False(settings.GetValueAsBool("movieplayer", "usefilter0", true));
            Assert.False(settings.GetValueAsBool("mytv", "usefilter0", true));
            Assert.Equal("3dtv.at Stereo Transformation", settings.GetValueAsString("movieplayer", "filter0", null));
            Assert.True(LoadSettings().VerifyConfiguration());
        }

        [Fact]
        public void StartFallsBackToDefaultsWhenTheSettingsFileFailsVerification()
        {
            Configuration.Configuration stored = Defaults();
            // With LoadAutomatically false, Start is expected to leave filter slot 0 off.
            stored.LoadAutomatically = false;
            SaveSettings(stored);

            Start();
            Assert.False(new MPSettings().GetValueAsBool("movieplayer", "usefilter0", true));
            // Removing menu 20 makes the saved file fail verification, so the next Start is
            // expected to fall back to defaults, which enable the slot.
            stored.Menus.Remove(20);
            Host.Plugin.Stop();
            SaveSettings(stored);
            Start();
            Assert.True(new MPSettings().GetValueAsBool("movieplayer", "usefilter0", false));
        }
    }
}
