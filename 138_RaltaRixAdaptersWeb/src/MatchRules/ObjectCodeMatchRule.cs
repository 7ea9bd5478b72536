/*
 * Matches an object element by its code attribute using exact string equality. Initialize copies a
 * sample object's Code as is, and IsMatch compares each candidate's Code with it and traces a
 * mismatch. ToJavascript emits the escaped value as a property rule for browser-side script.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's Code.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlObjectElement))][Description("Object Code Match Rule")]
	public class ObjectCodeMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for Code; it holds an untrimmed copy of the sample's value.
		/// </summary>
		private string mCode;
		/// <summary>
		/// Gets or sets the value of the Code of the object element.
		/// </summary>
		/// <value>The value of the Code of the object element.</value>
		public string Code
		{
			get
			{
				return mCode;
			}
			set
			{
				mCode = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlObjectElement and the Code is equal to the mCode value.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlObjectElement, target's Code property is not null and the Code is the same as this rule's Code value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlObjectElement applet = target as HtmlObjectElement;
			// Non-object targets and objects with a null Code return false without tracing.
			if (applet != null && applet.Code != null)
			{
				// Exact comparison in which case and whitespace count, so "App" and "app" differ.
				result = (applet.Code == Code);
				if (!result)
				{
					// Only actual mismatches are traced.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Code: {1}, Target Code: {2}",
						GetType().Name,
						Code,
						applet.Code)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the ObjectCodeMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; other target types throw.
			HtmlObjectElement applet = (HtmlObjectElement)target;
			Code = applet.Code;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The value is escaped and quoted under "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"code\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(this.Code));
		}
	}
}
