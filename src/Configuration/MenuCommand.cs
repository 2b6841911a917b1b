using System.Windows.Forms;
using System.Xml.Serialization;

namespace MP3D.Configuration
{
    /// <summary>
    /// A command that a menu item or a hotkey runs. The subclasses carry what their command type needs.
    /// </summary>
    [XmlInclude(typeof(MenuCommandGoTo))]
    [XmlInclude(typeof(MenuCommandPropertySet))]
    [XmlInclude(typeof(MenuCommandPropertyCycle))]
    [XmlInclude(typeof(MenuCommandApplyProfile))]
    public class MenuCommand
    {
        public enum MenuCommandType
        {
            Nothing,
            PropertySet,
            PropertyIncrease,
            PropertyDecrease,
            GotoMenu,
            PrevMenu,
            UpdateProfile,
            ApplyProfile,
            SetMode3D,
            UpdateSubtitles,
            DetectLetterbox,
            StereoscopicMenu
        }

        public MenuCommandType CommandType { get; set; }

        public bool Enabled { get; set; }

        public Keys HotKey { get; set; }

        /// <summary>
        /// When true, the hotkey works only in 3D mode.
        /// </summary>
        public bool HotKeyMode3DDependent { get; set; }

        public Keys HotKeyModifier1 { get; set; }

        public Keys HotKeyModifier2 { get; set; }

        public Keys HotKeyModifier3 { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// The name that Translations turns into the menu item's text.
        /// </summary>
        public string Name { get; set; }
    }

    public class MenuCommandGoTo : MenuCommand
    {
        public int MenuId { get; set; }
    }

    /// <summary>
    /// Sets a filter property: to a property value id for enumerations, else to Value itself.
    /// </summary>
    public class MenuCommandPropertySet : MenuCommand
    {
        public int PropertyId { get; set; }

        public int Value { get; set; }
    }

    public class MenuCommandPropertyCycle : MenuCommand
    {
        public enum CycleStep
        {
            Normal,
            ParallaxStep
        }

        public int PropertyId { get; set; }

        public CycleStep Step { get; set; }
    }

    public class MenuCommandApplyProfile : MenuCommand
    {
        public int ProfileId { get; set; }
    }
}
