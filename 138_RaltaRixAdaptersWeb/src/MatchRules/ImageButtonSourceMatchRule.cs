/*
 * Matches an input element by its src URI through the inherited URI matching. Initialize sets up
 * the base from a sample input's Source, and IsMatch compares each candidate's Source through the
 * base. ToJavascript nests the base's serialized form under "uri" in a "src" property rule.
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's Src property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Image Button Source Match Rule")]
	public class ImageButtonSourceMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true when target element is of type HtmlInputElement and the target's Src property matches the underlying IUriMatchRule.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target element is of type HtmlInputElement and the target's Src property matches the underlying IUriMatchRule.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlInputElement image = target as HtmlInputElement;
			// Inputs without a Source never reach the base comparison.
			if (image != null && image.Source != null)
			{
				// The input element itself is passed to the base comparison as context.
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
			HtmlInputElement image = (HtmlInputElement)target;
			// When Source is null, base.Initialize is not called, so the rule keeps whatever URI
			// state it already held.
			if (image.Source != null)
			{
				base.Initialize(image.Source);
			}
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// Embedded unquoted; the helper's output is the JSON value.
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"src\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
