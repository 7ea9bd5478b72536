using System;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for top level windows. A top level window has no control id (its id field holds its menu), so it is
	/// matched by class name and then by .NET control name, text or window type.
	/// </summary>
	public class FormBaseDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.FormBase);
		}

		public override bool CreateControlMatchRules(Adapters.IMatchControl control, Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			bool matchRuleAdded = CreateClassNameMatchRule(control, provider);
			matchRuleAdded |= CreateDotNetControlNameMatchRule(control, provider) || CreateWindowTextMatchRule(control, provider) || CreateWindowTypeMatchRule(control, provider);

			return matchRuleAdded;
		}
	}
}
