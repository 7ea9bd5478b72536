/*
 * Exposes WPF DataGrid cells through the IRaldaLinDataGrid interface, built on the shared
 * WPFDataGridTranslator. Both read methods resolve the grid from the ObjectUri and find the cell
 * by row and display-column index. Template columns get special handling: the last TextBox in the
 * cell's visual tree is the source of the value. GetCellValue returns that TextBox's text or falls
 * back to the base grid logic. GetCellToolTipText instead reads the text of a TextBox held in the
 * Details property of a HoverPopup behavior attached to that TextBox, found by comparing type
 * names as strings and read through reflection. Support detection is inherited, since Supports is
 * not overridden here.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DataGridCell = System.Windows.Controls.DataGridCell;
using System.Windows.Threading;
using Torrovio.Remoting;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces;

namespace RaltaRix.Translators.DotNet.WPF.RaldaLin
{
    public class RaldaLinDataGridTranslator : WPFDataGridTranslator, IRaldaLinDataGrid
    {
        /// <summary>
        /// Compared against behavior.GetType().ToString(), which for a non-generic type is its
        /// namespace-qualified name, so only an exact full-name match counts.
        /// </summary>
        private readonly String mHoverPopupTypeName = "Fmr.Iaw.Interactivity.HoverPopup";
        #region Constructor(s)

        public RaldaLinDataGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        #endregion Constructor(s)

        /// <summary>
        /// Like TargetTypeName, returns an assembly-qualified "Type, Assembly" name for objects the
        /// inherited Supports accepts and an empty string for anything else.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces.IRaldaLinDataGrid, RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces";

            return String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.RaldaLin.RaldaLinDataGridTarget, RaltaRix.Adapters.DotNet.WPF.RaldaLin";
            }

            return String.Empty;
        }

        public override string GetCellValue(ref ObjectUri o, int row, int column)
        {
            DataGrid targetElement = base.GetUIElement<DataGrid>(o);

            // A grid that cannot be resolved from o is reported as an ArgumentNullException on o.
            if (targetElement == null)
                throw new ArgumentNullException("o");

            String cellValue = String.Empty;

            DataGridCell cell = GetCell(targetElement, row, column);
            // A missing cell at (row, column) gives an empty string rather than an error.
            if (cell == null)
                return cellValue;


            // column is a display index, so after the user reorders columns, column 0 is whichever
            // column is shown first; ColumnFromDisplayIndex throws ArgumentOutOfRangeException
            // when it is not a valid index.
            DataGridColumn gridColumn = targetElement.ColumnFromDisplayIndex(column);

            if (gridColumn is DataGridTemplateColumn)
            {
                var cellContent = cell.Content as FrameworkElement;
                // LastOrDefault takes the last TextBox found, or null when the template holds
                // none, in which case the base logic below is used.
                var textBox = TreeHelper.GetVisualDescendants<TextBox>(cellContent).LastOrDefault();
                if (textBox != null)
                {
                    return textBox.Text;
                }
            }

            // Non-template columns, and template columns without a TextBox, are read by the base
            // DataGrid logic.
            return base.GetCellValue(ref o, row, column);
        }

        /// <summary>
        /// Returns an empty string for a missing cell or a non-template column, and also when no
        /// HoverPopup on the cell's TextBox supplies a TextBox in its Details property.
        /// </summary>
        public string GetCellToolTipText(ref ObjectUri o, int row, int column)
        {
            DataGrid targetElement = base.GetUIElement<DataGrid>(o);

            if (targetElement == null)
                throw new ArgumentNullException("o");

            String cellValue = String.Empty;

            DataGridCell cell = GetCell(targetElement, row, column);
            if (cell == null)
                return cellValue;


            DataGridColumn gridColumn = targetElement.ColumnFromDisplayIndex(column);

            if (gridColumn is DataGridTemplateColumn)
            {
                var cellContent = cell.Content as FrameworkElement;
                var textBox = TreeHelper.GetVisualDescendants<TextBox>(cellContent).LastOrDefault();
                if (textBox != null)
                {
                    // Only the first behavior whose type name matches is used: every exit below
                    // breaks the loop, so a later HoverPopup is never examined.
                    foreach (var behavior in Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(textBox))
                    {
                        if (behavior.GetType().ToString() != mHoverPopupTypeName)
                        {
                            continue;
                        }
                        //Get the HoverPopup Behavior 'Details' Property
                        PropertyInfo details = behavior.GetType().GetProperty("Details");
                        // A behavior without a public Details property leaves cellValue empty.
                        if (details == null)
                        {
                            break;
                        }

                        //Get the Value of the 'Details' Property
                        var detailsValue = details.GetValue(behavior, null);

                        if (detailsValue == null)
                        {
                            break;
                        }
                        
                        // Details must itself be a TextBox; any other object ends the search with
                        // an empty result.
                        var textDetails = detailsValue as TextBox;

                        if (textDetails == null)
                        {
                            break;
                        }
                        cellValue = textDetails.Text;                       
                        break;
                    }
                    return cellValue;
                }
            }

            return cellValue;
        }

        public void SetCellToolTipText(ref ObjectUri o, int row, int column, string value)
        {
            throw new NotImplementedException();
        }
    }
}
