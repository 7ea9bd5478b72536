/*
 * Maps an Items element holding one hidden type proxy, as ContentControl uses it.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [XmlRoot(ElementName = "Items")]
    public class ContentItems
    {
        [XmlElement(ElementName = "RaltaRix.Automation.HiddenTypeProxy")] 
        public AutomationHiddenTypeProxy AutomationHiddenTypeProxy { get; set; }
    }
}
