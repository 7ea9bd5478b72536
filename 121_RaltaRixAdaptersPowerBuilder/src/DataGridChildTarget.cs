/*
 * Base class for every item hosted in a PowerBuilderDataWindow. It holds the name and parent set
 * by Initialize and exposes the parent as DwParent. It also offers helpers that read cell values,
 * the on-screen rectangle and described properties through that parent.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for DataGridChildTarget.
	/// </summary>

	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.Panel)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderDataGridChildDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design"),
		TargetDescription(0, "Parent", "Parent"),
		TargetDescription(1, "Name", "Name")
	]

	public class DataGridChildTarget : RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl, IDataGridChildTarget
	{
		#region Properties

		public PowerBuilderDataWindow DwParent
		{
			// The as cast yields null when the parent is not a PowerBuilderDataWindow.
			get { return this.mParent as PowerBuilderDataWindow; }
		}

		public override ITarget ParentTarget { [System.Diagnostics.DebuggerStepThrough] get { return DwParent; } }

		#endregion

		#region Methods

		public virtual string GetValue(int row)
		{
			// int.Parse throws FormatException when ID is not numeric. Subclasses that resolve
			// cells another way override this method.
			return this.DwParent.GetCellValue(row, int.Parse(this.ID));
		}

		public virtual void Initialize(string name, PowerBuilderDataWindow parent)
		{
			this.Name = name;
			this.mParent = parent;
		}
		
		public Rectangle CalculateRectangle()
		{
			Rectangle rect = this.mVirtualControl.GetClientRectangle(ref mObjectId);
			return rect;
		}

		public string GetProperty(string propertyName)
		{
			string qualifiedName = string.Format("{0}.{1}", this.Name, propertyName);
			// Property names are qualified by this item's name. For example, Name 'x' and property
			// 'checkbox.on' become 'x.checkbox.on'.
			return (this.Parent as PowerBuilderDataWindow).Describe(qualifiedName);
		}

		#endregion
	}
}
