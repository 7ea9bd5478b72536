/*
 * Match rule for OpenUI view targets that compares the view title from GetViewTitle with the
 * rule's text. Initialize seeds the text from a sample target's title and sets IgnoreCase to true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Diagnostics;
namespace RaltaRix.Adapters.Siebel.MatchRules
{
	/// <summary>
	/// Siebel OpenUI Title Match Rule
	/// </summary>
	[Description("Siebel OpenUI Title Match Rule")]
	[MatchRuleAttribute(typeof(SiebelOpenUIViewTarget))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class SiebelOpenUITitleMatchRule : TextMatchRule
	{
		[Description("Returns true if the HTML element matches this match rule.")]
		public override bool IsMatch(ITarget target)
		{
			// Exceptions from GetViewTitle are published and yield false, so a failing target
			// simply does not match.
			try
			{
				SiebelOpenUIViewTarget sTarget = target as SiebelOpenUIViewTarget;
				if (sTarget != null)
					return IsMatch(target, sTarget.GetViewTitle());
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
			// Reached for targets of any other type and after a caught exception.
			return false;
		}
		[Description("Object from which to derive default values.")]
		public override void Initialize(IControl control, ITarget target)
		{
			SiebelOpenUIViewTarget sTarget = target as SiebelOpenUIViewTarget;
			if (sTarget != null)
			{
				string sName = sTarget.GetViewTitle();
				// An empty title leaves the rule's text as it was.
				if (!String.IsNullOrEmpty(sName))
				{
					Text.Text = sName;
					Text.IgnoreCase = true;
				}
			}
		}
	}
}
