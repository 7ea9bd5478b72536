/*
 * Designer for drop-down items on a PowerBuilder toolbar. It inherits Initialize, unique naming,
 * parent lookup and designer-at-point handling from ToolBarItemTargetDesigner. Match-rule creation
 * is narrowed to the text rule alone, with no menu-id or group-id fallback.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.PowerBuilder.MatchRules;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.PowerBuilder.Design
{
	/// <summary>
	/// Interfaces with the UI to create MatchRules for the <see cref="IControl"/> represented by <see cref="ToolBarItemTarget"/>.
	/// </summary>
	public class ToolBarDropDownItemTargetDesigner : ToolBarItemTargetDesigner
	{
		/// <summary>
		/// Returns the System.Type of the <see cref="IControl"/>.
		/// </summary>
		/// <returns></returns>
		public override Type GetControlType()
		{
			// The inherited Replace Control check in GetDesignerAtPoint also uses this type, so
			// drop-down items match selections differently from plain toolbar items.
			return typeof(ToolBarDropDownItemControl);
		}

		#region Match Rules for Add Selector Dialog
		/// <summary>
		/// Default method used to control match rule creation for the references <see cref="IControl"/>.
		/// </summary>
		/// <param name="control">The <see cref="IControl"/> being designed.</param>
		/// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
		/// <param name="matchRuleOption">A <see cref="MatchRuleOption"/> mode indicator.</param>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider,
			MatchRuleOption matchRuleOption)
		{
			// A control whose target is not a ToolBarItemTarget gets no rules, and the method
			// returns false.
			if (control.Target is ToolBarItemTarget == false)
				return false;
			// This resolves to the inherited override, so the rule built is a
			// PowerBuilderToolBarItemTextMatchRule. Its success is the whole result, because no
			// fallback rules follow.
			bool matchRuleCreated = this.CreateTextMatchRule(control, provider);
			return matchRuleCreated;
		}
		#endregion
	}
}
