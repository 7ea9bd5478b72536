/*
 * Matches an input element by its type, which is held as an InputType enum value. Initialize
 * records a sample input's Type, and IsMatch compares each candidate's Type with it and traces a
 * mismatch. ToJavascript writes the enum's formatted name as a quoted JSON "value", so the
 * browser-side check relies on that text.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the input element's Type property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Input Type Match Rule")]
	public class InputTypeMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Holds the enum's default value until Initialize or the setter runs.
		/// </summary>
		private InputType mType;
		/// <summary>
		/// Gets or sets the value of this input element's Type property.
		/// </summary>
		/// <value>The value of this element's Type property.</value>
		public InputType Type
		{
			get
			{
				return mType;
			}
			set
			{
				mType = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlInputElement and the type of the input element is the same 
		/// as this rules Type.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlInputElement and the target's value is the same as this target value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlInputElement htmlElement = target as HtmlInputElement;
			if (htmlElement != null)
			{
				// Enum equality, with no text handling.
				result = (htmlElement.Type == Type);
				if (!result)
				{
					// Traced only when an input's type differs.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Type: {1}, Target Type: {2}",
						GetType().Name,
						this.Type,
						htmlElement.Type)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the InputTypeMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; a non-input target throws.
			HtmlInputElement form = (HtmlInputElement)target;
			this.Type = form.Type;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// string.Format writes the enum through ToString; the result is quoted but not
			// escaped.
			return string.Format("{{\"type\":\"property\",\"property\":\"type\",\"value\":\"{0}\"}}", this.Type);
		}
	}
}
