/*
 * Maps a Content element: its Name attribute plus an Items child holding one dynamic property
 * description.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Content")]
    public class Content
    {
        [XmlElement(ElementName = "Items")]
        public Items Items { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
}
