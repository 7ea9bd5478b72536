/*
 * Presents a Tk root window as a form bound to a TkRootTarget, and passes menu queries and clicks
 * straight through to that target. The three query methods work together: GetMenuPathNames lists
 * the paths, GetMenuEntryCount gives the size of each path, and GetMenuEntryLabel reads an entry
 * by zero-based index. MenuEntryDataTable combines all three into one table.
 */
using System;
using System.ComponentModel;
using System.Data;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.TclTk.Targets;
using RaltaRix.TypeManagement;
namespace RaltaRix.Adapters.TclTk.Controls
{
	[DesignerCategory("Code")]
    [ToolboxItem(false)]
	public class TkRootForm : Form
	{
        protected override Type GetAllowedTargetType()
		{
			return typeof(TkRootTarget);
		}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Gets the number of menu entries for specified menu path.")]
        public int GetMenuEntryCount(string menuPath)
        {
            // Each member fetches the target afresh through VerifyTarget, and the as-cast gives
            // null for any type other than TkRootTarget.
            TkRootTarget target = VerifyTarget() as TkRootTarget;
            return target.GetMenuEntryCount(menuPath);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Gets the label of menu entry for specified menu path.")]
        public string GetMenuEntryLabel(string menuPath, int index)
        {
            TkRootTarget target = VerifyTarget() as TkRootTarget;
            return target.GetMenuEntryLabel(menuPath, index);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Gets all available path names for menu controls.")]
        public string[] GetMenuPathNames()
        {
            TkRootTarget target = VerifyTarget() as TkRootTarget;
            return target.GetMenuPathNames();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Clicks the menu entry at the specified index within the given menu path.")]
        public void ClickMenuEntry(string menuPath, int index, bool async)
        {
            TkRootTarget target = VerifyTarget() as TkRootTarget;
            // The async flag is passed unchanged to the target, which hands it on to the broker.
            target.ClickMenuEntry(menuPath, index, async);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Returns a read-only Data Table containing available menu entries.")]
        public DataTable MenuEntryDataTable
        {
            get
            {
                // A new table is built on every get and named after the control's Name, so changes
                // made to one returned table do not carry over to later reads.
                DataTable table = new DataTable(this.Name);
                table.Columns.Add("PathName", typeof(string));
                table.Columns.Add("Index", typeof(int));
                table.Columns.Add("Label", typeof(string));
                
                // Every read queries the target again, with one call for the paths, one count per
                // path and one label per entry; two paths holding 3 and 1 entries give 4 rows from
                // 7 calls.
                string[] menuPaths = GetMenuPathNames();
                foreach (string path in menuPaths)
                {
                    int entryCount = GetMenuEntryCount(path);
                    // Indexes run from 0 to entryCount minus 1, so a path whose count is zero or
                    // less adds no rows.
                    for (int i = 0; i < entryCount; i++)
                    {
                        string label = GetMenuEntryLabel(path, i);
                        DataRow row = table.NewRow();
                        row["PathName"] = path;
                        row["Index"] = i;
                        row["Label"] = label;
                        table.Rows.Add( row);
                    }
                }
                
                return table;
            }
        }
	}
}
