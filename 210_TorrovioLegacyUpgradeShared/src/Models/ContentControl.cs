/*
 * Reads the same Content element name as Content, but with a Capacity child and an Items child
 * that holds a hidden type proxy instead of a property.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Content")]
    public class ContentControl
    {
        [XmlElement(ElementName = "Capacity")]
        public Capacity Capacity { get; set; }
        [XmlElement(ElementName = "Items")]
        public ContentItems Items { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
}
