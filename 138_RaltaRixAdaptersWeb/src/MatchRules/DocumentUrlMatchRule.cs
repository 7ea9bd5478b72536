// A match rule the web designers create for a web page (its address); it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the document url, part by part (scheme, host, path, port, query, fragment).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlDocument))][Description("Document url Match Rule")]
	public class DocumentUrlMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlDocument element = target as HtmlDocument;
			if (element != null && element.Url != null)
			{
				result = base.IsMatch(element, element.Url);
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			HtmlDocument element = (HtmlDocument)target;
			base.Initialize(element.Url);
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"URL\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
