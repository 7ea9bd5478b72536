/*
 * Designer for table section controls that refuses every delete request made here, shows a message
 * pointing to the Table Designer, and returns false.
 */
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for TableSectionControlDesigner.
	/// </summary>
	public sealed class TableSectionControlDesigner : ControlDesigner
	{
		public TableSectionControlDesigner()
		{	}

		public override bool InvokeDestroyControl()
		{
			UIService.ShowMessage(
				"You cannot delete table section controls from here.  Table sections must be deleted using the Table Designer."
			);
			return false;
		}

	}
}
