// A match rule the web designers create for a link (A) with a target frame; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the anchor target (compared without case, trimmed).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlAnchorElement))][Description("Anchor target Match Rule")]
	public class AnchorTargetMatchRule : MatchRule, IJavascriptMatchRule
	{
		private string mValue;

		/// <summary>
		/// Gets or sets the value the target's Target must have.
		/// </summary>
		public string HtmlTarget
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlAnchorElement htmlElement = target as HtmlAnchorElement;
			if (htmlElement != null && htmlElement.Target != null)
			{
				result = (string.Compare(HtmlTarget, htmlElement.Target.Trim(), true) == 0);
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed - Target: {1}, Target Target: {2}", GetType().Name, HtmlTarget, htmlElement.Target));
				}
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			HtmlAnchorElement htmlElement = (HtmlAnchorElement)target;
			HtmlTarget = (htmlElement.Target == null) ? null : htmlElement.Target.Trim();
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"property\",\"property\":\"target\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(HtmlTarget));
		}
	}
}
