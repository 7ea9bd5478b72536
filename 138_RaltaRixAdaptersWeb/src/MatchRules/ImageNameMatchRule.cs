/*
 * Matches an image by its name attribute, comparing trimmed text without regard to letter case.
 * Initialize keeps a sample image's trimmed Name in HtmlName. IsMatch trims each candidate's Name
 * and compares it with string.Compare ignoring case, tracing any mismatch, and ToJavascript turns
 * the stored name into an escaped property rule for browser-side script.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the image element's name.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlImageElement))][Description("Image Name Match Rule")]
	public class ImageNameMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for HtmlName; it holds trimmed text or null.
		/// </summary>
		private string mName;
		/// <summary>
		/// Gets or sets the value of the name of the image element.
		/// </summary>
		/// <value>The value of the name of the image element.</value>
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
		/// Returns true if target element is a HtmlImageElement and the name is equal to the mName value.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlImageElement, target's name property is not null and the name is the same as this rule's name value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlImageElement image = target as HtmlImageElement;
			// Unnamed images and non-image targets return false with no trace.
			if (image != null && image.Name != null)
			{
				// For example, a stored "banner" against Name "Banner " trims to "Banner" and
				// compares equal ignoring case. A null HtmlName never equals a non-null name.
				result = (string.Compare(HtmlName, image.Name.Trim(), true) == 0);
				if (!result)
				{
					// The trace reports the raw, untrimmed Name.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Html Name: {1}, Image Html Name: {2}",
						GetType().Name,
						HtmlName,
						image.Name)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the ImageNameMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			HtmlImageElement image = (HtmlImageElement)target;
			// Null is preserved so that Trim is never called on it.
			HtmlName = (image.Name == null) ? null : image.Name.Trim();
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// The escaped name is quoted under "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}",
				JavascriptHelper.Escape(HtmlName));
		}
	}
}
