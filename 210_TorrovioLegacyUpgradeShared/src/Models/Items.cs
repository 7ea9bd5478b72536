/*
 * Maps an Items element holding one dynamic property description, as Content uses it.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Items")]
    public class Items
    {
        [XmlElement(ElementName = "RaltaRix.DynamicMembers.DynamicPropertyInfo")]
        public DynamicPropertyInfo DynamicPropertyInfo { get; set; }
    }
}
