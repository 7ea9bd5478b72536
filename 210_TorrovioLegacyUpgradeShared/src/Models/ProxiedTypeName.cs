/*
 * Maps a ProxiedTypeName element whose Value attribute holds a type name string.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "ProxiedTypeName")]
    public class ProxiedTypeName
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }
}
