/*
 * Designer for a PowerBuilder data window, treated as a windowed container of virtual controls.
 * Initialize stores the component as a PowerBuilderDataWindow, and unique naming and match-rule
 * creation then key off its VBControlName. Match rules combine an optional data-grid rule with the
 * standard window rules. The result is true when at least one rule was created.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using Torrovio.Exceptions;
using RaltaRix.Adapters.PowerBuilder.Controls;
using RaltaRix.Adapters.PowerBuilder.MatchRules;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.PowerBuilder.Design
{
	/// <summary>
	/// Interfaces with the UI to create MatchRules for the <see cref="IControl"/> represented by <see cref="PowerBuilderDataGridTarget"/>.
	/// </summary>
	public class PowerBuilderDataGridDesigner : VirtualControlContainerWindowDesigner 
	{
		/// <summary>
		/// Set by Initialize and read by CreateUniqueName and CreateControlMatchRules, so both
		/// assume Initialize has already run.
		/// </summary>
		protected PowerBuilderDataWindow mPbDataGridTarget;

		/// <summary>
		/// Returns the System.Type of the control.
		/// </summary>
		/// <returns></returns>
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.PowerBuilder.Controls.PowerBuilderDataWindowControl);
		}

		/// <summary>
		/// Intializes the Designer at design time.
		/// </summary>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// Any component that is not a PowerBuilderDataWindow becomes null here and is rejected
			// on the next line before base initialisation runs.
			mPbDataGridTarget = component as PowerBuilderDataWindow;
			if (mPbDataGridTarget == null) throw new BaseApplicationException("Component is not a DataGridTarget.");
			base.Initialize(component);
		}

		/// <summary>
		/// This empty override suppresses the base fallback error for this control.
		/// </summary>
		protected override void AddXrayFallbackError(IControl control)
		{
		}
		protected override string CreateUniqueName()
		{
			// A non-blank VBControlName seeds the unique name. Otherwise the short name of the
			// reported type is used, e.g. "PowerBuilderDataWindowControl".
			if (mPbDataGridTarget.VBControlName != null && mPbDataGridTarget.VBControlName.Trim() != String.Empty)
				return this.CreateUniqueName(this.mPbDataGridTarget.VBControlName);
			else
			{
				Type type = GetControlType();
				return CreateUniqueName(type.Name);
			}
		}
		/// <summary>
		/// Creates a <see cref="MatchRule"/> to associate with the referenced <see cref="PowerBuilderDataGridTarget"/> / <see cref="IControl"/>.
		/// </summary>
		/// <param name="control">The <see cref="IControl"/> being designed.</param>
		/// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
		/// <param name="matchRuleOption">A <see cref="MatchRuleOption"/> mode indicator.</param>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			bool matchRuleCreated = false;
			// The data-grid rule is attempted only when VBControlName is non-null and not blank
			// after trimming.
			if (this.mPbDataGridTarget.VBControlName != null && this.mPbDataGridTarget.VBControlName.Trim() != String.Empty)
				matchRuleCreated = this.CreateAndValidateMatchRule(typeof(PowerBuilderDataGridMatchRule), control, provider);

			// The class-name rule is always attempted, whatever happened with the data-grid rule.
			bool matchRuleCreated2 = this.CreateClassNameMatchRule(control, provider);
			// The || chain short-circuits: it tries the .NET name, control id, window text and
			// window type rules in that order and stops at the first success. For example, if the
			// control id rule succeeds, the text and type rules are never tried.
			matchRuleCreated2 |= this.CreateDotNetControlNameMatchRule(control, provider) ||
			this.CreateControlIdMatchRule(control, provider) ||
			this.CreateWindowTextMatchRule(control, provider) ||
			this.CreateWindowTypeMatchRule(control, provider);
			// True when the data-grid rule or any of the window rules was created.
			return matchRuleCreated |= matchRuleCreated2;
		}

	}
}
