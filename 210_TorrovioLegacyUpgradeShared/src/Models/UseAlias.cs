/*
 * Maps a UseAlias element whose Value attribute is kept as a string.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "UseAlias")]
    public class UseAlias
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }
}
