/*
 * Matches a form by its target attribute, using the same trim-and-ignore-case comparison as the
 * form name rule. Initialize captures a sample form's trimmed Target. IsMatch compares each
 * candidate's trimmed Target with it and traces failures, and ToJavascript emits the stored value
 * as an escaped property rule.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the form element's target.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFormElement))][Description("Form Target Match Rule")]
	public class FormTargetMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for Target; after Initialize it holds trimmed text or null.
		/// </summary>
		private string mTarget;
		/// <summary>
		///  Gets or sets the value of this form element's Target property.
		/// </summary>
		/// <value>The value of this element's Target property.</value>
		public string Target
		{
			get
			{
				return mTarget;
			}
			set
			{
				mTarget = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlFormElement and the target of the form element is the same 
		/// as this rules Target.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlFormElement, target's form Target property is 
		/// not null and the target's value is the same as this target value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlFormElement htmlElement = target as HtmlFormElement;
			// A null Target on the candidate means no match and no trace.
			if (htmlElement != null && htmlElement.Target != null)
			{
				// The candidate is trimmed and then compared ignoring case, so "_Blank " matches a
				// stored "_blank".
				result = (string.Compare(this.Target, htmlElement.Target.Trim(), true) == 0);
				if (!result)
				{
					// Logged only when both values exist and differ.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Target: {1}, Form Target: {2}",
						GetType().Name,
						this.Target,
						htmlElement.Target)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the FormTargetMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; a non-form target throws InvalidCastException.
			HtmlFormElement form = (HtmlFormElement)target;
			// Trimming here keeps the stored value aligned with the trimmed candidate in IsMatch.
			this.Target = (form.Target == null) ? null : form.Target.Trim();
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The escaped target text becomes the quoted JSON "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"target\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(this.Target));
		}
	}
}
