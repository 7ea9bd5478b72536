/*
 * Base designer for the cells and columns inside a PowerBuilder data grid. Initialize must run
 * first: it casts the component to DataGridChildTarget and stores it, and naming, match-rule
 * creation and parent lookup all read that stored target afterwards. For the Add Selector dialog,
 * a child's match rules come only from its name: a DataGridChildNameMatchRule is built when the
 * name is non-blank, and the result is false otherwise. Subclasses override only the control type
 * they report.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Exceptions;
using System.ComponentModel.Design;
using RaltaRix.Adapters.PowerBuilder.MatchRules;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.PowerBuilder.Design
{
	/// <summary>
	/// Interfaces with the UI to create MatchRules for the <see cref="IControl"/> represented by <see cref="PowerBuilderDataGridChildTarget"/>.
	/// </summary>
	public class PowerBuilderDataGridChildDesigner : VirtualControlDesigner
	{
		/// <summary>
		/// Gets the reference to the <see cref="PowerBuilderDataGridChildTarget"/> associated with this designer.
		/// </summary>
		public DataGridChildTarget DataGridChildTarget { get { return mDataGridChildTarget; } }
		/// <summary>
		/// Holds the component passed to Initialize. It is null until Initialize succeeds, and the
		/// property above and every method below dereference it.
		/// </summary>
		private DataGridChildTarget mDataGridChildTarget;
		/// <summary>
		/// Intializes the Designer at design time.
		/// </summary>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// The as-cast yields null for any component that is not a DataGridChildTarget. The
			// next line then throws before the base designer is initialised, so a designer is
			// never left half set up.
			mDataGridChildTarget = component as DataGridChildTarget;
			if (mDataGridChildTarget == null) throw new BaseApplicationException("Component is not a DataWindowControlTarget.");
			// The target is stored before the base call. Overrides such as CreateUniqueName
			// therefore find it set if base initialisation reaches them.
			base.Initialize(component);
		}

		#region Match Rules for Add Selector Dialog

		/// <summary>
		/// Gets the unique name for the given <see cref="IControl"/>.
		/// </summary>
		protected override string CreateUniqueName()
		{
			// Only a null name falls back to the base naming. An empty or whitespace name is still
			// passed on as the seed for the unique name.
			if (this.DataGridChildTarget.Name != null)
				return CreateUniqueName(this.DataGridChildTarget.Name);
			return base.CreateUniqueName();
		}

		/// <summary>
		/// Creates a <see cref="MatchRule"/> to associate with the referenced <see cref="PowerBuilderDataGridChildTarget"/> / <see cref="IControl"/>.
		/// </summary>
		/// <param name="control">The <see cref="IControl"/> being designed.</param>
		/// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
		/// <param name="matchRuleOption">A <see cref="MatchRuleOption"/> mode indicator.</param>
		/// <returns>True if a MatchRule is created for the child; otherwise false.</returns>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider,
			MatchRuleOption matchRuleOption)
		{
			// The matchRuleOption argument is not consulted. The result is simply whether the name
			// rule was created and validated, so a child with a blank name returns false.
			return CreateControlNameMatchRule(control, provider);
		}

		/// <summary>
		/// Creates a <see cref="TorrovioIdMatchRule"/> to associate with the referenced <see cref="IControl"/>.
		/// </summary>
		/// <param name="control">The <see cref="IControl"/> being designed.</param>
		/// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
		/// <returns>True if a MatchRule is created for the column; otherwise false.</returns>

		protected override bool CreateTorrovioIdMatchRule(IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
		{
			// Builds the rule through the shared create-and-validate helper with
			// TorrovioIdMatchRule as the rule type and returns the helper's success flag.
			// CreateControlMatchRules in this class does not call it.
			return CreateAndValidateMatchRule(typeof(TorrovioIdMatchRule), control, provider);
		}

		/// <summary>
		/// Creates a <see cref="DataGridChildNameMatchRule"/> to associate with the referenced <see cref="IControl"/>.
		/// </summary>
		/// <param name="control">The <see cref="IControl"/> being designed.</param>
		/// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
		/// <returns>True if a MatchRule is created for the column; otherwise false.</returns>
		protected virtual bool CreateControlNameMatchRule(IMatchControl control, ITargetProvider provider)
		{
			// Starts false so that a missing or blank name returns false without attempting any
			// rule.
			bool matchRuleCreated = false;
			// Null is tested before Trim so that Trim is never called on null. A name such as "  "
			// trims to "" and is skipped, so no name rule is attempted for it.
			if (this.DataGridChildTarget.Name != null && this.DataGridChildTarget.Name.Trim() !="")
				matchRuleCreated = CreateAndValidateMatchRule(typeof(DataGridChildNameMatchRule), control, provider);
			return matchRuleCreated;
		}

		#endregion

		#region Match Rules for Replace Selector Dialog
		/// <summary>
		/// Determines whether the referenced <see cref="IControl"/> can be selected in the given mode.
		/// </summary>
		/// <param name="mode">The current mode.</param>
		/// <returns>Always true.</returns>
		protected override bool AllowSelection(string mode) { return true;
		}

		#endregion
		/// <summary>
		/// Returns the System.Type of the <see cref="IControl"/>.
		/// </summary>
		/// <returns></returns>
		public override Type GetControlType()
		{
			// The base reports the generic DataGridChild type, and each column or field subclass
			// replaces it with its own.
			return typeof(RaltaRix.Adapters.DataGrid.DataGridChild);
		}

		/// <summary>
		/// The control argument is ignored; the parent always comes from the stored target's
		/// Parent.
		/// </summary>
		protected override  ITarget GetParentTarget(IControl control)
		{
			return this.DataGridChildTarget.Parent; 
		}
	}
	}
