/*
 * A DataGridViewColumn marked ObjectExplorerSelectionChange(true), with DefaultCellStyle edited
 * through the PropertyGridEditor from Torrovio.Design.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.DataGridView.Columns;

[ObjectExplorerSelectionChange(true)]
[ExcludeFromCodeCoverage]
public class DataGridViewColumnEx : DataGridViewColumn
{
	/// <summary>
	/// Without arguments, the column gets a DataGridViewTextBoxCell template, so it always has a
	/// cell type. The other constructor passes its template, null included, to the base.
	/// </summary>
	public DataGridViewColumnEx() : this(new DataGridViewTextBoxCell()) { }

	public DataGridViewColumnEx(DataGridViewCell? cellTemplate) : base(cellTemplate) { }

	[Editor("Torrovio.Design.UI.Editors.PropertyGridEditor, Torrovio.Design", typeof(System.Drawing.Design.UITypeEditor))]
	public override System.Windows.Forms.DataGridViewCellStyle DefaultCellStyle { get => base.DefaultCellStyle; set => base.DefaultCellStyle = value; }
}
