/*
 * Matches a form by its method, which is held as a FormMethod enum value rather than as text.
 * Initialize records the method of a sample form, and IsMatch compares each candidate's Method
 * with it and traces any mismatch. ToJavascript writes the enum's formatted name as a quoted JSON
 * "value", so the browser-side check depends on that name text.
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the form element's method property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFormElement))][Description("Form Method Match Rule")]
	public class FormMethodMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Holds the default FormMethod value until Initialize or the setter assigns one.
		/// </summary>
		private FormMethod mMethod;
		/// <summary>
		/// Gets or sets the method of this form element's Method property.
		/// </summary>
		/// <value>The value of this element's Method property.</value>
		public FormMethod Method
		{
			get
			{
				return mMethod;
			}
			set
			{
				mMethod = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlFormElement and the method property of the target is equal to mMethod.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlFormElement and the Method values are equal.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlFormElement htmlElement = target as HtmlFormElement;
			// There is no null check on the property here, because an enum value is always
			// present.
			if (htmlElement != null)
			{
				// This is enum equality, so no trimming or case handling applies.
				result = (Method == htmlElement.Method);
				if (!result)
				{
					// Traced only on a mismatch; a non-form target returns false without tracing.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Method: {1}, Form Method: {2}",
						GetType().Name,
						Method,
						htmlElement.Method)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the FormMethodMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlFormElement form = (HtmlFormElement)target;
			Method = form.Method;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// string.Format writes the enum through ToString; the result is quoted but not
			// escaped.
			return string.Format("{{\"type\":\"property\",\"property\":\"method\",\"value\":\"{0}\"}}", this.Method);
		}
	}
}
