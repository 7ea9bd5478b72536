/*
 * Matches an HTML element by its inner text through the inherited text matching. Initialize stores
 * a sample element's trimmed InnerText and sets IgnoreCase. IsMatch trims each candidate's
 * InnerText before the base comparison, and ToJavascript serializes the Text settings against
 * "innerText".
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's InnerText.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlElement))][Description("Element Inner Text Match Rule")]
	public class InnerTextMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlElement and the target's InnerText property matches the underlying ITextMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlElement and the target's InnerText property matches the underlying ITextMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			// Direct cast; a target that is not an HtmlElement throws here rather than returning
			// false.
			HtmlElement htmlElement = (HtmlElement)target;
			string buffer = htmlElement.InnerText;
			// Short-circuit evaluation means a null InnerText returns false without calling the
			// base.
			return (buffer != null &&
				base.IsMatch(htmlElement,
					buffer.Trim()));
		}
		/// <summary>
		/// Initializes the TextMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlElement htmlElement = (HtmlElement)target;
			string buffer = htmlElement.InnerText;
			// Null is stored as null; empty text is stored as an empty string after trimming.
			if (buffer == null)
			{
				this.Text.Text = null;
			}
			else
			{
				this.Text.Text = buffer.Trim();
			}
			// Applied in both branches.
			this.Text.IgnoreCase = true;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The serialized Text is placed unquoted under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"innerText\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
