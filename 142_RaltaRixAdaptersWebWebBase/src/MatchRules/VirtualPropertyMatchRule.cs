using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.MatchRules
{
    /// <summary>
    /// Matches a web element (or document) by the text of one of its properties, named by PropertyName.
    /// </summary>
    [Description("Property Rule")]
    public class VirtualPropertyMatchRule : KeyValueMatchRule
    {
        public VirtualPropertyMatchRule()
        {
        }

        public VirtualPropertyMatchRule(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets or sets the name of the property whose text is matched.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Reads the property's text from the page: the inspected property of an element or document, else the object's own value.
        /// </summary>
        protected override string GetValue(ITarget target)
        {
            var inspected = (target as VirtualHtmlElementTarget)?.InspectProperties(PropertyName, true)
                            ?? (target as VirtualHtmlDocumentTarget)?.InspectProperties(PropertyName, true);
            if (inspected != null)
                return inspected.FirstOrDefault(r => r.Name == PropertyName)?.Value ?? string.Empty;

            return (target as VirtualObject)?.GetPropertyValue(PropertyName)?.ToString() ?? string.Empty;
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", PropertyName, Text);
        }
    }
}
