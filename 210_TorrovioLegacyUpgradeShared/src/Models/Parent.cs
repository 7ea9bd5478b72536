/*
 * Maps a Parent element with Value and Name attributes, both kept as strings.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Parent")]
    public class Parent
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
}
