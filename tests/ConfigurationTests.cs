/*
 * Checks that the default configuration passes verification and survives an XML save and load
 * unchanged, that each single broken reference or value makes verification fail, and that the
 * setup dialog's OK button writes settings that a started host then uses while Cancel writes
 * nothing. ShowSetup drives the dialog from Application.Idle, so the test can change controls and
 * press a button while the dialog is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.Player;
using MP3D.Configuration;
using Xunit;

namespace MP3D.Tests
{
    public class ConfigurationTests : HostTest
    {
        [Fact]
        public void DefaultsVerifyAndSurviveSaveAndLoadWithPerMediaTypeAndPerSourceValues()
        {
            Configuration.Configuration settings = Defaults();
            Assert.True(settings.VerifyConfiguration());
            // Range(1, 21) gives 1 to 21, so the defaults must hold exactly the menu ids 1 through
            // 21, with none missing and none extra.
            Assert.Equal(Enumerable.Range(1, 21), settings.Menus.Keys.OrderBy(id => id));
            // The casts expect profile 1 to have a per-media-type property 2 and a per-source
            // property 1 in the defaults; any other layout throws InvalidCastException here.
            ProfilePropertyPerMediaType perMediaType = (ProfilePropertyPerMediaType)settings.Profiles[1].ProfileProperties[2];
            perMediaType.Value.Add(g_Player.MediaType.Video, 14);
            perMediaType.Value.Add(g_Player.MediaType.TV, 39);
            ProfilePropertyPerSource perSource = (ProfilePropertyPerSource)settings.Profiles[1].ProfileProperties[1];
            perSource.Value.Add("movie.mkv", 5);
            perSource.Value.Add("news", 3);

            SaveSettings(settings);
            string saved = File.ReadAllText(SettingsFile);
            Configuration.Configuration loaded = LoadSettings();
            Assert.True(loaded.VerifyConfiguration());
            Assert.Equal(39, ((ProfilePropertyPerMediaType)loaded.Profiles[1].ProfileProperties[2]).Value[g_Player.MediaType.TV]);
            // Saving the loaded copy must give the same text as the first save, so the dictionary
            // entries added above must be written, read back and written again without loss or
            // reordering.
            SaveSettings(loaded);
            Assert.Equal(saved, File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void VerificationFailsOnEveryDanglingIdOrWrongType()
        {
            // Each action breaks one thing, such as a dangling menu, command or value id, a filter
            // property of the wrong kind, a zero ParallaxStep or a current profile that does not
            // exist.
            Action<Configuration.Configuration>[] breaks =
            {
                s => s.Menus.Remove(20),
                s => s.Menus[4].MenuCommandIds.Add(999),
                s => s.Menus[5].InitialOptionValues[0] = 999,
                s => s.GlobalCommands.Add(999),
                s => s.FilterProperties[2] = new FilterProperty { Id = 2 },
                s => s.ParallaxStep = 0,
                s => s.CurrentProfile = 9,
                s => ((MenuCommandPropertySet)s.MenuCommands[100]).Value = 999,
                s => ((MenuCommandPropertyCycle)s.MenuCommands[8]).PropertyId = 9,
                s => ((FilterPropertyValueEnum)s.FilterPropertyValues[100]).PrevPropertyValueId = 999,
                s => ((FilterPropertyEnum)s.FilterProperties[1]).StereoscopicValueToFilterPropertyValueIds[0] = 999,
                s => s.Profiles[2].ProfileProperties[4].PropertyId = 9
            };
            foreach (Action<Configuration.Configuration> breakSettings in breaks)
            {
                // Each break gets fresh defaults, so one break is never masked or caused by an
                // earlier one.
                Configuration.Configuration settings = Defaults();
                breakSettings(settings);
                Assert.False(settings.VerifyConfiguration());
            }
        }

        [Fact]
        public void SetupDialogOkSavesWhatStartUsesAndCancelWritesNothing()
        {
            // The test expects the dialog to save into this folder, where SettingsFile reads it
            // back.
            Config.BasePath = Folder;
            ShowSetup(form =>
            {
                ((CheckBox)form.Controls.Find("checkBoxDetectLetterbox", true)[0]).Checked = true;
                ((NumericUpDown)form.Controls.Find("numericParallaxStep", true)[0]).Value = 8;
                return "buttonOk";
            });
            Configuration.Configuration saved = LoadSettings();
            Assert.True(saved.DetectLetterbox);
            string file = File.ReadAllText(SettingsFile);
            // Cancel is pressed after changing the step to 2, so an identical file shows that
            // Cancel saves nothing.
            ShowSetup(form =>
            {
                ((NumericUpDown)form.Controls.Find("numericParallaxStep", true)[0]).Value = 2;
                return "buttonCancel";
            });
            Assert.Equal(file, File.ReadAllText(SettingsFile));

            Start();
            Run("play movie.mkv\nkey D3");
            // The start position is 0, and one Right press adds the saved step 8, giving 8; with
            // the default step the same press gives 4.
            Assert.Contains("PROP_ADJUSTHORIZONTALLY = 8", Run("key Right"));
        }

        /// <summary>
        /// Opens the setup dialog as MediaPortal's configuration program does, changes it once it shows,
        /// and presses the button that the change names.
        /// </summary>
        private static void ShowSetup(Func<Form, string> change)
        {
            // The variable is declared first so the lambda can refer to itself and unsubscribe.
            EventHandler onIdle = null;
            onIdle = (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<ConfigurationForm>().FirstOrDefault();
                // Idle also fires before the dialog has appeared; those calls wait for a visible
                // form.
                if (form == null || !form.Visible)
                    return;
                // Unsubscribing before the click stops this handler from firing again on later
                // idles or in the next ShowSetup call.
                Application.Idle -= onIdle;
                ((Button)form.Controls.Find(change(form), true)[0]).PerformClick();
            };
            // The handler is attached before ShowPlugin, because the button has to be clicked by
            // idle events raised while the dialog is open.
            Application.Idle += onIdle;
            new Plugin().ShowPlugin();
        }
    }
}
