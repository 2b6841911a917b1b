/*
 * Loads the settings once, when the form is built; a missing, unreadable or unverified file is
 * replaced by the defaults. The scalar settings are shown as controls in a two-column table.
 * OnOkClick copies the controls back into that same object and serializes all of it. Menus,
 * commands and profiles are therefore written back unchanged, and after a fallback the full
 * defaults are written.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MP3D.Configuration
{
    /// <summary>
    /// MP3D's setup dialog, opened from MediaPortal's configuration program: the settings a user changes
    /// outside playback. OK writes the settings file; Cancel leaves it as it was.
    /// </summary>
    public class ConfigurationForm : Form
    {
        #region Fields

        private readonly CheckBox checkBoxDetectLetterbox;
        private readonly CheckBox checkBoxLoadAutomatically;
        private readonly CheckBox checkBoxStereoscopicMenu;
        private readonly CheckBox checkBoxUpdateProfile;
        private readonly CheckBox checkBoxUpdateSubtitles;
        private readonly ComboBox comboBoxCurrentProfile;
        private readonly NumericUpDown numericLongPressMilliseconds;
        private readonly NumericUpDown numericParallaxStep;
        /// <summary>
        /// The controls are initialised from this object and written back into it. Fields with no
        /// control on the form pass through untouched.
        /// </summary>
        private readonly Configuration settings;

        #endregion Fields

        #region Constructors

        public ConfigurationForm()
        {
            // Loaded first, because every control below is initialised from it.
            settings = LoadSettings();

            Text = "MP3D";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            Controls.Add(layout);

            checkBoxLoadAutomatically = AddCheckBox(layout, "LoadAutomatically", settings.LoadAutomatically);
            checkBoxUpdateSubtitles = AddCheckBox(layout, "UpdateSubtitles", settings.UpdateSubtitles);
            checkBoxDetectLetterbox = AddCheckBox(layout, "DetectLetterbox", settings.DetectLetterbox);
            checkBoxStereoscopicMenu = AddCheckBox(layout, "StereoscopicMenu", settings.StereoscopicMenu);
            checkBoxUpdateProfile = AddCheckBox(layout, "UpdateProfile", settings.UpdateProfile);

            comboBoxCurrentProfile = new ComboBox { Name = "comboBoxCurrentProfile", DisplayMember = "Name",
                                                    DropDownStyle = ComboBoxStyle.DropDownList };
            // Only enabled profiles are offered. The current profile is selected if it is among
            // them; otherwise, including CurrentProfile 0, the first enabled one is. With none
            // enabled, nothing is selected.
            Profile[] profiles = settings.Profiles.Values.Where(p => p.Enabled).ToArray();
            comboBoxCurrentProfile.Items.AddRange(profiles);
            comboBoxCurrentProfile.SelectedItem = profiles.FirstOrDefault(p => p.Id == settings.CurrentProfile) ??
                                                  profiles.FirstOrDefault();
            AddRow(layout, "CurrentProfile", comboBoxCurrentProfile);

            // NumericUpDown throws when Value is outside Minimum and Maximum, so the stored value
            // is clamped first: a step of 0 shows as 1, and 250 shows as 100.
            numericParallaxStep = new NumericUpDown { Name = "numericParallaxStep", Minimum = 1, Maximum = 100,
                                                      Value = Math.Max(1, Math.Min(100, settings.ParallaxStep)) };
            AddRow(layout, "ParallaxStep", numericParallaxStep);
            // Clamped the same way: 50 ms shows as 100, and 20000 shows as 10000.
            numericLongPressMilliseconds = new NumericUpDown { Name = "numericLongPressMilliseconds", Minimum = 100, Maximum = 10000,
                                                               Increment = 100,
                                                               Value = Math.Max(100, Math.Min(10000, settings.LongPressMilliseconds)) };
            AddRow(layout, "LongPressMilliseconds", numericLongPressMilliseconds);

            // With DialogResult set, the dialog closes once the click is handled, after OnOkClick
            // runs. AcceptButton and CancelButton bind Enter and Escape to the two buttons.
            Button buttonOk = new Button { Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK };
            buttonOk.Click += OnOkClick;
            Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            layout.Controls.Add(buttonOk);
            layout.Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        #endregion Constructors

        #region Private Methods

        private static CheckBox AddCheckBox(TableLayoutPanel layout, string name, bool value)
        {
            CheckBox checkBox = new CheckBox { Name = "checkBox" + name, Text = Translations.GetByName(name), Checked = value,
                                               AutoSize = true };
            layout.Controls.Add(checkBox);
            // Check boxes span both columns. AddRow fills the two columns with a label and its
            // control.
            layout.SetColumnSpan(checkBox, 2);
            return checkBox;
        }

        private static void AddRow(TableLayoutPanel layout, string name, Control control)
        {
            layout.Controls.Add(new Label { Text = Translations.GetByName(name), AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(control);
        }

        /// <summary>
        /// The settings file, or the defaults when it is missing, unreadable or fails verification.
        /// </summary>
        private static Configuration LoadSettings()
        {
            try
            {
                // FileMode.Open throws when the file is missing; the catch logs it and the method
                // returns the defaults.
                using (FileStream stream = new FileStream(Helper.Helper.ConfigFile, FileMode.Open, FileAccess.Read))
                {
                    Configuration loaded = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                    // A file that reads but fails verification also falls through to the defaults,
                    // without a warning.
                    if (loaded.VerifyConfiguration())
                        return loaded;
                }
            }
            catch (Exception exception)
            {
                MainWindow.LogWarn("ConfigurationForm", exception.Message);
            }
            Configuration defaults = new Configuration();
            defaults.Initialize();
            return defaults;
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            settings.LoadAutomatically = checkBoxLoadAutomatically.Checked;
            settings.UpdateSubtitles = checkBoxUpdateSubtitles.Checked;
            settings.DetectLetterbox = checkBoxDetectLetterbox.Checked;
            settings.StereoscopicMenu = checkBoxStereoscopicMenu.Checked;
            settings.UpdateProfile = checkBoxUpdateProfile.Checked;
            // CurrentProfile is left unchanged when no profile was selectable.
            if (comboBoxCurrentProfile.SelectedItem != null)
                settings.CurrentProfile = ((Profile)comboBoxCurrentProfile.SelectedItem).Id;
            settings.ParallaxStep = (int)numericParallaxStep.Value;
            settings.LongPressMilliseconds = (int)numericLongPressMilliseconds.Value;
            // FileMode.Create replaces any existing file with the whole object.
            using (FileStream stream = new FileStream(Helper.Helper.ConfigFile, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(Configuration)).Serialize(stream, settings);
            }
        }

        #endregion Private Methods
    }
}
