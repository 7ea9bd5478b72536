/*
 * Designer for plain columns in a data grid. Everything except the reported control type comes
 * from PowerBuilderDataGridChildDesigner, including the rule that a blank name produces no match
 * rule.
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
	/// Interfaces with the UI to create MatchRules for the <see cref="IControl"/> represented by <see cref="PowerBuilderColumnTarget"/>.
	/// </summary>
	public class PowerBuilderColumnDesigner : PowerBuilderDataGridChildDesigner
	{
		/// <summary>
		/// Overrides the base type so this designer reports the grid Column type rather than
		/// DataGridChild.
		/// </summary>
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.DataGrid.Column);
		}

	}
}
