using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.MatchRules
{
    /// <summary>
    /// Matches a web element by the text of one of its attributes, named by AttributeName.
    /// </summary>
    [Description("Attribute Rule")]
    public class VirtualAttributeMatchRule : KeyValueMatchRule
    {
        public VirtualAttributeMatchRule()
        {
        }

        public VirtualAttributeMatchRule(string attributeName)
        {
            AttributeName = attributeName;
        }

        /// <summary>
        /// Gets or sets the name of the attribute whose text is matched.
        /// </summary>
        public string AttributeName { get; set; }

        protected override string GetValue(ITarget target)
        {
            return (target as VirtualHtmlElementTarget)?.GetAttribute(AttributeName) ?? string.Empty;
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", AttributeName, Text);
        }
    }
}
