/*
 * Matches a form by its action URI using the inherited URI matching, and serializes the same rule
 * for browser-side script. Initialize hands a sample form's Action to the base, so the stored URI
 * state comes from that one element. IsMatch feeds each candidate form's Action through the base
 * comparison, and ToJavascript nests the base's own script form under "uri".
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the form element's action property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFormElement))][Description("Form Action Match Rule")]
	public class FormActionMatchRule : RaltaRix.Adapters.MatchRules.UriMatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Returns true if target element is a HtmlFormElement and the action property of the target element passes the IUriMatchRule requirements.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True of the element's action property matches the underlying UriMatchRule</returns>
		public override bool IsMatch(ITarget target)
		{
			// The result stays false for non-form targets or a null Action, so the base comparison
			// never receives null.
			bool result = false;
			HtmlFormElement htmlElement = target as HtmlFormElement;
			if (htmlElement != null && htmlElement.Action != null)
			{
				// Resolves to the inherited two-argument IsMatch, which compares against the URI
				// state set in Initialize.
				result = this.IsMatch(htmlElement, htmlElement.Action);
			}
			return result;
		}
		/// <summary>
		/// Initializes the FormActionMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; a target that is not an HtmlFormElement throws here.
			HtmlFormElement form = (HtmlFormElement)target;
			base.Initialize(form.Action);
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// JavascriptHelper.ToJavascript(this) is inserted without quotes, so its output must
			// itself be a JSON value.
			return string.Format("{{\"type\":\"uri_property\",\"property\":\"action\",\"uri\":{0}}}",
				JavascriptHelper.ToJavascript(this));
		}
	}
}
