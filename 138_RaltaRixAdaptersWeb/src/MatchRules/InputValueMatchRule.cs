/*
 * Matches an input element by its current value through the inherited text matching. Initialize
 * stores a sample input's trimmed Value and sets IgnoreCase. IsMatch trims each candidate's Value
 * before the base comparison, and ToJavascript serializes the Text settings against "value".
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's Value.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Input Value Match Rule")]
	public class InputValueMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlInputElement and the target's Value property matches the underlying ITextMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlInputElement and the target's Value property matches the underlying ITextMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlInputElement input = target as HtmlInputElement;
			// A null Value returns false without calling the base.
			if (input != null && input.Value != null)
			{
				// Trimmed to match the stored form, so " 42 " is compared as "42".
				result = base.IsMatch(input, input.Value.Trim());
			}
			return result;
		}
		/// <summary>
		/// Initializes the TextMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlInputElement input = (HtmlInputElement)target;
			// Null is kept as null; non-null values are trimmed.
			this.Text.Text = (input.Value == null) ? null : input.Value.Trim();
			// Overrides any earlier case setting.
			this.Text.IgnoreCase = true;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The serialized Text is placed unquoted under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"value\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
