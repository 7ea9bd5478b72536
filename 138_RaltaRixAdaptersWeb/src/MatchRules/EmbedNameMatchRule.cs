/*
 * Matches an embed element by its name attribute and describes that check to browser-side script.
 * Initialize copies a sample element's Name into HtmlName, IsMatch later compares each candidate's
 * Name with that stored value, and ToJavascript emits the same value as a JSON property rule, so
 * all three methods share the one stored name.
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's name.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlEmbedElement))][Description("Embed Name Match Rule")]
	public class EmbedNameMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for HtmlName; it stays null until Initialize or the setter assigns it.
		/// </summary>
		private string mName;
		/// <summary>
		/// Gets or sets the value of this embed element's Name property.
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
		/// Returns true if target element is a HtmlEmbedElement and the name property of the target is equal to mName.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlEmbedElement, target's Name property is not null and the name values are equal.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlEmbedElement htmlElement = target as HtmlEmbedElement;
			if (htmlElement != null && htmlElement.Name != null)
			{
				// Plain string equality that is exact, case-sensitive and untrimmed, so "Movie"
				// fails against "movie" or "Movie " and the failure is traced below.
				result = (htmlElement.Name == HtmlName);
				if (!result)
				{
					// Only a failed comparison is traced; a target of another type, or one with a
					// null Name, returns false silently.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Name: {1}, Target Name: {2}",
						GetType().Name,
						HtmlName,
						htmlElement.Name)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the EmbedNameMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast, so the target must be an HtmlEmbedElement or this throws
			// InvalidCastException.
			HtmlEmbedElement embed = (HtmlEmbedElement)target;
			HtmlName = embed.Name;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// Doubled braces produce literal braces; the escaped name is wrapped in quotes as the
			// JSON "value".
			return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(HtmlName));
		}
	}
}
