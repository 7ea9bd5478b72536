/*
 * Matches an image by its alt text through the inherited text matching. Initialize stores a sample
 * image's trimmed AlternateText in the rule's Text and sets IgnoreCase. IsMatch trims each
 * candidate's AlternateText before handing it to the base comparison, so trimming on both sides
 * keeps stored and compared values alike. ToJavascript serializes the Text settings for
 * browser-side script.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the image element's alternate text.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlImageElement))][Description("Image Alternate Text Match Rule")]
	public class ImageAltTextMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true if target element is a HtmlImageElement and the AlternateText property of the target passes the underlying TextMatchRule's requirements.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True of the element is a HtmlImageElement and the element's AlternateText property matches the underlying TextMatchRule</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlImageElement image = target as HtmlImageElement;
			// An image without alt text never matches.
			if (image != null && image.AlternateText != null)
			{
				// Trimmed here to mirror the trimming in Initialize, so " Logo " is compared as
				// "Logo".
				result = base.IsMatch(image, image.AlternateText.Trim());
			}
			return result;
		}
		/// <summary>
		/// Initializes the ImageAltTextMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlImageElement image = (HtmlImageElement)target;
			// Null stays null, because calling Trim on null would throw.
			this.Text.Text = (image.AlternateText == null) ? null : image.AlternateText.Trim();
			// Set on every Initialize, overriding any earlier IgnoreCase choice.
			this.Text.IgnoreCase = true;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// Serializes Text rather than the whole rule, and embeds it unquoted under "text".
			return string.Format("{{\"type\":\"text\",\"property\":\"alt\",\"text\":{0}}}",
				JavascriptHelper.ToJavascript(Text));
		}
	}
}
