/*
 * Matches an object element by its classid attribute using exact string equality. Initialize
 * copies a sample object's ClassId unchanged, and IsMatch compares each candidate's ClassId with
 * it and traces a mismatch. ToJavascript sends the escaped value to browser-side script as a
 * property rule.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's ClassId.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlObjectElement))][Description("Object Class ID Match Rule")]
	public class ObjectClassIdMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for ClassId; it is copied untrimmed from the sample.
		/// </summary>
		private string mClassId;
		/// <summary>
		/// Gets or sets the value of the ClassId of the object element.
		/// </summary>
		/// <value>The value of the ClassId of the object element.</value>
		public string ClassId
		{
			get
			{
				return mClassId;
			}
			set
			{
				mClassId = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlObjectElement and the ClassId is equal to the mClassId value.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlObjectElement, target's ClassId property is not null and the ClassId is the same as this rule's ClassId value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlObjectElement applet = target as HtmlObjectElement;
			// Objects without a ClassId fail with no trace.
			if (applet != null && applet.ClassId != null)
			{
				// Ordinal, case-sensitive and untrimmed, so values that differ only in letter case
				// or surrounding spaces do not match.
				result = (applet.ClassId == ClassId);
				if (!result)
				{
					// Logged only when both values exist and differ.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"ClassId: {1}, Target ClassId: {2}",
						GetType().Name,
						ClassId,
						applet.ClassId)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the ObjectClassIdMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; the target must be an HtmlObjectElement.
			HtmlObjectElement applet = (HtmlObjectElement)target;
			ClassId = applet.ClassId;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The value is escaped and quoted under "value", with "classid" as the property name.
			return string.Format("{{\"type\":\"property\",\"property\":\"classid\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(this.ClassId));
		}
	}
}
