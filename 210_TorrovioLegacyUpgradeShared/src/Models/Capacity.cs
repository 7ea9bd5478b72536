/*
 * Maps a Capacity element whose Value attribute is parsed as an int.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Capacity")]
    public class Capacity
    {
        [XmlAttribute(AttributeName = "Value")]
        public int Value { get; set; }
    }
}
