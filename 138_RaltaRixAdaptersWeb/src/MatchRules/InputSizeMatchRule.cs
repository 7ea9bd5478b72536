/*
 * Matches an input element by its integer size. Initialize copies a sample input's Size, and
 * IsMatch compares each candidate's Size with it and traces a mismatch. ToJavascript emits the
 * number unquoted as the JSON "value".
 */
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the input element's Size property.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Input Size Match Rule")]
	public class InputSizeMatchRule : MatchRule, IJavascriptMatchRule
	{
		/// <summary>
		/// Backing store for Size; it is zero until set or initialized.
		/// </summary>
		private int mSize;
		/// <summary>
		///  Gets or sets the value of this input element's Size property.
		/// </summary>
		/// <value>The value of this element's Size property.</value>
		public int Size
		{
			get
			{
				return mSize;
			}
			set
			{
				mSize = value;
			}
		}
		/// <summary>
		/// Returns true if target element is a HtmlInputElement and the size property of the target is 
		/// the same as this rule's Size property.
		/// </summary>
		/// <param name="target">Target element.</param>
		/// <returns>True when target is of type HtmlInputElement and target's value is the same as this target value.</returns>
		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlInputElement htmlElement = target as HtmlInputElement;
			if (htmlElement != null)
			{
				// Integer equality with no range checks, so any Size, including zero or a negative
				// value, is compared as is.
				result = (htmlElement.Size == Size);
				if (!result)
				{
					// Failed comparisons are traced; non-input targets return false silently.
					Diagnostic.TraceInfo(TraceCategory.MATCHING,
						Control.Adapter, Control,
						string.Format("{0} failed - " +
						"Size: {1}, Target Size: {2}",
						GetType().Name,
						Size,
						htmlElement.Size)
						);
				}
			}
			return result;
		}
		/// <summary>
		/// Initializes the InputSizeMatchRule from the target.
		/// </summary>
		/// <param name="control">Parent control of the target.</param>
		/// <param name="target">Target element.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// Direct cast; the target must be an HtmlInputElement.
			HtmlInputElement input = (HtmlInputElement)target;
			Size = input.Size;
		}
		/// <summary>
		/// Serializes the current rule into a JSON object understandable by the mshtml adapter inside the browser.
		/// </summary>
		/// <returns>JSON serialized version of the current rule.</returns>
		public string ToJavascript()
		{
			// Numbers need no escaping and are written unquoted, so Size 20 gives
			// {"type":"property","property":"size","value":20}.
			return string.Format("{{\"type\":\"property\",\"property\":\"size\",\"value\":{0}}}",
				Size);
		}
	}
}
