/*
 * Match rule for OpenUI control targets that compares the name of the control's containing applet
 * with the rule's text. Initialize seeds the text from a sample target's applet name and sets
 * IgnoreCase to true.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Diagnostics;
namespace RaltaRix.Adapters.Siebel.MatchRules
{
	/// <summary>
	/// Siebel OpenUI Control Applet Name Rule
	/// </summary>
	[Description("Siebel OpenUI Control Applet Name Rule")]
	[MatchRuleAttribute(typeof(SiebelOpenUIControlTarget))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class SiebelOpenUIControlAppletMatchRule : TextMatchRule
	{
		[Description("Returns true if the name matches the name of the control's containing applet.")]
		public override bool IsMatch(ITarget target)
		{
			// A failure reading AppletName is published and counted as no match, so matching
			// continues with other rules.
			try
			{
				SiebelOpenUIControlTarget sTarget = target as SiebelOpenUIControlTarget;
				if (sTarget != null)
					return IsMatch(target, sTarget.AppletName);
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
			SiebelOpenUIControlTarget sTarget = target as SiebelOpenUIControlTarget;
			if (sTarget != null)
			{
				string sName = sTarget.AppletName;
				// A null or empty applet name leaves the rule's text untouched.
				if (!String.IsNullOrEmpty(sName))
				{
					Text.Text = sName;
					Text.IgnoreCase = true;
				}
			}
		}
	}
}
