// A match rule the web designers create for a link (A) with an href; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the anchor url, part by part (scheme, host, path, port, query, fragment).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlAnchorElement))][Description("Anchor url Match Rule")]
	public class AnchorUrlMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlAnchorElement element = target as HtmlAnchorElement;
			if (element != null && element.Href != null)
			{
				result = base.IsMatch(element, element.Href);
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			HtmlAnchorElement element = (HtmlAnchorElement)target;
			base.Initialize(element.Href);
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"href\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
