/*
 * Matches any HTML element by its inner markup through the inherited text matching. Initialize
 * stores a sample element's InnerHtml as is, without trimming, and turns on IgnoreCase. IsMatch
 * feeds each candidate's InnerHtml to the base comparison, and ToJavascript serializes the Text
 * settings against the "innerHTML" property.
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's InnerHtml.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlElement))][Description("Inner Html Match Rule")]
	public class InnerHtmlMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlElement and the target's InnerHtml property matches the underlying ITextMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlElement and the target's InnerHtml property matches the underlying ITextMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			// Soft cast, so non-HTML targets return false instead of throwing.
			HtmlElement htmlElement = target as HtmlElement;
			if (htmlElement != null)
			{
				string innerHtml = htmlElement.InnerHtml;
				// Empty and null markup both count as no match.
				if (!string.IsNullOrEmpty(innerHtml))
				{
					// Markup is passed untrimmed, matching how Initialize stores it.
					return base.IsMatch(htmlElement, innerHtml);
				}
			}
			return false;
		}
		/// <summary>
		/// Initializes the TextMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlElement htmlElement = target as HtmlElement;
			// A non-HTML target leaves Text unchanged.
			if (htmlElement != null)
			{
				string innerHtml = htmlElement.InnerHtml;
				if (!string.IsNullOrEmpty(innerHtml))
				{
					this.Text.Text = innerHtml;
					// IgnoreCase is set only on this branch; in the empty case it keeps its
					// previous setting.
					this.Text.IgnoreCase = true;
				}
				else
				{
					// Empty markup is stored as null.
					this.Text.Text = null;
				}
			}
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The serialized Text is placed unquoted under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"innerHTML\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
