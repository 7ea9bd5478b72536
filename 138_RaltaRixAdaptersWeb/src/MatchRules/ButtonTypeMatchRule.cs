// A match rule the web designers create for every BUTTON; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the button element's type (button, submit or reset).
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlButtonElement))][Description("Button Type Match Rule")]
	public class ButtonTypeMatchRule : MatchRule, IJavascriptMatchRule
	{
		private ButtonType mType;

		public ButtonType Type
		{
			get { return mType; }
			set { mType = value; }
		}

		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlButtonElement htmlElement = target as HtmlButtonElement;
			if (htmlElement != null)
			{
				result = (htmlElement.Type == Type);
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed - Type: {1}, Target Type: {2}", GetType().Name, this.Type, htmlElement.Type));
				}
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			this.Type = ((HtmlButtonElement)target).Type;
		}

		public string ToJavascript()
		{
			return string.Format("{{\"type\":\"property\",\"property\":\"type\",\"value\":\"{0}\"}}", this.Type.ToString().ToLowerInvariant());
		}
	}
}
