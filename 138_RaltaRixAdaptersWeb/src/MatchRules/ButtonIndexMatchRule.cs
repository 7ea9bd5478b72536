// A match rule the web designers create for a BUTTON (its place in its form); it stands with the rules of its namespace.
using System.Collections;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the button's index among the elements of its form.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlButtonElement))][Description("Button Index Match Rule")]
	public class ButtonIndexMatchRule : ElementIndexMatchRule
	{
		protected override ICollection GetCollection(IControl control, ITarget target)
		{
			ICollection result = null;
			HtmlButtonElement button = target as HtmlButtonElement;
			if (button != null && button.FormElement != null)
			{
				result = button.FormElement.Elements;
			}
			return result;
		}
	}
}
