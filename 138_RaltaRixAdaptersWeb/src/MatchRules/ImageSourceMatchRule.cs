/*
 * Matches an image by its src URI through the inherited URI matching. Initialize gives a sample
 * image's Source to the base, and IsMatch runs each candidate's Source through the base
 * comparison. ToJavascript nests the base's serialized form under "uri" in a "src" property rule.
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's Src property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlImageElement))][Description("Image Source Match Rule")]
	public class ImageSourceMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlImageElement and the target's Src property matches the underlying IUriMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlImageElement and the target's Src property matches the underlying IUriMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlImageElement image = target as HtmlImageElement;
			// Images with no Source fail immediately.
			if (image != null && image.Source != null)
			{
				// Explicit base call, with the image passed as context.
				result = base.IsMatch(image, image.Source);
			}
			return result;
		}
		/// <summary>
		/// Initializes the UriMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; a non-image target throws.
			HtmlImageElement image = (HtmlImageElement)target;
			// Source goes to the base even when it is null.
			base.Initialize(image.Source);
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The helper's output is embedded unquoted.
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"src\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
