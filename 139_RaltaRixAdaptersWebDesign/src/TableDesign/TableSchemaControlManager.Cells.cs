// The cell part of TableSchemaControlManager (TableSchemaControlManager.cs holds the sections,
// match rule helpers, moves and deletes; CreateControls calls this for each cell of a new schema row).
using System.ComponentModel;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    public sealed partial class TableSchemaControlManager
    {
        /// <summary>
        /// Creates the TableCell control of a newly defined schema cell under its parent control (the
        /// table or a table section), ties it to the cell and gives it its schema match rules: the head
        /// cell rule for header cells (TH), else the cell rule, and the rule of the cell's row.
        /// </summary>
        private RaltaRix.Adapters.IControl CreateTableCellControl(TableSchemaCell cell, RaltaRix.Adapters.IControl parentControl)
        {
            TableCell tableCellControl = (TableCell)DesignerHost.CreateComponent(typeof(TableCell));

            PropertyDescriptor controlCollectionProperty = TypeDescriptor.GetProperties(parentControl)["Controls"];

            ComponentChangeService.OnComponentChanging(parentControl, controlCollectionProperty);
            parentControl.Controls.Add(tableCellControl);
            ComponentChangeService.OnComponentChanged(parentControl, controlCollectionProperty, null, parentControl.Controls);

            tableCellControl.CellSchemaId = cell.Id;
            cell.Control = tableCellControl;

            if (cell is TableSchemaMatchHeadCell || cell is TableSchemaDataHeadCell)
                CreateTableSchemaHeadCellMatchRule(tableCellControl, cell);
            else
                CreateTableSchemaCellMatchRule(tableCellControl, cell);
            CreateTableSchemaRowMatchRule(tableCellControl, cell);

            return tableCellControl;
        }
    }
}
