/*
 * Matches a form by its name, comparing trimmed text without regard to letter case. Initialize
 * stores a sample form's trimmed Name, and IsMatch trims each candidate's Name and compares it
 * with string.Compare ignoring case, tracing mismatches. ToJavascript publishes the stored name as
 * an escaped JSON property rule.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the form element's name.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFormElement))][Description("Form Name Match Rule")]
	public class FormNameMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for HtmlName; Initialize stores it already trimmed, or null when the form
		/// has no name.
		/// </summary>
		private string mName;
		/// <summary>
		///  Gets or sets the value of this form element's Name property.
		/// </summary>
		/// <value>The value of this element's Name property.</value>
		public string HtmlName
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlFormElement and the name property of the target is the same as mName.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlFormElement, target's Name property is not null and the tarets name value is the same as this HtmlName value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlFormElement htmlElement = target as HtmlFormElement;
			// A form with a null Name never matches and is not traced.
			if (htmlElement != null && htmlElement.Name != null)
			{
				// Only the candidate side is trimmed here; HtmlName is used as stored. For
				// example, HtmlName "login" against Name " Login " trims to "Login", compares
				// equal ignoring case and returns true. A null HtmlName compares unequal to any
				// non-null Name.
				result = (string.Compare(HtmlName, htmlElement.Name.Trim(), true) == 0);
				if (!result)
				{
					// The trace shows the untrimmed candidate Name.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Html Name: {1}, Target Html Name: {2}",
						GetType().Name,
						HtmlName,
						htmlElement.Name)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the FormNameMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlFormElement form = (HtmlFormElement)target;
			// Null is kept as null instead of being trimmed, since calling Trim on null would
			// throw.
			HtmlName = (form.Name == null) ? null : form.Name.Trim();
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The escaped name is quoted as the JSON "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(HtmlName));
		}
	}
}
