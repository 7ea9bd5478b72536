/*
 * Maps a Scope element carrying Value and Extended attributes, both read as strings.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Scope")]
    public class Scope
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "Extended")]
        public string Extended { get; set; }
    }
}
