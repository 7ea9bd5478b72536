/*
 * Match rule for list elements that compares a target's applet name against the rule's text
 * through the inherited TextMatchRule comparison. Initialize seeds the text from a sample target
 * so the rule starts out matching it.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;
namespace RaltaRix.Adapters.Siebel.MatchRules
{
	/// <summary>
	/// Siebel Applet Name Match Rule
	/// </summary>
	[Description("Siebel Applet Name Match Rule")]
	[MatchRuleAttribute(typeof(ISiebelListElement))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class SiebelAppletNameMatchRule : TextMatchRule
	{
		[Description("Returns true if the window matches this match rule.")]
		public override bool IsMatch(ITarget target)
		{
			// Any exception while reading the name is published and treated as no match, so one
			// faulty target does not abort rule evaluation.
			try
			{
				ISiebelListElement element = target as ISiebelListElement;
				if (element != null)
					return IsMatch(target, element.AppletName);
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
			return false;
		}
		[Description("Object from which to derive default values.")]
		public override void Initialize(IControl control, ITarget target)
		{
			ISiebelListElement element = target as ISiebelListElement;
			// An empty or missing applet name leaves the existing text and IgnoreCase setting as
			// they were.
			if ((element != null) && (!String.IsNullOrEmpty(element.AppletName)))
			{
				Text.Text = element.AppletName;
				Text.IgnoreCase = true;
			}
		}
	}
}
