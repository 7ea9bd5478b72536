/*
 * Matches an input element by its name through the inherited text matching. Initialize stores a
 * sample input's trimmed Name, or null when the name is null or empty, and sets IgnoreCase.
 * IsMatch trims each candidate's Name and hands it to the base comparison, and ToJavascript
 * serializes the Text settings against "name".
 */
using System;
using System.ComponentModel;

using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's Name.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Input Name Match Rule")]
	public class InputNameMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlInputElement and the target's Name property matches the underlying ITextMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlInputElement and the target's Name property matches the underlying ITextMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			HtmlInputElement inputElement = target as HtmlInputElement;
			// Soft cast, so non-input targets return false.
			if (inputElement != null)
			{
				string buffer = inputElement.Name;
				// A null name never matches; an empty name still goes to the base.
				if (buffer != null)
				{
					return base.IsMatch(inputElement, buffer.Trim());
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
			HtmlInputElement inputElement = (HtmlInputElement)target;
			string buffer = inputElement.Name;
			// Empty names become null, so "" and null are stored the same way.
			if (string.IsNullOrEmpty(buffer))
			{
				this.Text.Text = null;
			}
			else
			{
				this.Text.Text = buffer.Trim();
			}
			// Set whichever branch ran.
			this.Text.IgnoreCase = true;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The serialized Text is placed unquoted under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"name\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
