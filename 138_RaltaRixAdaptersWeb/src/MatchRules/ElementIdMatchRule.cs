// A match rule the web designers create for an element with an id; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's id (compared exactly, as ids are).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlElement))][Description("Element Id Match Rule")]
	public class ElementIdMatchRule : MatchRule, IJavascriptMatchRule
	{
		private string mId;

		public string HtmlId
		{
			get { return mId; }
			set { mId = value; }
		}

		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlElement htmlElement = target as HtmlElement;
			if (htmlElement != null && htmlElement.Id != null)
			{
				result = string.Equals(HtmlId, htmlElement.Id.Trim());
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed - Id: {1}, Target Id: {2}", GetType().Name, HtmlId, htmlElement.Id));
				}
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			HtmlElement htmlElement = (HtmlElement)target;
			HtmlId = (htmlElement.Id == null) ? null : htmlElement.Id.Trim();
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"property\",\"property\":\"id\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(HtmlId));
		}
	}
}
