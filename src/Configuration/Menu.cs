using System.Collections.Generic;
using MP3D.Helper;

namespace MP3D.Configuration
{
    /// <summary>
    /// A dialog menu, or an OSD whose commands' hotkeys work while it is the current OSD.
    /// </summary>
    public class Menu
    {
        public enum MenuAfterCommandActions
        {
            Hidden,
            Visible
        }

        public enum MenuInitialOptionTypes
        {
            Fixed,
            FromFilterProperty,
            RememberLast
        }

        public enum MenuTypes
        {
            Osd,
            Dialog,
            DialogWithProfiles
        }

        public Menu()
        {
            MenuCommandIds = new List<int>();
            InitialOptionPropertyId = -1;
            InitialOptionValues = new SerializableDictionary<int, int>();
        }

        public MenuAfterCommandActions AfterCommandAction { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// The zero-based item selected when the dialog opens.
        /// </summary>
        public int InitialOption { get; set; }

        /// <summary>
        /// With FromFilterProperty, the property whose filter value picks the initial command; -1 for none.
        /// </summary>
        public int InitialOptionPropertyId { get; set; }

        public MenuInitialOptionTypes InitialOptionType { get; set; }

        /// <summary>
        /// Filter values mapped to the id of the command that is then selected first.
        /// </summary>
        public SerializableDictionary<int, int> InitialOptionValues { get; set; }

        public List<int> MenuCommandIds { get; set; }

        public MenuTypes MenuType { get; set; }

        public string Name { get; set; }
    }
}
