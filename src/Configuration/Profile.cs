using MediaPortal.Player;
using System.Xml.Serialization;
using MP3D.Helper;

namespace MP3D.Configuration
{
    /// <summary>
    /// A set of filter property values applied together, keyed by FilterProperty id.
    /// </summary>
    public class Profile
    {
        public Profile()
        {
            ProfileProperties = new SerializableDictionary<int, ProfileProperty>();
        }

        public bool Enabled { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public SerializableDictionary<int, ProfileProperty> ProfileProperties { get; set; }
    }

    /// <summary>
    /// A profile's value for one filter property: DefaultValue alone when saved globally; the subclasses
    /// keep values per media type or per source, with DefaultValue where they have none.
    /// </summary>
    [XmlInclude(typeof(ProfilePropertyPerMediaType))]
    [XmlInclude(typeof(ProfilePropertyPerSource))]
    public class ProfileProperty
    {
        public enum ProfilePropertyType
        {
            SaveGlobally,
            SavePerMediaType,
            SavePerSource
        }

        public int DefaultValue { get; set; }

        public int PropertyId { get; set; }

        public ProfilePropertyType PropertyType { get; set; }
    }

    public class ProfilePropertyPerMediaType : ProfileProperty
    {
        public ProfilePropertyPerMediaType()
        {
            PropertyType = ProfilePropertyType.SavePerMediaType;
            Value = new SerializableDictionary<g_Player.MediaType, int>();
        }

        public SerializableDictionary<g_Player.MediaType, int> Value { get; set; }
    }

    /// <summary>
    /// Values keyed by the media hash: the TV channel name or the file path.
    /// </summary>
    public class ProfilePropertyPerSource : ProfileProperty
    {
        public ProfilePropertyPerSource()
        {
            PropertyType = ProfilePropertyType.SavePerSource;
            Value = new SerializableDictionary<string, int>();
        }

        public SerializableDictionary<string, int> Value { get; set; }
    }
}
