using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using IWPFListView=RaltaRix.Adapters.DotNet.Interfaces.IWPFListView;
using Torrovio.Interop;
using System.Windows.Input;
using MouseButton = System.Windows.Input.MouseButton;
using static Translators.DotNet.Common.Utilities;
using System.Windows;
using TextHelper = RaltaRix.Translators.DotNet.WPF.Utilities.TextHelper;

namespace RaltaRix.Translators.DotNet.WPF
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Translator for controlling WPF ListView objects.
    /// </summary>
    public class WPFListViewTranslator : WPFItemsControlTranslator, IWPFListView
    {
        private const string ARG_NULL_EX_LOG_MSG = "ArgumentNullException: Failed to get ListView for object Id {0}";
        private const string NOT_IMPL_EX_LOG_MSG = "NotImplementedException: {0} is not currently supported";
        
        /// <summary>
        /// Public constructor for the WPFListViewTranslator.
        /// </summary>
        /// <param name="virtualBroker">CVirtualBroker</param>
        /// <param name="invokeManagementService">IInvokeManagementService</param>
        public WPFListViewTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines if the specified object is supported.
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>Returns true if the specified object is a WPF ListView, otherwise returns false.</returns>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o is System.Windows.Controls.ListView)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the type name of the interface for this object.
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>Returns the type name of the interface for this object.
        /// If the object is not supported returns an empty string.</returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFListView, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        /// <summary>
        /// Returns the type name for an object that can be used to create in instance of this object.
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>Returns the type name of an object that can be used to create in instance of this object.
        /// If the object is not supported returns an empty string.</returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.ListView, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }

        #region Events

        public event VirtualListViewEventDelegate ItemClicked
        {
            add { }
            remove { }
        }

        public event VirtualListViewEventDelegate ItemDoubleClicked
        {
            add { }
            remove { }
        }

        public event VirtualEventDelegate ItemsActivated
        {
            add { }
            remove { }
        }

        public event VirtualListViewEventDelegate ItemSelected
        {
            add { }
            remove { }
        }

        public event VirtualEventDelegate ListContentsChanged
        {
            add { }
            remove { }
        }

        #endregion

        #region IWPFListView methods

        /// <summary>
        /// Invokes the selected items of the WPF List. 
        /// </summary>
        /// <param name="o">URI</param>
        /// <returns>Returns true when it succeeds.</returns>
        public bool ActivateSelectedItems(ref ObjectUri o)
        {
            throw new NotImplementedException(string.Format(NOT_IMPL_EX_LOG_MSG, "ActivateSelectedItems"));
        }

        /// <summary>
        /// Clicks the specified index.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        public void ClickItem(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            EnsureVisible(ref o, index);

            ListViewItem item = lstView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            if (item != null)
            {
                MouseButtonEventArgs arg =
                    new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                arg.RoutedEvent = Control.MouseDownEvent;
                item.RaiseEvent(arg);
            }
        }

        /// <summary>
        /// Double clicks the item with the specified index.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        public void DoubleClickItem(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            EnsureVisible(ref o, index);
            
            ListViewItem item = lstView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            if(item != null)
            {
                MouseButtonEventArgs arg =
                    new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                arg.RoutedEvent = Control.MouseDoubleClickEvent;
                item.RaiseEvent(arg);
            }
        }

        /// <summary>
        /// Clicks the item with the specified index.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        /// <param name="columnIndex">ColumnIndex to click</param>
        public void ClickSubItem(ref ObjectUri o, int index, int columnIndex)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o");

            EnsureVisible(ref o, index);

            FrameworkElement element = null;
            if(GetSubItemElement(lstView, index, columnIndex, ref element))
            {
                if(element is CheckBox)
                {
                    CheckBox cb = element as CheckBox;
                    ReflectionHelper.ToggleButtonOnClick(cb);
                }
                else if (element is Button)
                {
                    Button b = element as Button;
                    ReflectionHelper.ButtonOnClick(b);
                }
                else
                {
                    MouseButtonEventArgs arg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                    arg.RoutedEvent = Control.MouseDownEvent;
                    element.RaiseEvent(arg);
                }
            }
        }

        /// <summary>
        /// Ensures that the item at the specified index is visible.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        public void EnsureVisible(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            ListBoxItem lbi = lstView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (lbi != null)
                lbi.BringIntoView();
            else
                lstView.ScrollIntoView(lstView.Items[index]);
        }

        /// <summary>
        /// Returns the column names of the WPF ListView.
        /// </summary>
        /// <param name="o">URI</param>
        /// <returns>Returns a string array of column names.</returns>
        public string[] GetColumns(ref ObjectUri o)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            GridView gv = lstView.View as GridView;

            // If we are not a GridView return an empty array
            if (gv == null)
                return new string[0];

            int length = gv.Columns.Count;
            string[] columnStr = new string[length];
            for (int i = 0; i < length; i++)
            {
                object headerObj = gv.Columns[i].Header;
                
                if( headerObj != null)
                    columnStr[i] = headerObj.ToString();
                else
                    columnStr[i] = string.Empty;
            }

            return columnStr;
        }

        /// <summary>
        /// Returns the number of items contained within the WPF ListView.
        /// </summary>
        /// <param name="o">URI</param>
        /// <returns>Returns the number of items in the WPF ListView.</returns>
        public int GetItemCount(ref ObjectUri o)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            return lstView.Items.Count;
        }

        /// <summary>
        /// Retrieves the item text at the specified index in the WPF ListView.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index in the WPF ListView</param>
        /// <returns>Returns a string containing the text of the item</returns>
        public string GetItemText(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            return GetCellText(lstView, index, 0);
        }

        /// <summary>
        /// Retrieves the sub item text at the specified index in the WPF ListView.
        /// Because this is WPF there is no concept of a sub item so we will return the text
        /// of every cell after the first.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index in the WPF ListView</param>
        /// <returns>
        /// Returns a string array containing the contents of the sub items.
        /// </returns>
        public string[] GetSubItemText(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            GridView gv = lstView.View as GridView;

            // If we are not a GridView return an empty array
            if (gv == null)
                return new string[0];

            int colCount = gv.Columns.Count;
            string[] subItemStr = new string[colCount - 1];
            for (int i = 1; i < colCount; i++)
            {
                subItemStr[i - 1] = GetCellText(lstView, index, i);
            }

            return subItemStr;
        }

        /// <summary>
        /// Returns the current view for the WPF ListView.
        /// </summary>
        /// <param name="o">URI</param>
        /// <returns>Returns a ListViewView</returns>
        public ListViewView GetView(ref ObjectUri o)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            if (lstView.View is System.Windows.Controls.GridView)
                return ListViewView.Details;
            
            // Currenlty WPF only supports two different views (Details view || Not Detail Views)
            return ListViewView.List;
        }

        /// <summary>
        /// Determines if the item at the specified is selected.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        /// <returns>Returns true if the item is selected, otherwise returns false.</returns>
        public bool IsItemSelected(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            object item = lstView.Items[index];
            ListViewItem lvi = lstView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;

            return lvi != null ? lvi.IsSelected : lstView.SelectedItems.Contains(item);
        }

        /// <summary>
        /// Determines if multiple items may be selected at a time
        /// </summary>
        /// <param name="o">URI</param>
        /// <returns>Returns true if multiple items may be selected, otherwise returns false.</returns>
        public bool IsMultiSelect(ref ObjectUri o)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            return lstView.SelectionMode != System.Windows.Controls.SelectionMode.Single;
        }

        /// <summary>
        /// Right clicks on the item at the specified index.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        public void RightClickItem(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            EnsureVisible(ref o, index);

            ListViewItem item = lstView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            if (item != null)
            {
                MouseButtonEventArgs arg =
                    new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Right);
                arg.RoutedEvent = Control.MouseDownEvent;
                item.RaiseEvent(arg);
            }
        }

        /// <summary>
        /// Sets the selection states of an item.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">Item index</param>
        /// <param name="value">True to select the item, False to deselect</param>
        public void SetSelected(ref ObjectUri o, int index, bool value)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            EnsureVisible(ref o, index);

            object item = lstView.Items.GetItemAt(index);
            ListViewItem listViewItem = lstView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;

            if(listViewItem != null)
                listViewItem.IsSelected = value;
        }

        /// <summary>
        /// Sets the current view for this WPF ListView.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="view">The desired view.</param>
        public void SetView(ref ObjectUri o, ListViewView view)
        {
            throw new NotImplementedException(string.Format(NOT_IMPL_EX_LOG_MSG, "SetView"));
        }
        
        /// <summary>
        /// Shows the context menu for a selected item.
        /// </summary>
        /// <param name="o">URI</param>
        /// <param name="index">The index of the item to shw the context menu for.</param>
        public void ShowItemContextMenu(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            ListViewItem item = GetListViewItemForIndex(index, lstView);
            if (item == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ShowItemContextMenu: Failed to get ListViewItem");
                return;
            }

            lstView.ScrollIntoView(item);

            Point p = item.PointToScreen(new Point(0, 0));
            Point pOffset = CalculateClickPoint(item);
            int xOffset = (int)pOffset.X;
            int yOffset = (int)pOffset.Y;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.ShowItemContextMenu: xOffset={0}, yOffset={1}", xOffset, yOffset);

            int clickX = (int)(p.X + xOffset);
            int clickY = (int)(p.Y + yOffset);
            System.Drawing.Point pMove = new System.Drawing.Point(clickX, clickY);
            System.Windows.Forms.Cursor.Position = pMove;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "WPFListViewTranslator.ShowItemContextMenu: Moved cursor to X={0}, Y={1}", clickX, clickY);
            MouseSimulator.ClickRightMouseButton(1);
        }

        /// <summary>
        /// Shows the context menu for this control. This method will use selected item
        /// to determine the context menu to show.
        /// </summary>
        /// <param name="o">URI</param>
        public override void ShowContextMenu(ref ObjectUri o)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            ShowItemContextMenu(ref o, lstView.SelectedIndex);
        }
        
        /// <summary>
        /// Attempts to click a ContextMenu item using a index.
        /// </summary>
        /// <remarks>
        /// Important!
        /// ListView may have ListViewItem specific ContextMenu or a ContextMenu associated with the ListView control.
        /// You must determine what type of ContextMenu you need to use to click the menu item. If this method returns false,
        /// it may be required to use the other ClickContextMenu method.
        /// </remarks>
        /// <param name="o">URI</param>
        /// <param name="index">The index of the ContextMenu item to click.</param>
        /// <returns>True if this succeeds, else false.</returns>
        public override bool ClickContextMenuByIndex(ref ObjectUri o, int index)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            ListViewItem item = GetListViewItemForIndex(lstView.SelectedIndex, lstView);
            if (item == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByIndex: Failed to get ListViewItem");
                return false;
            }

            ContextMenu cm = item.ContextMenu;
            if (cm == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByIndex: Failed to get ContextMenu for ListViewItem {0}", item);
                return false;
            }

            if (index >= cm.Items.Count)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByIndex: Item # {0} is greater than the max value of {1}", index, cm.Items.Count);

                // Close the menu so something doesn't get clicked in a weird state
                if (cm.IsOpen)
                    cm.IsOpen = false;

                return false;
            }

            object menuEntry = cm.Items.GetItemAt(index);
            FrameworkElement fxElement = menuEntry as FrameworkElement;
            if (fxElement == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByIndex: Item # {0} is not a FrameworkElement and can't be clicked. It's a {1}", index, menuEntry!=null?menuEntry.GetType().FullName:"<null>");

                // Close the menu so something doesn't get clicked in a weird state
                if (cm.IsOpen)
                    cm.IsOpen = false;
                
                return false;
            }

            Point p;
            try
            {
                p = fxElement.PointToScreen(new Point(0, 0));
            }
            catch (InvalidOperationException exc)
            {
                throw new InvalidOperationException("Ensure the automation waits long enough for the ContextMenu to appear before attempting to click an item on it.", exc);
            }
            Point pOffset = CalculateClickPoint(fxElement);
            int xOffset = (int)pOffset.X;
            int yOffset = (int)pOffset.Y;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.ClickContextMenuByIndex: xOffset={0}, yOffset={1}", xOffset, yOffset);

            int clickX = (int)(p.X + xOffset);
            int clickY = (int)(p.Y + yOffset);
            System.Drawing.Point pMove = new System.Drawing.Point(clickX, clickY);
            System.Windows.Forms.Cursor.Position = pMove;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "WPFListViewTranslator.ClickContextMenuByIndex: Moved cursor to X={0}, Y={1}", clickX, clickY);
            MouseSimulator.ClickLeftMouseButton(1);
            return true;
        }
        
        /// <summary>
        /// Attempts to click a ContextMenu item using the item text.
        /// </summary>
        /// <remarks>
        /// Important!
        /// ListView may have ListViewItem specific ContextMenu or a ContextMenu associated with the ListView control.
        /// You must determine what type of ContextMenu you need to use to click the menu item. If this method returns false,
        /// it may be required to use the other ClickContextMenu method.
        /// </remarks>
        /// <param name="o">URI</param>
        /// <param name="text">The text of the item to click.</param>
        /// <returns>True if this succeeds, else false.</returns>
        public override bool ClickContextMenuByText(ref ObjectUri o, string text)
        {
            System.Windows.Controls.ListView lstView = GetUIElement<System.Windows.Controls.ListView>(o);

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o", string.Format(ARG_NULL_EX_LOG_MSG, o.Id));

            ListViewItem item = GetListViewItemForIndex(lstView.SelectedIndex, lstView);
            if (item == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByText: Failed to get ListViewItem");
                return false;
            }

            ContextMenu cm = item.ContextMenu;
            if (cm == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByText: Failed to get ContextMenu for ListViewItem {0}", item);
                return false;
            }

            foreach (object menuEntry in cm.Items)
            {
                MenuItem mi = menuEntry as MenuItem;
                if (mi == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.ClickContextMenuByText: Skipping non-MenuItem type: {0}", menuEntry!=null?menuEntry.GetType().FullName:"<null>");
                    continue;
                }

                string itemText = TextHelper.GetPrimaryTextFromItem(cm, mi);
                if (itemText != null && itemText.Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    Point p;
                    try
                    {
                        p = mi.PointToScreen(new Point(0, 0));
                    }
                    catch (InvalidOperationException exc)
                    {
                        throw new InvalidOperationException("Ensure the automation waits long enough for the ContextMenu to appear before attempting to click an item on it.", exc);
                    }
                    Point pOffset = CalculateClickPoint(mi);
                    int xOffset = (int)pOffset.X;
                    int yOffset = (int)pOffset.Y;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.ClickContextMenuByText: xOffset={0}, yOffset={1}", xOffset, yOffset);

                    int clickX = (int)(p.X + xOffset);
                    int clickY = (int)(p.Y + yOffset);
                    System.Drawing.Point pMove = new System.Drawing.Point(clickX, clickY);
                    System.Windows.Forms.Cursor.Position = pMove;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "WPFListViewTranslator.ClickContextMenuByText: Moved cursor to X={0}, Y={1}", clickX, clickY);
                    MouseSimulator.ClickLeftMouseButton(1);

                    return true;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.ClickContextMenuByText: Skipping MenuItem with text [{0}]", itemText ?? "<null>" );
                }
            }

            if (cm.IsOpen)
                cm.IsOpen = false;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.ClickContextMenuByText: Failed to get MenuItem with Text [{0}]. ContextMenu has {1} Items.", text, cm.Items.Count);
            return false;
        }
        
        #endregion

        #region Event handling

        /// <summary>
        /// Setup event subscriptions
        /// </summary>
        /// <param name="o">The WPF ListView object whose events to subscribe to.</param>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            System.Windows.Controls.ListView lstView = o as System.Windows.Controls.ListView;

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o");
            
            lstView.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Unsubscribe to event subscriptions
        /// </summary>
        /// <param name="o">The WPF ListView object whose events to unsubscribe from.</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            System.Windows.Controls.ListView lstView = o as System.Windows.Controls.ListView;

            // This should never happen, we always expect a valid ListView at this stage.
            if (lstView == null)
                throw new ArgumentNullException("o");

            lstView.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Used for handling WPF SelectionChanged events.
        /// </summary>
        /// <param name="sender">WPF ListView</param>
        /// <param name="e">Event arguments</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Supports(e.OriginalSource))
                ThrowEvent(Broker.GetIdFromObject(sender), "SelectedIndexChanged");
        }
        
        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the text associated with the specified row and column. 
        /// Column 0 is the primary column.
        /// </summary>
        /// <param name="lstView">ListView to search</param>
        /// <param name="row">The desired row</param>
        /// <param name="column">The desired column</param>
        /// <returns>Returns a string</returns>
        private string GetCellText(System.Windows.Controls.ListView lstView, int row, int column)
        {
            // Call ScrollIntoView to ensure WPF render the item
            // Without this call we get null items back from GetCellText because
            // WPF hasn't generated the visuals yet
            lstView.ScrollIntoView(lstView.Items[row]);

            ListViewItem listViewItem = lstView.ItemContainerGenerator.ContainerFromIndex(row) as ListViewItem;
            if (listViewItem == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetCellText: Failed to get ListViewItem at row #{0} of {1}", row, lstView);
                return string.Empty;
            }

            // If this is a GridView, use GetCellTextForGridView
            GridView gridView = lstView.View as GridView;
            if (gridView != null)
                return GetCellTextForGridView(gridView, listViewItem, row, column);

            return GetCellTextForListView(lstView, listViewItem, row);
        }

        /// <summary>
        /// Gets the cell text for a cell with a GridView.
        /// </summary>
        /// <param name="view">GridView to search</param>
        /// <param name="item">The ListViewItem containing the cell.</param>
        /// <param name="row">The cell row</param>
        /// <param name="column">The cell column</param>
        /// <returns>Returns the cell text as a string</returns>
        private string GetCellTextForGridView(GridView view, ListViewItem item, int row, int column)
        {
            string sb = string.Empty;
            GridViewColumn gvCol = view.Columns[column];
            GridViewRowPresenter gvRow = TreeHelper.GetVisualChild<GridViewRowPresenter>(item);
            if(gvRow != null)
            {
                if (gvCol.CellTemplate == null)
                {
                    TextBlock textBlock = VisualTreeHelper.GetChild(gvRow, column) as TextBlock;
                    if (textBlock != null)
                        sb = textBlock.Text;
                }
                else
                {
                    FrameworkElement fm = VisualTreeHelper.GetChild(gvRow, column) as FrameworkElement;
                    IEnumerable<TextBlock> myElements = TreeHelper.GetVisualDescendants<TextBlock>(fm);

                    //We need to get the last element of the TextBlocks
                    //Because our first TextBlock could be an Image
                    TextBlock txtBlk = null;
                    txtBlk = myElements.LastOrDefault<TextBlock>();

                    if(txtBlk != null)
                        sb = txtBlk.Text;
                }
            }

            return sb;
        }

        /// <summary>
        /// Gets the cell text for a cell with a ListView.
        /// </summary>
        /// <param name="lstView">The parent WPF ListView.</param>
        /// <param name="item">The ListViewItem containing the cell.</param>
        /// <param name="row">The cell row</param>
        /// <returns>Returns the cell text as a string</returns>
        private string GetCellTextForListView(System.Windows.Controls.ListView lstView, ListViewItem item, int row)
        {
            string sb = string.Empty;
            IEnumerable<TextBlock> myElements = TreeHelper.GetVisualDescendants<TextBlock>(item);

            //We need to get the last element of the TextBlocks
            //Because our first TextBlock could be an Image
            TextBlock txtBlk = null;
            txtBlk = myElements.LastOrDefault<TextBlock>();

            if(txtBlk != null)
                sb = txtBlk.Text;

            return sb;
        }

        /// <summary>
        /// Gets the sub item element as specified in by the index and column index parameters.
        /// </summary>
        /// <param name="lstView">The WPF ListView containing the sub item.</param>
        /// <param name="index">The zero bases index of the item.</param>
        /// <param name="columnIndex">The zero based index of the column of the item.</param>
        /// <param name="fxElement">The FrameworkElement in the sub item.</param>
        /// <returns>Returns true on success. Returns false on failure.</returns>
        private bool GetSubItemElement(System.Windows.Controls.ListView lstView, int index, int columnIndex, ref FrameworkElement fxElement)
        {
            ListViewItem listViewItem = lstView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            if (listViewItem == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetSubItemElement: Failed to get ListViewItem at index {0} in {1}", index, lstView);
                return false;
            }

            GridViewRowPresenter gridViewRowPresenter = TreeHelper.GetVisualChild<GridViewRowPresenter>(listViewItem);
            if (gridViewRowPresenter == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetSubItemElement: Failed to get a row presenter from {0}", listViewItem);
                return false;
            }

            ContentPresenter contentPresenter = VisualTreeHelper.GetChild(gridViewRowPresenter, columnIndex) as ContentPresenter;
            if (contentPresenter == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetSubItemElement: Failed to get a content presenter at index {0} of {1}", columnIndex, gridViewRowPresenter);
                return false;
            }

            fxElement = TreeHelper.GetVisualChild<FrameworkElement>(contentPresenter);
            if (fxElement == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetSubItemElement: Failed to get a FrameworkElement from {0}", contentPresenter);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the ListViewItem at the given index in the given ListView.
        /// </summary>
        /// <param name="itemIndex">The zero-based index of the desired ListViewItem to get.</param>
        /// <param name="lstView">The WPF ListView to search.</param>
        /// <returns>Returns the ListViewItem instance or null if we failed to retrieve it.</returns>
        private ListViewItem GetListViewItemForIndex(int itemIndex, System.Windows.Controls.ListView lstView)
        {
            if (itemIndex == -1)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetListViewItemForIndex: No Item selected in ListView {0}", lstView);
                return null;
            }

            ListViewItem item = lstView.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListViewItem;
            if (item == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFListViewTranslator.GetListViewItemForIndex: Failed to get ListViewItem for index {0} on ListView {1}", itemIndex, lstView);
                return null;
            }

            return item;
        }

        private Point CalculateClickPoint(FrameworkElement element)
        {
            Point p = new Point(0, 0);

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFListViewTranslator.CalculateClickPoint: FrameworkElement ActualWidth={0}, ActualHeight={1}", element.ActualWidth, element.ActualHeight);
            
            #region X-Axis

            double x = element.ActualWidth / 2; 
            if (x < 1)
            {
                p.X = 1;
            }
            else if (x > 25)
            {
                p.X = 25;
            }
            else
            {
                p.X = x;
            }
            #endregion

            #region Y-Axis

            double y = element.ActualHeight / 2; 
            if (y < 1)
            {
                p.Y = 1;
            }
            else if (y > 25)
            {
                p.Y = 25;
            }
            else
            {
                p.Y = y;
            }
            #endregion
            
            return p;
        }

        #endregion
    }
}
