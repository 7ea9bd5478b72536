/*
 * Exposes a single toolbar button: its state and geometry, a link back to its owning toolbar, a
 * way to click it, and events around clicking and enabling.
 */
namespace RaltaRix.Adapters.Targets
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using RaltaRix.DotNetControls;


	/// <summary>
	/// Interface that provides programmatic access to a ToolBar button framework object.
	/// </summary>
	[NormalizedEventsNameAttribute("Tool Bar Button")]
	public interface IToolBarButtonTarget : ITarget
	{
		#region Properties
		bool Enabled { get; set; } 
		int ButtonId { get; }
		int Index { get; }
		bool Pushed { get; set; }
		Rectangle Rectangle{ get; }
		ToolBarButtonStyle Style { get; }
        IToolBarTarget ToolBar { get; }
		bool Visible { get; set; } 
		#endregion

		#region Methods
		void PerformClick();
		#endregion

		#region Events
        event EventHandler Click;
        /// <summary>
        /// Clicking uses CancelEventHandler, so its arguments carry a Cancel flag that handlers can
        /// set; Click and EnabledChanged carry plain EventArgs.
        /// </summary>
        event CancelEventHandler Clicking;
        event EventHandler EnabledChanged;
		#endregion
	}
}
