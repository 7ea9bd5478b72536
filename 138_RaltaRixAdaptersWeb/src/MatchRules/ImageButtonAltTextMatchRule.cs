/*
 * Matches an input element by its alt text through the inherited text matching. Initialize copies
 * a sample input's trimmed AlternateText into Text and sets IgnoreCase. IsMatch trims each
 * candidate's AlternateText and passes it to the base comparison, and ToJavascript serializes the
 * Text settings for browser-side script.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the image button element's alternate text.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Image Button Alternate Text Match Rule")]
	public class ImageButtonAltTextMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true if target element is a HtmlInputElement and the AlternateText property of the target passes the underlying TextMatchRule's requirements.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True of the element is a HtmlInputElement and the element's AlternateText property matches the underlying TextMatchRule</returns>
		public override bool IsMatch(ITarget target)
		{
			// Any HtmlInputElement is accepted; the input's type is not checked here.
			bool result = false;
			HtmlInputElement input = target as HtmlInputElement;
			// A null AlternateText makes the result false before the base is consulted.
			if (input != null && input.AlternateText != null)
			{
				// Trimming keeps the candidate text aligned with the trimmed stored text.
				result = base.IsMatch(input, input.AlternateText.Trim());
			}
			return result;
		}
		/// <summary>
		/// Initializes the ImageButtonAltTextMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; the target must be an HtmlInputElement.
			HtmlInputElement input = (HtmlInputElement)target;
			this.Text.Text = (input.AlternateText == null) ? null : input.AlternateText.Trim();
			// Applied on every Initialize, regardless of earlier settings.
			this.Text.IgnoreCase = true;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The output names "alt" as the property and places the serialized Text, unquoted,
			// under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"alt\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
