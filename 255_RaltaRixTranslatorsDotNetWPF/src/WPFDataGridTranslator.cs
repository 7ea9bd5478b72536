/*
 * Exposes a WPF DataGrid to a remote caller, addressed by row and column index. Each operation
 * first resolves the grid from an ObjectUri through GetUIElement and throws ArgumentNullException
 * when that fails. GetCell is the shared route to a cell: row containers exist only for realized
 * rows, so it and EnsureVisible scroll the grid so the container is generated before the lookup.
 * Column arguments are display positions, mapped through ColumnFromDisplayIndex. Once
 * SubscribeToEvents has attached the handlers, selection changes and left-button releases are
 * reported through ThrowEvent as GridCellSelected and GridCellClicked.
 */
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using DataGridCell = System.Windows.Controls.DataGridCell;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MouseButton = System.Windows.Input.MouseButton;
using System.Windows.Media;

using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFDataGridTranslator : WPFItemsControlTranslator, IWPFDataGrid
	{
        #region Initialization
        public WPFDataGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{}
		#endregion
		#region VirtualTranslator Interface
		/// <summary>
		/// Accepts DataGrid and its subclasses; null or any other object gives false, and both
		/// type-name methods below then return an empty string.
		/// </summary>
		public override Boolean Supports(Object o)
		{
			if (o == null)
				return false;
			if (o is DataGrid)
				return true;
			return false;
		}
		public override string VirtualInterfaceTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFDataGrid, RaltaRix.Adapters.DotNet.Interfaces";
			return String.Empty;
		}
		public override string TargetTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.DataGrid, RaltaRix.Adapters.DotNet";
			return String.Empty;
		}
		#endregion
		#region IWPFDataGrid Interface
		/// <summary>
		/// Returns the Text of every TextBlock in the cell's visual subtree, in the order
		/// TreeHelper yields them, so a template cell holding a label and a value gives two
		/// entries. A cell that cannot be realized gives an empty array, not null.
		/// </summary>
		public virtual String[] GetCellContent(ref ObjectUri o, Int32 row, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			DataGridCell dataGridCell = GetCell(dataGrid, row, column);
			if (dataGridCell == null) return new String[0];
			List<TextBlock> descendants = TreeHelper.GetVisualDescendants<TextBlock>(dataGridCell).ToList();
			String[] cellContent = new String[descendants.Count()];
			for (Int32 index = 0; index < descendants.Count(); index++)
			{
				TextBlock textBlock = descendants.ElementAt(index);
				cellContent[index] = textBlock.Text;
			}
			return cellContent;
		}
		/// <summary>
		/// The handlers below report clicks and selections by passing these event names as strings
		/// to ThrowEvent.
		/// </summary>
		public virtual event VirtualGridCellEventDelegate GridCellClicked;
		public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked;
		public virtual event VirtualGridCellEventDelegate GridCellSelected;
		public virtual void ClickCell(ref ObjectUri o, Int32 row, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			// Scrolling comes first because GetCell can only return a cell whose row has a
			// container; if the cell is still missing, the click silently does nothing.
			EnsureVisible(ref o, row, column);
			DataGridCell dataGridCell = GetCell(dataGrid, row, column);
			if (dataGridCell == null) return;
			// A synthetic left-button MouseDown is raised on the cell itself, so handlers on the
			// cell and its ancestors run as the event bubbles; 100 is the event timestamp.
			MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent };
			dataGridCell.RaiseEvent(args);
		}
		public virtual void DoubleClickCell(ref ObjectUri o, Int32 row, Int32 column)
		{
            DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			EnsureVisible(ref o, row, column);
			DataGridCell dataGridCell = GetCell(dataGrid, row, column);
			if (dataGridCell == null) return;
            // Selecting first means the double-click handlers see a selection that matches the
            // target cell.
            SelectCell(ref o,row,column);
            // MouseDoubleClick is raised on the grid and then on the cell, with a fresh args
            // object each time, so a Handled flag set during the first raise cannot stop the
            // second.
            MouseButtonEventArgs mouseButton = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left) { RoutedEvent = Control.MouseDoubleClickEvent };
            dataGrid.RaiseEvent(mouseButton);
            mouseButton = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left) { RoutedEvent = Control.MouseDoubleClickEvent };
            dataGridCell.RaiseEvent(mouseButton);
		}
		/// <summary>
		/// If the row already has a container, BringIntoView scrolls to it. Otherwise layout is
		/// updated and ScrollIntoView on the row's item makes the grid generate it. A row outside
		/// Items throws from the indexer.
		/// </summary>
		public virtual void EnsureVisible(ref ObjectUri o, Int32 row, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			DataGridRow dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
			if (dataGridRow != null)
			{
				dataGridRow.BringIntoView();
				return;
			}
			dataGrid.UpdateLayout();
			dataGrid.ScrollIntoView(dataGrid.Items[row]);
		}
		/// <summary>
		/// Reads the text according to the column type. An unrealized cell or an unmatched column
		/// type gives an empty string.
		/// </summary>
		public virtual String GetCellValue(ref ObjectUri o, Int32 row, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
            String value = String.Empty;
			DataGridCell cell = GetCell(dataGrid, row, column);
			if (cell == null) return value;
			DataGridColumn gridColumn = dataGrid.ColumnFromDisplayIndex(column);
            if (gridColumn is DataGridTextColumn)
                value = TextHelper.GetPrimaryTextFromItem(dataGrid, cell);
            else if (gridColumn is DataGridCheckBoxColumn)
            {
                // A checkbox column's cell holds a CheckBox; IsChecked.ToString() gives "True",
                // "False", or an empty string for the indeterminate null state.
                CheckBox checkBox = cell.Content as CheckBox;
                if (checkBox != null)
                    value = checkBox.IsChecked.ToString();
            }
            else if (gridColumn is DataGridComboBoxColumn)
            {
                ComboBox comboBox = cell.Content as ComboBox;
                if (comboBox == null)
                    return value;
                // An editable combo box can hold typed text that matches none of its items, so its
                // Text is returned directly.
                if (comboBox.IsEditable)
                    return comboBox.Text;
                // Otherwise the display text of the selected item is used; when that is empty, the
                // first TextBlock inside the combo box is read instead.
                value = TextHelper.GetPrimaryTextFromItem(comboBox, comboBox.SelectedItem);
                if (String.IsNullOrEmpty(value))
                    value = TextHelper.GetTextFromFirstTextBlock(comboBox);
            }
			else if (gridColumn is DataGridHyperlinkColumn) {
                FrameworkElement frameworkElement = cell.Content as FrameworkElement;
                return TextHelper.GetTextFromFirstTextBlock(frameworkElement);
			} else if (gridColumn is DataGridTemplateColumn) {
                // A template column has no fixed editor type, so the first Control found under the
                // generated ContentPresenter is reported; with no Control the result is empty.
                ContentPresenter contentPresenter = gridColumn.GetCellContent(cell.DataContext) as ContentPresenter;
                Control control = TreeHelper.FindVisualChild<Control>(contentPresenter);
                if (control != null)
                    return control.ToString();
                return String.Empty;
            }
			return value;
		}
		public virtual Int32 GetColumnCount(ref ObjectUri o)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			return dataGrid.Columns.Count;
		}
		/// <summary>
		/// The column is a display position, so after columns are reordered this returns the header
		/// shown at that position.
		/// </summary>
		public virtual String GetColumnHeader(ref ObjectUri o, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			DataGridColumn dataGridColumn = dataGrid.ColumnFromDisplayIndex(column);
			if (dataGridColumn.Header != null)
				return dataGridColumn.Header.ToString();
			return String.Empty;
		}
		/// <summary>
		/// Scans display positions from 0 and returns the first whose header text matches exactly,
		/// using an ordinal, case-sensitive comparison. Columns without a header are skipped, and
		/// -1 means no match.
		/// </summary>
		public virtual Int32 GetColumnIndexByHeader(ref ObjectUri o, String header)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
            for (Int32 columnIndex = 0; columnIndex < dataGrid.Columns.Count; columnIndex++)
            {
                DataGridColumn dataGridColumn = dataGrid.ColumnFromDisplayIndex(columnIndex);
                if (dataGridColumn.Header == null)
                    continue;
                if (dataGridColumn.Header.ToString() == header)
                    return columnIndex;
            }
            return -1;
        }
		public virtual Int32 GetRowCount(ref ObjectUri o)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			return dataGrid.Items.Count;
		}
		/// <summary>
		/// Reports the display index of the current cell's column, which can differ from the
		/// selected cells; -1 when there is no current column.
		/// </summary>
		public virtual Int32 GetSelectedColumn(ref ObjectUri o)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			DataGridCellInfo currentCell = dataGrid.CurrentCell;
			if (currentCell.Column != null)
				return currentCell.Column.DisplayIndex;
			return -1;
		}
		public virtual Int32 GetSelectedRow(ref ObjectUri o)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			return dataGrid.SelectedIndex;
		}
		/// <summary>
		/// Clears the cell selection, then branches on SelectionUnit. In the row-based modes
		/// (FullRow and CellOrRowHeader) the row is selected and the column made current. In Cell
		/// mode only the single cell is selected and focused.
		/// </summary>
		public virtual void SelectCell(ref ObjectUri o, Int32 row, Int32 column)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			dataGrid.UnselectAllCells();
			if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow || dataGrid.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader)
			{
				SelectRow(ref o, row, true);
				SelectColumn(ref o, column, true);
				return;
			}
			if (dataGrid.SelectionUnit == DataGridSelectionUnit.Cell)
			{
				DataGridCell dataGridCell = GetCell(dataGrid, row, column);
				if (dataGridCell != null)
				{
					dataGridCell.IsSelected = true;
					dataGridCell.Focus();
				}
			}
		}
		public virtual void SelectColumn(ref ObjectUri o, Int32 column, Boolean value)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow || dataGrid.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader)
			{
				if (value)
				{
					DataGridColumn dataGridColumn = dataGrid.ColumnFromDisplayIndex(column);
					dataGrid.CurrentColumn = dataGridColumn;
					// Focus goes to the cell at the selected row and the new current column; when
					// no row is selected there is nothing to focus.
					DataGridCell dataGridCell = dataGrid.SelectedIndex < 0 ? null : GetCell(dataGrid, dataGrid.SelectedIndex, column);
					if (dataGridCell != null)
						dataGridCell.Focus();
				}
				else
				{
					dataGrid.CurrentColumn = null;
				}
			}
		}
		/// <summary>
		/// Does anything beyond clearing the cell selection only when value is true and the
		/// selection unit is row-based.
		/// </summary>
		public virtual void SelectRow(ref ObjectUri o, Int32 row, Boolean value)
		{
			DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			dataGrid.UnselectAllCells();
			if (value && (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow || dataGrid.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader))
			{
				// Bringing the row into view first lets the container lookup below find it.
				EnsureVisible(ref o, row, 0);
				Object obj = dataGrid.Items[row];
				if (obj == null) return;
				dataGrid.SelectedItem = obj;
				DataGridRow dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
				if (dataGridRow != null)
				{
					dataGridRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					dataGridRow.Focus();
					return;
				}
			}
		}
		/// <summary>
		/// Writes according to the column type, and the string must parse for that type.
		/// Convert.ToBoolean accepts "True" or "False" in any case, and Convert.ToInt32 gives the
		/// combo box's selected index, so "2" selects the third item. Text that cannot be parsed
		/// throws FormatException. Unrealized cells and unmatched column types are left untouched.
		/// </summary>
		public virtual void SetCellValue(ref ObjectUri o, Int32 row, Int32 column, String value)
		{
            DataGrid dataGrid = GetUIElement<DataGrid>(o);
			if (dataGrid == null)
				throw new ArgumentNullException("o");
            DataGridCell cell = GetCell(dataGrid, row, column);
            if (cell != null)
            {
				DataGridColumn dataGridColumn = dataGrid.ColumnFromDisplayIndex(column);
				if (dataGridColumn is DataGridTextColumn)
				{
					cell.Content = value;
					return;
				}
				if (dataGridColumn is DataGridCheckBoxColumn)
				{
					CheckBox checkBox = cell.Content as CheckBox;
					if (checkBox != null)
					{
						checkBox.IsChecked = new Boolean?(Convert.ToBoolean(value));
						return;
					}
				}
				else if (dataGridColumn is DataGridComboBoxColumn)
				{
					ComboBox comboBox = cell.Content as ComboBox;
					if (comboBox != null)
					{
						comboBox.SelectedIndex = Convert.ToInt32(value);
						return;
					}
				}
				else
				{
					if (dataGridColumn is DataGridHyperlinkColumn)
					{
						DataGridHyperlinkColumn hyperlinkColumn = (DataGridHyperlinkColumn)dataGridColumn;
						hyperlinkColumn.TargetName = value;
						return;
					}
					if (dataGridColumn is DataGridTemplateColumn)
					{
						cell.Content = value;
					}
				}
            }
		}
		/// <summary>
		/// Attaches after the base subscriptions, and a non-DataGrid argument throws.
		/// UnSubscribeToEvents must remove the same two handlers, or the grid keeps a reference to
		/// this translator.
		/// </summary>
		public override void SubscribeToEvents(Object o)
		{
			base.SubscribeToEvents(o);
			DataGrid dataGrid = o as DataGrid;
			if (dataGrid == null)
				throw new System.ArgumentNullException("o");
			dataGrid.SelectedCellsChanged += OnSelectedCellsChanged;
            dataGrid.MouseLeftButtonUp += OnMouseLeftButtonUp;
		}
		public override void UnSubscribeToEvents(Object o)
		{
			base.UnSubscribeToEvents(o);
			DataGrid dataGrid = o as DataGrid;
			if (dataGrid == null)
				throw new ArgumentNullException("o");
			dataGrid.SelectedCellsChanged -= OnSelectedCellsChanged;
            dataGrid.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        }
        #endregion
        #region Callbacks
        /// <summary>
        /// Only the first newly added cell is reported. If no row container exists for that cell's
        /// item, the method returns without raising anything.
        /// </summary>
        private void OnSelectedCellsChanged(Object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;
            DataGridCellInfo cellInfo = e.AddedCells.FirstOrDefault<DataGridCellInfo>();
            DependencyObject container = dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item);
            if (container == null)
                return;
            // The row index comes from the container, so it matches positions in Items. The column
            // is reported as a display index, matching what the other methods accept.
            Int32 rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(container);
            Int32 columnIndex = cellInfo.Column.DisplayIndex;
            ThrowEvent(Broker.GetIdFromObject(sender), "GridCellSelected", rowIndex, columnIndex);
        }
        /// <summary>
        /// Walks up from the element actually hit until it reaches a DataGridCell or a column
        /// header. A header click ends the search but raises nothing.
        /// </summary>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;
            DependencyObject d = (DependencyObject)e.OriginalSource;
            for (; d !=null && !(d is DataGridCell) && !(d is DataGridColumnHeader); d = GetParentObject(d))
            {
            }
            if(d == null)
                return;

            if (d is DataGridCell)
            {
                DataGridCell dataGridCell = d as DataGridCell;
                // A second walk, over visual parents only, finds the row that owns the cell.
                for (; d !=null && !(d is DataGridRow); d = VisualTreeHelper.GetParent(d))
                {
                }
                DataGridRow dataGridRow = d as DataGridRow;
                if (dataGridRow == null)
                    return;
                // The grid is taken from the row rather than from the sender, so a click inside a
                // nested grid reports that grid's id and its own row index.
                DataGrid rowDataGrid = ItemsControl.ItemsControlFromItemContainer(dataGridRow) as DataGrid;
                if (rowDataGrid == null)
                    return;
                Int32 rowIndex = rowDataGrid.ItemContainerGenerator.IndexFromContainer(dataGridRow);
                Int32 columnIndex = dataGridCell.Column.DisplayIndex;
                ThrowEvent(Broker.GetIdFromObject(rowDataGrid), "GridCellClicked", rowIndex, columnIndex);
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Reflection handles to non-public DataGrid methods are looked up once for the type; the
        /// public static wrappers call them on a given grid instance.
        /// </summary>
        static readonly MethodInfo miOnSelectedCellsChanged = typeof (DataGrid).GetMethod("OnSelectedCellsChanged", BindingFlags.NonPublic | BindingFlags.Instance, null,
                                                                                          new Type[] {typeof (SelectedCellsChangedEventArgs)}, null);
        public static void OnSelectedCellsChanged(DataGrid grid, SelectedCellsChangedEventArgs e)
        {
            miOnSelectedCellsChanged.Invoke(grid, new Object[]{e});
        }
        static readonly MethodInfo miMakeCellSelection = typeof (DataGrid).GetMethod("MakeCellSelection",BindingFlags.NonPublic | BindingFlags.Instance);
        public static void MakeCellSelection(DataGrid grid, DataGridCellInfo cellInfo)
        {
            miMakeCellSelection.Invoke(grid, new Object[]{cellInfo, true, false});
        }
        /// <summary>
        /// Content elements such as a Run inside a TextBlock are not Visuals and have no visual
        /// parent, so their logical parent is used instead.
        /// </summary>
        private static DependencyObject GetParentObject(DependencyObject d)
        {
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(d);
            return LogicalTreeHelper.GetParent(d);
        }
        /// <summary>
        /// When the row is not realized, the grid scrolls to it and reads the container again, then
        /// scrolls back to the selected row (row 0 when none is selected) and updates layout. For
        /// example, with row 250 off-screen and nothing selected, it scrolls to 250, takes the
        /// container, and returns to row 0.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, Int32 row, Int32 column)
        {
            DataGridRow dataGridRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if(dataGridRow == null) {
                Int32 index = dataGrid.SelectedIndex == -1 ? 0 : dataGrid.SelectedIndex;
                dataGrid.ScrollIntoView(dataGrid.Items[row]);
                dataGridRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(row);
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                dataGrid.UpdateLayout();
            }
            if(dataGridRow != null)
            {
                // Cells live in the row's DataGridCellsPresenter. If the row template has not
                // produced one yet, scrolling to the row and column is tried once more before
                // giving up.
                DataGridCellsPresenter visualChild = TreeHelper.GetVisualChild<DataGridCellsPresenter>(dataGridRow);
                DataGridColumn gridColumn = dataGrid.ColumnFromDisplayIndex(column);
                if(visualChild == null)
                {
                    dataGrid.ScrollIntoView(dataGrid.Items[row], gridColumn);
                    visualChild = TreeHelper.GetVisualChild<DataGridCellsPresenter>(dataGridRow);
                }
                if (visualChild == null)
                    return null;
                // The presenter's generator is indexed by position in Columns, not by display
                // order, so the display index is converted through the column object. If column 0
                // was dragged to display position 2, display 2 maps to Columns index 0.
                Int32 index = dataGrid.Columns.IndexOf(gridColumn);
                return visualChild.ItemContainerGenerator.ContainerFromIndex(index) as DataGridCell;
            }
            return null;
        }
        #endregion
    }
}
