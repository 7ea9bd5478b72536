/*
 * Maps one proxy element for XmlSerializer: Name and Id come from attributes, and every other
 * property comes from the child element of the same name. Each child wrapper holds only attribute
 * strings, so reading a value goes one level deeper, for example Scope.Value. A missing child
 * element leaves its property null.
 */
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    [Serializable]
    [XmlRoot(ElementName = "RaltaRix.Automation.HiddenTypeProxy")]
    public class AutomationHiddenTypeProxy
    {
        [XmlElement(ElementName = "AliasName")]
        public AliasName AliasName { get; set; }
        [XmlElement(ElementName = "Parent")]
        public Parent Parent { get; set; }
        [XmlElement(ElementName = "ProxiedTypeName")]
        public ProxiedTypeName ProxiedTypeName { get; set; }
        [XmlElement(ElementName = "Scope")]
        public Scope Scope { get; set; }
        [XmlElement(ElementName = "Sensitive")]
        public Sensitive Sensitive { get; set; }
        [XmlElement(ElementName = "UseAlias")]
        public UseAlias UseAlias { get; set; }
        /// <summary>
        /// Content chains on through Items to a single dynamic property description.
        /// </summary>
        [XmlElement(ElementName = "Content")]
        public Content Content { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "Id")]
        public string Id { get; set; }
    }
}
