/*
 * Maps a dynamic property description element whose attributes use lower-case names such as
 * dynamicType and canRead. Every attribute, the flags included, is kept as a raw string, so values
 * pass through reading and writing without being parsed or normalized, and an absent attribute
 * stays null.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "RaltaRix.DynamicMembers.DynamicPropertyInfo")]
    public class DynamicPropertyInfo
    {
        [XmlAttribute(AttributeName = "dynamicType")]
        public string DynamicType { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Held as text, so whatever spelling the file uses round-trips unchanged.
        /// </summary>
        [XmlAttribute(AttributeName = "canRead")]
        public string CanRead { get; set; }
        [XmlAttribute(AttributeName = "canWrite")]
        public string CanWrite { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "aliasName")]
        public string AliasName { get; set; }
        [XmlAttribute(AttributeName = "shouldSerialize")]
        public string ShouldSerialize { get; set; }
        [XmlAttribute(AttributeName = "visibility")]
        public string Visibility { get; set; }
        [XmlAttribute(AttributeName = "source")]
        public string Source { get; set; }
        [XmlAttribute(AttributeName = "blockTypeName")]
        public string BlockTypeName { get; set; }

    }
}
