/*
 * Matches a frame element by its name, ignoring surrounding spaces and letter case. Initialize
 * saves a sample frame's trimmed Name in HtmlName. IsMatch compares each candidate frame's trimmed
 * Name with it through string.Compare and traces a mismatch, and ToJavascript passes the name to
 * browser-side script as an escaped property rule.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the frame element's name.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlFrameElement))][Description("Frame Name Match Rule")]
	public class FrameNameMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for HtmlName; it is null when the sample frame had no name.
		/// </summary>
		private string mName;
		/// <summary>
		/// Gets or sets the value of the name of the frame element.
		/// </summary>
		/// <value>The value of the name of the frame element.</value>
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
		/// Returns true if target element is a HtmlFrameElement and the name is equal to the mName value.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlFrameElement, target's name property is not null and the name is the same as this rule's name value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlFrameElement frame = target as HtmlFrameElement;
			// Non-frame targets and unnamed frames fail without a trace.
			if (frame != null && frame.Name != null)
			{
				// string.Compare with ignoreCase set to true returns 0 for equal text; for
				// example, "Content" against " content" trims to "content" and matches.
				result = (string.Compare(HtmlName, frame.Name.Trim(), true) == 0);
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Html Name: {1}, Frame Html Name: {2}",
						GetType().Name,
						HtmlName,
						frame.Name)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the FrameNameMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; the target must be an HtmlFrameElement.
			HtmlFrameElement frame = (HtmlFrameElement)target;
			HtmlName = (frame.Name == null) ? null : frame.Name.Trim();
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The name is escaped before it is placed in quotes.
			return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(HtmlName));
		}
	}
}
