/*
 * Represents a named button inside a PowerBuilderDataWindow. It keeps no state of its own and
 * forwards clicks to the parent data window, identified by the button's name.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for ButtonTarget.
	/// </summary>
	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.Button)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderButtonDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class ButtonTarget : DataGridChildTarget, IDataGridButtonTarget
	{
		#region Methods

			/// <summary>
			/// Applies initial information to control to bind to the virtual object.
			/// </summary>
			/// <param name="name">Name of button</param>
			/// <param name="parent">Button's parent, a PowerBuilderDataWindow</param>
			/// 
			public override void Initialize(string name, PowerBuilderDataWindow parent)
			{
				// All setup, the name and the parent, is done by the base class; this override
				// adds nothing.
				base.Initialize(name, parent);
			}


			/// <summary>
			/// Simulates mouse click on button.
			/// </summary>
			/// 
			public void PerformButtonClick()
			{
				// The parent and name must already have been set by Initialize, because the click
				// is routed through DwParent using this button's name.
				this.DwParent.PerformButtonClick(this.Name);
			}

		#endregion
	}
}
