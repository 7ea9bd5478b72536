/*
 * Maps an AliasName XML element carrying a single Value attribute string.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "AliasName")]
    public class AliasName
    {
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }
}
