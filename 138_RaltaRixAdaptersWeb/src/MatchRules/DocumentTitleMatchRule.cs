// A match rule the web designers create for a web page with a title; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the document's title.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlDocument))][Description("Document Title Match Rule")]
	public class DocumentTitleMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
	{
		public override bool IsMatch(ITarget target)
		{
			HtmlDocument document = target as HtmlDocument;
			string title = (document == null) ? null : document.Title;
			return (title != null && base.IsMatch(document, title.Trim()));
		}

		public override void Initialize(IControl control, ITarget target)
		{
			string title = ((HtmlDocument)target).Title;
			this.Text.Text = (title == null) ? null : title.Trim();
			this.Text.IgnoreCase = true;
		}
	}
}
