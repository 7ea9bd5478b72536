/*
 * Matches a frame by its src URI through the inherited URI matching. Initialize passes a sample
 * frame's Source to the base to set up the URI state. IsMatch runs each candidate's Source through
 * the base comparison, and ToJavascript nests the base's serialized form under "uri" in a property
 * rule for "src".
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the frame element's source property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFrameElement))][Description("Frame Source Match Rule")]
	public class FrameSourceMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true if target element is an HtmlFrameElement and the source property of the target passes the IUriMatchRule requirements.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True of the target element is an HtmlFrameElement and the element's source property matches the underlying UriMatchRule</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlFrameElement frame = target as HtmlFrameElement;
			// Only frames with a non-null Source reach the base comparison; every other case
			// returns false.
			if (frame != null && frame.Source != null)
			{
				// Calls the base two-argument overload explicitly and passes the frame as context.
				result = base.IsMatch(frame, frame.Source);
			}
			return result;
		}
		/// <summary>
		/// Initializes the FrameSourceMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlFrameElement frame = (HtmlFrameElement)target;
			// Source is passed as is, including when it is null.
			base.Initialize(frame.Source);
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The helper's output is embedded unquoted as a JSON value.
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"src\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
