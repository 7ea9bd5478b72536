/*
 * Binds a data window column to a numeric column ID and routes per-row cell reads and writes to
 * the parent PowerBuilderDataWindow using that ID. There are two setup paths. The local path is
 * given the name, parent and ID directly; the remoting path parses the ID from the target's ID
 * string. Derived list, combo and check box column targets reuse this ID for every call they
 * forward.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for ColumnTarget.
	/// </summary>
	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.TextBox)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderColumnDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class ColumnTarget : DataGridChildTarget, IDataGridColumnTarget
	{
		#region Column Target Members

			#region Properties

				/// <summary>
				/// Stays 0 until one of the Initialize overloads assigns it.
				/// </summary>
				private int mColumnID;

				/// <summary>
				/// ColumnID is an integer attribute for the column/ComboBoxColumn.
				/// </summary>
				public int ColumnID
				{
					get{ return mColumnID;}
				}

			#endregion

			#region Methods

				/// <summary>
				/// Returns the value in the cell of the specified row in the PowerBuilderDataWindow
				/// </summary>
				/// 
				public override string GetValue(int row)
				{
					return this.DwParent.GetCellValue(row, this.ColumnID);
				}


				/// <summary>
				/// Sets the value in the cell of the specified row in the PowerBuilderDataWindow
				/// </summary>
				/// 
				public void SetValue(int row, string value)
				{
					this.DwParent.SetCellValue(row, this.ColumnID, value);
				}
			#endregion

		#endregion

		
		/// <summary>
		/// Applies initial information to control to bind to the virtual object.
		/// </summary>
		/// <param name="name">Name of column</param>
		/// <param name="parent">Column's parent, a PowerBuilderDataWindow</param>
		/// <param name="columnID">Column ID</param>
		/// 
		public virtual void Initialize(string name, PowerBuilderDataWindow parent, int columnID)
		{
			// This virtual call runs before mColumnID is assigned. A derived override of
			// Initialize(name, parent) therefore sees ColumnID as 0 and must not rely on it.
			this.Initialize(name, parent);

			mColumnID = columnID;
		}
		
		

		/// <summary>
		/// Uses information in URI as well as virtualControls to construct an
		/// IDataGridColumnTarget.
		/// </summary>
		/// <param name="uri">URI to be used to construct remoting connections.</param>
		/// <param name="virtualControls">Virtual controls used to access virtual objects.</param>
		/// <param name="container">IVirtualControlContainer used to provide ancillary services for the virtual control.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, RaltaRix.Adapters.Virtual.IVirtualControlContainer container)
		{
			base.Initialize (uri, virtualControls, container);

			// TryParse writes 0 when ID is not a whole number. For example, ID '7' gives column 7,
			// but 'abc' gives column 0.
			int.TryParse(this.ID, out mColumnID);
		}
	}
}
