/*
 * Matches an object element by its codetype attribute using exact string equality. Initialize
 * copies a sample object's CodeType unchanged, and IsMatch compares each candidate's CodeType with
 * it and traces a mismatch. ToJavascript emits the escaped value as a property rule whose property
 * is written "codeType".
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's CodeType.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlObjectElement))][Description("Object Code CodeType Match Rule")]
	public class ObjectCodeTypeMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for CodeType; it holds an untrimmed copy of the sample's value.
		/// </summary>
		private string mCodeType;
		/// <summary>
		/// Gets or sets the value of the CodeType of the object element.
		/// </summary>
		/// <value>The value of the CodeType of the object element.</value>
		public string CodeType
		{
			get
			{
				return mCodeType;
			}
			set
			{
				mCodeType = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlObjectElement and the CodeType is equal to the mCodeType value.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlObjectElement, target's CodeType property is not null and the CodeType is the same as this rule's CodeType value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlObjectElement applet = target as HtmlObjectElement;
			// A null CodeType on the candidate means no match and no trace.
			if (applet != null && applet.CodeType != null)
			{
				// Case-sensitive, untrimmed equality; a stored null never equals a non-null
				// CodeType.
				result = (applet.CodeType == CodeType);
				if (!result)
				{
					// Traced only on an actual mismatch.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"CodeType: {1}, Target CodeType: {2}",
						GetType().Name,
						CodeType,
						applet.CodeType)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the ObjectCodeTypeMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; the target must be an HtmlObjectElement.
			HtmlObjectElement applet = (HtmlObjectElement)target;
			CodeType = applet.CodeType;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The escaped value is quoted under "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"codeType\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(this.CodeType));
		}
	}
}
