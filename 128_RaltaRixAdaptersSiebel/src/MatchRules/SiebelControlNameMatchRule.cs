/*
 * Match rule for Siebel control elements that compares a target's control name with the rule's
 * text through the inherited TextMatchRule comparison. Initialize copies a sample target's name
 * into the text.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;
namespace RaltaRix.Adapters.Siebel.MatchRules
{
	/// <summary>
	/// Siebel Control Name Match Rule
	/// </summary>
	[Description("Siebel Control Name Match Rule")]
	[MatchRuleAttribute(typeof(ISiebelControlElement))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class SiebelControlNameMatchRule : TextMatchRule
	{
		[Description("Returns true if the window matches this match rule.")]
		public override bool IsMatch(ITarget target)
		{
			// Exceptions while reading the name are published and reported as no match instead of
			// propagating.
			try
			{
				ISiebelControlElement element = target as ISiebelControlElement;
				if (element != null)
					return IsMatch(target, element.ControlName);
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
			ISiebelControlElement element = target as ISiebelControlElement;
			// Non-control targets and empty names change nothing, so the rule keeps its previous
			// text.
			if ((element != null) && (!String.IsNullOrEmpty(element.ControlName)))
			{
				Text.Text = element.ControlName;
				Text.IgnoreCase = true;
			}
		}
	}
}
