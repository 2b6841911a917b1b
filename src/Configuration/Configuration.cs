/*
 * Holds the plug-in's whole settings graph as id-keyed tables that refer to each other only by
 * number. These are filter properties and their values, commands that set or cycle them or open
 * menus, menus listing command ids, and profiles listing property ids. Initialize clears the
 * tables and rebuilds the defaults, with the private Add helpers deriving ids by fixed rules so
 * the references line up. VerifyConfiguration walks every such reference and is the check a loaded
 * file must pass. Because references are plain ids, a menu may list commands that are created
 * later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MP3D.Helper;
using MP3D.Stereoscopic;

namespace MP3D.Configuration
{
    /// <summary>
    /// MP3D's settings, kept in the settings file with XmlSerializer: the filter properties and their values,
    /// the menus and commands that change them, and the profiles that apply them.
    /// </summary>
    public class Configuration
    {
        #region Constructors

        /// <summary>
        /// Every table starts empty rather than null, so Initialize can Clear and Add straight
        /// away.
        /// </summary>
        public Configuration()
        {
            FilterProperties = new SerializableDictionary<int, FilterProperty>();
            FilterPropertyValues = new SerializableDictionary<int, FilterPropertyValue>();
            GlobalCommands = new List<int>();
            MenuCommands = new SerializableDictionary<int, MenuCommand>();
            Menus = new SerializableDictionary<int, Menu>();
            Profiles = new SerializableDictionary<int, Profile>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The profile that is applied when a window attaches; 0 picks the first enabled one.
        /// </summary>
        public int CurrentProfile { get; set; }

        public bool DetectLetterbox { get; set; }

        public SerializableDictionary<int, FilterProperty> FilterProperties { get; set; }

        public SerializableDictionary<int, FilterPropertyValue> FilterPropertyValues { get; set; }

        /// <summary>
        /// The commands whose hotkeys work whatever menu or OSD is current.
        /// </summary>
        public List<int> GlobalCommands { get; set; }

        /// <summary>
        /// When true, 3D processing is on from the start.
        /// </summary>
        public bool LoadAutomatically { get; set; }

        /// <summary>
        /// How long a hotkey is held for a long press.
        /// </summary>
        public int LongPressMilliseconds { get; set; }

        public SerializableDictionary<int, MenuCommand> MenuCommands { get; set; }

        /// <summary>
        /// Menus with ids 1 to Menus.Count.
        /// </summary>
        public SerializableDictionary<int, Menu> Menus { get; set; }

        /// <summary>
        /// The step of the parallax cycle commands.
        /// </summary>
        public int ParallaxStep { get; set; }

        public SerializableDictionary<int, Profile> Profiles { get; set; }

        public bool StereoscopicMenu { get; set; }

        public bool UpdateProfile { get; set; }

        public bool UpdateSubtitles { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Sets the defaults: source and output format, horizontal and vertical parallax; a main menu with the
        /// profiles, format menus by kind, a parallax menu, a settings menu, and two OSDs, 21 being the first.
        /// </summary>
        public void Initialize()
        {
            LoadAutomatically = true;
            UpdateSubtitles = true;
            DetectLetterbox = false;
            StereoscopicMenu = false;
            UpdateProfile = false;
            ParallaxStep = 4;
            LongPressMilliseconds = 1000;
            CurrentProfile = 1;
            FilterProperties.Clear();
            FilterPropertyValues.Clear();
            MenuCommands.Clear();
            Menus.Clear();
            Profiles.Clear();

            // Source formats get one value and one set command per TSTFConfig LAYOUT_ constant,
            // with value ids 100 + value and none disabled.
            AddEnumProperty(1, TSTFConfig.PROP_LAYOUT, typeof(TSTFConfig), "LAYOUT_", 100);
            // Output formats get value ids 200 + value over the CONSTS METHOD_ constants. The
            // listed methods keep their values and ring links, but their set commands are
            // disabled.
            AddEnumProperty(2, TSTFConfig.PROP_METHOD, typeof(CONSTS), "METHOD_", 200, CONSTS.METHOD_DUALOUTPUT,
                CONSTS.METHOD_STEREOBRIGHT, CONSTS.METHOD_NVIDIA, CONSTS.METHOD_OPENGL, CONSTS.METHOD_SOFTPAGEFLIP,
                CONSTS.METHOD_SHARP, CONSTS.METHOD_TRIDELITY, CONSTS.METHOD_IZ3D07GLASSES, CONSTS.METHOD_IZ3D09GLASSES,
                CONSTS.METHOD_STEREOBRIGHTLEFT, CONSTS.METHOD_STEREOBRIGHTRIGHT, CONSTS.METHOD_DXDUALSCREEN);
            // The two parallax properties are plain integers, so they get no values or set
            // commands, only the cycle commands below.
            FilterProperties.Add(3, new FilterProperty { Id = 3, PropertyType = FilterProperty.FilterPropertyTypes.Integer,
                                                         StereoscopicFilterPropertyId = TSTFConfig.PROP_ADJUSTHORIZONTALLY });
            FilterProperties.Add(4, new FilterProperty { Id = 4, PropertyType = FilterProperty.FilterPropertyTypes.Integer,
                                                         StereoscopicFilterPropertyId = TSTFConfig.PROP_ADJUSTVERTICALLY });

            // Ids must be unique across every kind of command, because all share MenuCommands
            // keyed by Id. Set commands take 100 + layout and 200 + method, go-to commands take
            // 300 + menu id, and the rest use the small fixed ids here.
            AddCommand(new MenuCommand { Id = 1, Name = "Back", CommandType = MenuCommand.MenuCommandType.PrevMenu });
            AddCommand(new MenuCommand { Id = 2, Name = "Mode3D", CommandType = MenuCommand.MenuCommandType.SetMode3D, HotKey = Keys.D3 });
            AddCommand(new MenuCommand { Id = 4, Name = "UpdateProfile", CommandType = MenuCommand.MenuCommandType.UpdateProfile });
            AddCommand(new MenuCommand { Id = 5, Name = "UpdateSubtitles", CommandType = MenuCommand.MenuCommandType.UpdateSubtitles });
            AddCommand(new MenuCommand { Id = 6, Name = "DetectLetterbox", CommandType = MenuCommand.MenuCommandType.DetectLetterbox });
            AddCommand(new MenuCommand { Id = 7, Name = "StereoscopicMenu", CommandType = MenuCommand.MenuCommandType.StereoscopicMenu });
            // Each call uses two ids. 8 and 9 raise and lower horizontal parallax, 10 and 11
            // vertical parallax, 12 and 13 source format, and 14 and 15 output format. Parallax
            // moves by ParallaxStep, formats by Normal.
            AddCycleCommands(8, "HorizontalParallax", 3, MenuCommandPropertyCycle.CycleStep.ParallaxStep, Keys.Right, Keys.Left);
            AddCycleCommands(10, "VerticalParallax", 4, MenuCommandPropertyCycle.CycleStep.ParallaxStep, Keys.Up, Keys.Down);
            AddCycleCommands(12, "SourceFormat", 1, MenuCommandPropertyCycle.CycleStep.Normal, Keys.PageUp, Keys.PageDown);
            // Up and Down serve both vertical parallax (10, 11) and output format (14, 15). OSD 20
            // lists only the former pair and OSD 21 only the latter.
            AddCycleCommands(14, "OutputFormat", 2, MenuCommandPropertyCycle.CycleStep.Normal, Keys.Up, Keys.Down);
            GlobalCommands.Clear();
            // 2 toggles 3D mode with key 3, and 301 opens the main menu.
            GlobalCommands.Add(2);
            GlobalCommands.Add(301);

            // Main menu entries are go-to commands: 302 source formats, 303 output formats, 319
            // parallax, 304 settings, 320 the vertical parallax OSD. 319 and 320 are created only
            // by later AddMenu calls, which is harmless because menus hold ids.
            AddMenu(1, "MainMenu", Menu.MenuTypes.DialogWithProfiles, 302, 303, 319, 304, 320);
            // The format menus follow the same rule: 305 to 313 open menus 5 to 13 and 314 to 318
            // open menus 14 to 18. Back (1) comes last in each.
            AddMenu(2, "SourceFormats", Menu.MenuTypes.Dialog, 314, 315, 316, 317, 318, 1);
            AddMenu(3, "OutputFormats", Menu.MenuTypes.Dialog, 305, 306, 307, 308, 309, 310, 311, 312, 313, 1);
            AddMenu(4, "Settings", Menu.MenuTypes.Dialog, 4, 5, 6, 7, 1);
            AddFormatMenu(5, "OutputBasic", 2, CONSTS.METHOD_SOURCE, CONSTS.METHOD_MONOSCOPIC1, CONSTS.METHOD_MONOSCOPIC2);
            // Range takes consecutive values from the first constant: four from
            // METHOD_SIDEBYSIDE1, then six for each interleaved and anaglyph group except pure
            // anaglyph, which takes four. Each value must be one AddEnumProperty added for
            // property 2, since AddFormatMenu looks every one up.
            AddFormatMenu(6, "OutputSideBySideOverUnder", 2, Enumerable.Range(CONSTS.METHOD_SIDEBYSIDE1, 4).ToArray());
            AddFormatMenu(7, "OutputInterleaved", 2, Enumerable.Range(CONSTS.METHOD_INTERLEAVED1, 6).ToArray());
            AddFormatMenu(8, "OutputPureAnaglyph", 2, Enumerable.Range(CONSTS.METHOD_PUREANA1, 4).ToArray());
            AddFormatMenu(9, "OutputGreyAnaglyph", 2, Enumerable.Range(CONSTS.METHOD_GREYANA1, 6).ToArray());
            AddFormatMenu(10, "OutputShadedAnaglyph", 2, Enumerable.Range(CONSTS.METHOD_SHADEANA1, 6).ToArray());
            AddFormatMenu(11, "OutputColourAnaglyph", 2, Enumerable.Range(CONSTS.METHOD_COLORANA1, 6).ToArray());
            AddFormatMenu(12, "OutputOptimizedAnaglyph", 2, Enumerable.Range(CONSTS.METHOD_OPTANA1, 6).ToArray());
            AddFormatMenu(13, "OutputDevices", 2, CONSTS.METHOD_DUALOUTPUT, CONSTS.METHOD_STEREOBRIGHT, CONSTS.METHOD_NVIDIA,
                CONSTS.METHOD_OPENGL, CONSTS.METHOD_SOFTPAGEFLIP, CONSTS.METHOD_SHARP, CONSTS.METHOD_TRIDELITY,
                CONSTS.METHOD_IZ3D07GLASSES, CONSTS.METHOD_IZ3D09GLASSES, CONSTS.METHOD_SIS, CONSTS.METHOD_STEREOBRIGHTLEFT,
                CONSTS.METHOD_STEREOBRIGHTRIGHT, CONSTS.METHOD_DXDUALSCREEN);
            AddFormatMenu(14, "SourceBasic", 1, TSTFConfig.LAYOUT_MONOSCOPIC, TSTFConfig.LAYOUT_DUALSTREAM, TSTFConfig.LAYOUT_2DDEPTH,
                TSTFConfig.LAYOUT_DEPTH2D);
            AddFormatMenu(15, "SourceSideBySide", 1, TSTFConfig.LAYOUT_SIDEBYSIDE1, TSTFConfig.LAYOUT_SIDEBYSIDE2);
            AddFormatMenu(16, "SourceOverUnder", 1, TSTFConfig.LAYOUT_OVERUNDER1, TSTFConfig.LAYOUT_OVERUNDER2);
            AddFormatMenu(17, "SourceInterleaved", 1, TSTFConfig.LAYOUT_INTERLEAVED1, TSTFConfig.LAYOUT_INTERLEAVED2);
            AddFormatMenu(18, "SourceTiledSequential", 1, TSTFConfig.LAYOUT_TILED, TSTFConfig.LAYOUT_TILEDREVERSED,
                TSTFConfig.LAYOUT_FRAMESEQENTIALRF, TSTFConfig.LAYOUT_FRAMESEQENTIALLF);
            AddMenu(19, "Parallax", Menu.MenuTypes.Dialog, 8, 9, 10, 11, 1);
            // The two OSDs link to each other: 321 on OSD 20 opens OSD 21, and 320 on OSD 21 opens
            // OSD 20. Hotkeys H and V below open them as well.
            AddMenu(20, "VerticalParallaxOsd", Menu.MenuTypes.Osd, 10, 11, 321);
            AddMenu(21, "MainOsd", Menu.MenuTypes.Osd, 8, 9, 14, 15, 12, 13, 320);
            // These go-to commands exist only after the AddMenu calls above, so their hotkeys are
            // set last. M on 301 is marked as depending on 3D mode.
            MenuCommands[301].HotKey = Keys.M;
            MenuCommands[301].HotKeyMode3DDependent = true;
            MenuCommands[320].HotKey = Keys.V;
            MenuCommands[321].HotKey = Keys.H;

            // Profile 1 keeps source format per source and output format per media type. Profile 2
            // uses a fixed anaglyph output and keeps horizontal parallax per media type.
            AddProfile(1, "3D TV", new ProfilePropertyPerSource { PropertyId = 1, DefaultValue = TSTFConfig.LAYOUT_SIDEBYSIDE1 },
                new ProfilePropertyPerMediaType { PropertyId = 2, DefaultValue = CONSTS.METHOD_SIDEBYSIDE1 },
                new ProfileProperty { PropertyId = 3 }, new ProfileProperty { PropertyId = 4 });
            AddProfile(2, "Anaglyph", new ProfilePropertyPerSource { PropertyId = 1, DefaultValue = TSTFConfig.LAYOUT_SIDEBYSIDE1 },
                new ProfileProperty { PropertyId = 2, DefaultValue = CONSTS.METHOD_COLORANA1 },
                new ProfilePropertyPerMediaType { PropertyId = 3 }, new ProfileProperty { PropertyId = 4 });
        }

        /// <summary>
        /// True when every id the settings refer to exists, properties 1 and 2 are enumerations and the
        /// parallax step is positive.
        /// </summary>
        public bool VerifyConfiguration()
        {
            // Any null table fails at once, before the lookups below dereference it.
            if (FilterProperties == null || FilterPropertyValues == null || GlobalCommands == null || MenuCommands == null ||
                Menus == null || Profiles == null)
                return false;
            FilterProperty sourceFormat;
            FilterProperty outputFormat;
            // Initialize and AddFormatMenu cast properties 1 and 2 as enumerations, so both must
            // be, and ParallaxStep must be at least 1.
            if (!FilterProperties.TryGetValue(1, out sourceFormat) || !(sourceFormat is FilterPropertyEnum) ||
                !FilterProperties.TryGetValue(2, out outputFormat) || !(outputFormat is FilterPropertyEnum) || ParallaxStep <= 0)
                return false;
            // && binds tighter than ||, so a CurrentProfile of 0 always passes the first test. For
            // example, CurrentProfile 3 with profiles 1 and 2 fails. Every global command id must
            // also name a command.
            if (CurrentProfile != 0 && !Profiles.ContainsKey(CurrentProfile) || !GlobalCommands.All(MenuCommands.ContainsKey))
                return false;
            // For each menu, all listed command ids and all initial-option targets must be
            // commands. InitialOptionPropertyId must name a property unless it is -1, which is
            // accepted as none.
            if (Menus.Values.Any(m => !m.MenuCommandIds.All(MenuCommands.ContainsKey) ||
                                      !m.InitialOptionValues.Values.All(MenuCommands.ContainsKey) ||
                                      m.InitialOptionPropertyId != -1 && !FilterProperties.ContainsKey(m.InitialOptionPropertyId)))
                return false;
            // Each command is checked by its kind. A command of plain MenuCommand type matches
            // none of the casts and passes all four tests.
            foreach (MenuCommand command in MenuCommands.Values)
            {
                MenuCommandGoTo goTo = command as MenuCommandGoTo;
                MenuCommandPropertySet set = command as MenuCommandPropertySet;
                MenuCommandPropertyCycle cycle = command as MenuCommandPropertyCycle;
                MenuCommandApplyProfile applyProfile = command as MenuCommandApplyProfile;
                if (goTo != null && !Menus.ContainsKey(goTo.MenuId) ||
                    cycle != null && !FilterProperties.ContainsKey(cycle.PropertyId) ||
                    applyProfile != null && !Profiles.ContainsKey(applyProfile.ProfileId))
                    return false;
                // A set command needs its property; for an enumeration property, its Value must
                // also be a value id. Sets on integer properties are not checked further.
                if (set != null && (!FilterProperties.ContainsKey(set.PropertyId) ||
                                    FilterProperties[set.PropertyId] is FilterPropertyEnum && !FilterPropertyValues.ContainsKey(set.Value)))
                    return false;
            }
            // Each enumeration's value map must point at existing values, and every ring link
            // below must as well, so cycling never lands on a missing id.
            if (FilterProperties.Values.OfType<FilterPropertyEnum>()
                                .Any(p => !p.StereoscopicValueToFilterPropertyValueIds.Values.All(FilterPropertyValues.ContainsKey)))
                return false;
            if (FilterPropertyValues.Values.OfType<FilterPropertyValueEnum>()
                                    .Any(v => !FilterPropertyValues.ContainsKey(v.NextPropertyValueId) ||
                                              !FilterPropertyValues.ContainsKey(v.PrevPropertyValueId)))
                return false;
            // Finally, each profile may refer only to existing properties.
            return Profiles.Values.All(p => p.ProfileProperties.Values.All(pp => FilterProperties.ContainsKey(pp.PropertyId)));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Every command starts enabled; callers that need otherwise change Enabled after adding,
        /// as AddEnumProperty does.
        /// </summary>
        private MenuCommand AddCommand(MenuCommand command)
        {
            command.Enabled = true;
            MenuCommands.Add(command.Id, command);
            return command;
        }

        /// <summary>
        /// Adds an increase command with id and a decrease command with id + 1, both OSD hotkeys.
        /// </summary>
        private void AddCycleCommands(int id, string name, int propertyId, MenuCommandPropertyCycle.CycleStep step,
                                      Keys increaseKey, Keys decreaseKey)
        {
            AddCommand(new MenuCommandPropertyCycle { Id = id, Name = "Increase" + name, PropertyId = propertyId, Step = step,
                                                      CommandType = MenuCommand.MenuCommandType.PropertyIncrease, HotKey = increaseKey });
            AddCommand(new MenuCommandPropertyCycle { Id = id + 1, Name = "Decrease" + name, PropertyId = propertyId, Step = step,
                                                      CommandType = MenuCommand.MenuCommandType.PropertyDecrease, HotKey = decreaseKey });
        }

        /// <summary>
        /// Adds an enumeration property with a value for each constant of that prefix, with value id
        /// firstValueId + value, linked in a ring by value, and a set command with the value's id for each.
        /// </summary>
        private void AddEnumProperty(int id, int stereoscopicFilterPropertyId, Type constants, string prefix, int firstValueId,
                                     params int[] disabledValues)
        {
            FilterPropertyEnum property = new FilterPropertyEnum { Id = id, StereoscopicFilterPropertyId = stereoscopicFilterPropertyId };
            // Takes the public fields of the constants type whose names start with prefix, in
            // ascending value order. GetValue(null) reads them as static, and each must hold an
            // int.
            FieldInfo[] fields = constants.GetFields().Where(f => f.Name.StartsWith(prefix)).OrderBy(f => (int)f.GetValue(null)).ToArray();
            for (int index = 0; index < fields.Length; index++)
            {
                int value = (int)fields[index].GetValue(null);
                // Example: with constants valued 0, 1 and 3 and firstValueId 100, the ids are 100,
                // 101 and 103. 100 links next to 101 and back to 103, and 103 links next to 100,
                // closing the ring. Disabled values stay in the ring.
                FilterPropertyValueEnum propertyValue = new FilterPropertyValueEnum
                {
                    Id = firstValueId + value,
                    Name = fields[index].Name,
                    Value = value,
                    Enabled = !disabledValues.Contains(value),
                    NextPropertyValueId = firstValueId + (int)fields[(index + 1) % fields.Length].GetValue(null),
                    PrevPropertyValueId = firstValueId + (int)fields[(index + fields.Length - 1) % fields.Length].GetValue(null)
                };
                FilterPropertyValues.Add(propertyValue.Id, propertyValue);
                property.StereoscopicValueToFilterPropertyValueIds.Add(value, propertyValue.Id);
                MenuCommand setValue = AddCommand(new MenuCommandPropertySet { Id = propertyValue.Id, Name = propertyValue.Name, PropertyId = id,
                                                                               Value = propertyValue.Id,
                                                                               CommandType = MenuCommand.MenuCommandType.PropertySet });
                // Set after AddCommand, which enables every command, so each set command matches
                // its value's Enabled flag.
                setValue.Enabled = propertyValue.Enabled;
            }
            FilterProperties.Add(id, property);
        }

        /// <summary>
        /// Adds a dialog of the set commands for these values of an enumeration property, opening at the
        /// filter's current value.
        /// </summary>
        private void AddFormatMenu(int id, string name, int propertyId, params int[] values)
        {
            // Each value must be among the constants AddEnumProperty added for propertyId, or the
            // lookup fails. A set command shares its value's id, so the value id is also the
            // command id.
            SerializableDictionary<int, int> valueIds = ((FilterPropertyEnum)FilterProperties[propertyId]).StereoscopicValueToFilterPropertyValueIds;
            Menu menu = AddMenu(id, name, Menu.MenuTypes.Dialog, values.Select(v => valueIds[v]).Concat(new[] { 1 }).ToArray());
            // Replaces the RememberLast that AddMenu set. The dialog then opens at the filter's
            // current value through InitialOptionValues, which maps a filter value to a command
            // id.
            menu.InitialOptionType = Menu.MenuInitialOptionTypes.FromFilterProperty;
            menu.InitialOptionPropertyId = propertyId;
            foreach (int value in values)
                menu.InitialOptionValues.Add(value, valueIds[value]);
        }

        /// <summary>
        /// Adds a menu, and a command with id 300 + id that goes to it.
        /// </summary>
        private Menu AddMenu(int id, string name, Menu.MenuTypes menuType, params int[] commandIds)
        {
            Menu menu = new Menu { Id = id, Name = name, MenuType = menuType,
                                   InitialOptionType = Menu.MenuInitialOptionTypes.RememberLast };
            menu.MenuCommandIds.AddRange(commandIds);
            Menus.Add(id, menu);
            // For example, menu 19 gets command 319, the id the main menu lists.
            AddCommand(new MenuCommandGoTo { Id = 300 + id, Name = name, CommandType = MenuCommand.MenuCommandType.GotoMenu, MenuId = id });
            return menu;
        }

        private void AddProfile(int id, string name, params ProfileProperty[] properties)
        {
            Profile profile = new Profile { Id = id, Name = name, Enabled = true };
            foreach (ProfileProperty property in properties)
                profile.ProfileProperties.Add(property.PropertyId, property);
            Profiles.Add(id, profile);
        }

        #endregion Private Methods
    }
}
