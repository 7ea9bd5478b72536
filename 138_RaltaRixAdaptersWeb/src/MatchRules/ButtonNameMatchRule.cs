// A match rule the web designers create for a BUTTON with a name; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the button name (compared without case, trimmed).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlButtonElement))][Description("Button name Match Rule")]
	public class ButtonNameMatchRule : MatchRule, IJavascriptMatchRule
	{
		private string mValue;

		/// <summary>
		/// Gets or sets the value the target's Name must have.
		/// </summary>
		public string HtmlName
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlButtonElement htmlElement = target as HtmlButtonElement;
			if (htmlElement != null && htmlElement.Name != null)
			{
				result = (string.Compare(HtmlName, htmlElement.Name.Trim(), true) == 0);
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed - Name: {1}, Target Name: {2}", GetType().Name, HtmlName, htmlElement.Name));
				}
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			HtmlButtonElement htmlElement = (HtmlButtonElement)target;
			HtmlName = (htmlElement.Name == null) ? null : htmlElement.Name.Trim();
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(HtmlName));
		}
	}
}
