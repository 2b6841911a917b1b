using System.Xml.Serialization;
using MP3D.Helper;

namespace MP3D.Configuration
{
    /// <summary>
    /// A property of the stereoscopic filter that commands and profiles change.
    /// </summary>
    [XmlInclude(typeof(FilterPropertyEnum))]
    public class FilterProperty
    {
        public enum FilterPropertyTypes
        {
            Enumeration,
            Integer,
            Boolean
        }

        public int Id { get; set; }

        public FilterPropertyTypes PropertyType { get; set; }

        /// <summary>
        /// The filter's own property id (TSTFConfig.PROP_*).
        /// </summary>
        public int StereoscopicFilterPropertyId { get; set; }
    }

    public class FilterPropertyEnum : FilterProperty
    {
        public FilterPropertyEnum()
        {
            PropertyType = FilterPropertyTypes.Enumeration;
            StereoscopicValueToFilterPropertyValueIds = new SerializableDictionary<int, int>();
        }

        /// <summary>
        /// Every value the filter can report, mapped to the id of its FilterPropertyValue.
        /// </summary>
        public SerializableDictionary<int, int> StereoscopicValueToFilterPropertyValueIds { get; set; }
    }

    /// <summary>
    /// A named value of an enumeration property.
    /// </summary>
    [XmlInclude(typeof(FilterPropertyValueEnum))]
    public class FilterPropertyValue
    {
        public bool Enabled { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The value the filter is set to.
        /// </summary>
        public int Value { get; set; }
    }

    /// <summary>
    /// A value linked to the next and previous values of its property, in a ring that cycling follows.
    /// </summary>
    public class FilterPropertyValueEnum : FilterPropertyValue
    {
        public int NextPropertyValueId { get; set; }

        public int PrevPropertyValueId { get; set; }
    }
}
