/*
 * Maps a Sensitive element with the same two string attributes, Value and Extended, as Scope.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Sensitive")]
    public class Sensitive
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }

        [XmlAttribute(AttributeName = "Extended")]
        public string Extended { get; set; }
    }
}
