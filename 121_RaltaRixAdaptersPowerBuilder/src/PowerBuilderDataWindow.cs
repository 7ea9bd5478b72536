/*
 * Wraps a PowerBuilder DataWindow hosted in another process as a data-grid target, forwarding
 * every read, click, selection and edit to the broker through two IPC proxies created in
 * Initialize. One proxy carries the PowerBuilder-specific operations (Describe, Modify, display
 * lookups, buttons) and the other the standard data-grid operations (cell clicks, cell values,
 * selection, events). Almost every member depends on Initialize having run first, and each call
 * passes mObjectId by reference to name the DataWindow on the broker side. Child column targets
 * are populated on demand through InitializeChildren, and Value reads them back to build a cached
 * XML snapshot of the visible page. Grid events are relayed by holding a broker subscription only
 * while at least one local handler is registered.
 */
namespace RaltaRix.Adapters.PowerBuilder
{
    using System;
    using System.Collections;
    using System.Collections.Generic;    
    using System.ComponentModel;
    using System.Data;
    using System.Text;
    using System.Xml;
    using RaltaRix;
    using RaltaRix.Adapters.DataGrid;
    using RaltaRix.Adapters.Targets;
    using RaltaRix.DotNetControls;
    using Diagnostics;
    using RaltaRix.Virtual.Interfaces;
    using DataGridCell = RaltaRix.DotNetControls.DataGridCell;
    using Virtual;
    using Torrovio.Remoting;
    using PowerBuilder.Interfaces;
    using Windows;
    using Design;

    /// <summary>
    /// Implements both the generic data-grid target contract and the PowerBuilder grid target
    /// contract, so callers may use either set of operations on the same instance.
    /// </summary>
    [Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderDataGridDesigner,RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class PowerBuilderDataWindow : VirtualControlContainer, IDataGridTarget, IVirtualPowerBuilderGridTarget
    {        
        /// <summary>
        /// Each of these static objects is a key into the base class's event-handler store, one per
        /// relayed grid event; they are shared by all instances because they only identify the kind
        /// of event, while the handlers themselves are stored per instance.
        /// </summary>
        protected static readonly object DataGridCellClickedObject = new object();

        protected static readonly object DataGridCellClickingObject = new object();

        protected static readonly object DataGridCellDoubleClickedObject = new object();

        protected static readonly object DataGridCellDoubleClickingObject = new object();

        protected static readonly object DataGridCellRightClickedObject = new object();

        protected static readonly object DataGridCellRightClickingObject = new object();

        protected static readonly object DataGridCellRightDoubleClickedObject = new object();

        protected static readonly object DataGridCellRightDoubleClickingObject = new object();

        protected static readonly object DataGridSelectionChangedObject = new object();

        protected static readonly object DataGridCellValueChangedObject = new object();

        public PowerBuilderDataWindow()
            : base()
        {
        }

        #region IVirtualPowerBuilderGridTarget Members

#pragma warning disable 
        /// <summary>
        /// PowerBuilder-specific proxy; it stays null until Initialize runs, so any member that
        /// uses it throws NullReferenceException if called earlier.
        /// </summary>
        private IVirtualPowerBuilderGrid mVirtualPbGrid;
#pragma warning restore 
        /// <summary>
        /// Standard data-grid proxy built from the same URI as mVirtualPbGrid; the click, cell
        /// value, selection and event members go through it.
        /// </summary>
        private IVirtualDataGrid mVirtualDataGrid;
        /// <summary>
        /// Broker-side identifier of this DataWindow, set in Initialize from mUri.ObjectId and
        /// passed by reference to every proxy call.
        /// </summary>
        protected ObjectUri mObjectId;
        
        private ITargetFactory mFactory;
        private ITranslatorData mTranslatorData;
        private Version mVersion;
        /// <summary>
        /// Cached XML produced by Value; it is rebuilt only when no table has been built yet or
        /// mTableDataDirty is true.
        /// </summary>
        private string mTableData;
        private enum SetSelectedIndexRequest { Value, Expression };

        public Version Version
        {
            get { return mVersion; }
            set { mVersion = value; }
        }

        public ITargetFactory Factory
        {
            get { return mFactory; }
            set { mFactory = value; }
        }

        public ITranslatorData TranslatorData
        {
            get { return mTranslatorData; }
            set { mTranslatorData = value; }
        }
      
        public string TypeString
        {
            get
            {
                // Identifies the control to the broker by its window handle rather than by
                // mObjectId, widening the handle to an unsigned 64-bit value; with no broker the
                // type is reported as an empty string.
                if (mBroker != null)
                {
                    var id = new ObjectUri((UInt64)this.Handle.ToInt64());
                    return mBroker.GetTypeString(ref id);
                }
                else
                    return string.Empty;
            }
        }

        public override IList<ITarget> VirtualTargets
        {
            get
            {
                // Children are requested from the broker only when the base list is null or empty,
                // so later reads after a successful population make no extra call.
                if (base.VirtualTargets == null || base.VirtualTargets.Count == 0)
                {
                    mVirtualPbGrid.InitializeChildren(ref mObjectId);
                }

                return base.VirtualTargets;
            }
        }

        public override ICollection GetTargets(IControl control)
        {
            // Unlike VirtualTargets, this asks the broker to initialize children on every call,
            // not only when the list is empty, before delegating to the base.
            mVirtualPbGrid.InitializeChildren(ref mObjectId);
            return base.GetTargets(control);
        }

        public override void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, GenericEventsSupport childControlGenericEventsSupport = GenericEventsSupport.Virtual)
        {             
            // Runs before the proxies are created, because the lines below build them from mUri
            // and mContainerHelper.
            base.Initialize(hwnd, broker, brokerInvokeManager, childControlGenericEventsSupport);
            // Copies the object id out of mUri into a field so it can be passed by reference to
            // the proxy calls.
            mObjectId = new ObjectUri(mUri.ObjectId);
            
            // The PowerBuilder-specific interface
            mVirtualPbGrid = RaltaRixIPCProxy.CreateProxy<IVirtualPowerBuilderGrid>(mUri, mContainerHelper.InvokeManager, true, false);
            // Both creations throw when the broker does not offer the interface, so an instance
            // that finished Initialize always holds two non-null proxies.
            if (mVirtualPbGrid == null) { throw new Exception("Virtual grid interface not implemented by broker"); }
            
            // The standard DataGrid interface
            mVirtualDataGrid = RaltaRixIPCProxy.CreateProxy<IVirtualDataGrid>(mUri, mContainerHelper.InvokeManager, true, false);
            if (mVirtualDataGrid == null) { throw new Exception("Virtual DataGrid interface not implemented by broker"); }
        }
     
        public override void InitializeGenericEvents() 
        {
            base.InitializeGenericEvents();
            // Makes the same child-initialization request as VirtualTargets and GetTargets, after
            // the base generic events are set up.
            mVirtualPbGrid.InitializeChildren(ref mObjectId);
        }
        
        #endregion IVirtualPowerBuilderGridTarget Members

        #region IDataGridTarget Members

        /// <summary>
        /// Asks the DataWindow for the first row on its visible page through Describe and parses
        /// the returned string as an integer; if the call or the parse fails, a warning is traced
        /// and 1 is used instead.
        /// </summary>
        protected int FirstRowOnPage
        {
            get 
            {
                try
                {
                    var pageStart = mVirtualPbGrid.Describe(ref mObjectId, "DataWindow.FirstRowOnPage");
                    return Convert.ToInt32(pageStart);
                }
                catch(Exception ex)
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.Adapter, this, 
                        string.Format("DataGridTarget.FirstRowOnPage Error:{0}", ex.Message));
                }

                return 1; 
            }
        }

        /// <summary>
        /// Same Describe approach for the last visible row; on failure it falls back to RowCount,
        /// which is another broker call outside this try block, so an exception from it reaches the
        /// caller.
        /// </summary>
        protected int LastRowOnPage
        {
            get 
            {                
                try
                {
                    var pageStart = mVirtualPbGrid.Describe(ref mObjectId, "DataWindow.LastRowOnPage");
                    return Convert.ToInt32(pageStart);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.Adapter, this,
                        string.Format("DataGridTarget.LastRowOnPage Error:{0}", ex.Message));
                }

                return this.RowCount; 
            }
        }

        /// <summary>
        /// Starts true so that the first read of Value always builds the table; it is cleared once
        /// a table has been written.
        /// </summary>
        private bool mTableDataDirty = true;
        public override string Value
        {
            get 
            {
                // While a table exists and the flag is false, the cached string is returned
                // without any broker call.
                if (mTableData == null || mTableDataDirty)
                {
                    StringBuilder tableDataBuilder = new StringBuilder();

                    // Produces <table><rows><row><cell
                    // name="column">text</cell>…</row>…</rows></table>, one row element per row
                    // from FirstRowOnPage through LastRowOnPage inclusive; for example, a page
                    // spanning rows 3 to 5 with two columns gives three row elements of two cells
                    // each.
                    var xml = XmlWriter.Create(tableDataBuilder);
                    try
                    {
                        xml.WriteStartDocument();
                        xml.WriteStartElement("table");

                        try
                        {
                            // Reading VirtualTargets may trigger InitializeChildren on the broker
                            // when the child list is still empty.
                            if (this.VirtualTargets != null)
                            {
                                var columnTargets = new List<ColumnTarget>();
                                // Every virtual target is cast to DataGridChildTarget; only the
                                // ColumnTarget ones become columns, in list order, which fixes the
                                // order of cells within each row.
                                foreach (DataGridChildTarget target in VirtualTargets)
                                {
                                    if (target is ColumnTarget)
                                    {
                                        columnTargets.Add((ColumnTarget)target);
                                    }
                                }

                                int colCount = columnTargets.Count;
                                // rowCount holds the last row number on the page, not a count; the
                                // loop below runs from the first page row up to and including it.
                                int rowCount = this.LastRowOnPage;
                                string[] colNames = new string[colCount];
                                for (int i = 0; i < colCount; i++)
                                {
                                    colNames[i] = columnTargets[i].Name;
                                }

                                xml.WriteStartElement("rows");
                                for (int i = this.FirstRowOnPage; i <= rowCount; i++)
                                {
                                    xml.WriteStartElement("row");
                                    for (int j = 0; j < colCount; j++)
                                    {
                                        xml.WriteStartElement("cell");
                                        string cellValue;
                                        try
                                        {
                                            // The row number i is passed to GetValue as is, so
                                            // cells use the same row numbering that FirstRowOnPage
                                            // and LastRowOnPage return.
                                            cellValue = columnTargets[j].GetValue(i);
                                        }
                                        catch (Exception ex1)
                                        {
                                            Diagnostic.TraceError(
                                                $"Error getting row value. col={j}, row={i}, colCount={colCount}, rowCount={rowCount}, type={columnTargets[j].GetType().Name}, name={columnTargets[j].Name}, id={columnTargets[j].ColumnID}");
                                            Diagnostic.TraceError(
                                                $"DataGridTarget.get_Value {ex1.GetType()}, {ex1.Message}");
                                            // A failing cell is traced with its coordinates and
                                            // written as a fixed marker text, so one bad cell does
                                            // not stop the rest of the table.
                                            cellValue = "[EXCEPTION]";
                                        }
                                        xml.WriteAttributeString("name", colNames[j]);
                                        xml.WriteString(cellValue);
                                        xml.WriteEndElement();
                                    }
                                    xml.WriteEndElement();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure while collecting rows is published, and the
                            // partial table is still closed and cached below.
                            Diagnostic.PublishException(ex);
                        }
                        
                        // This and WriteEndDocument together close every element still open,
                        // whichever point the loop reached, so the cached text is well-formed XML
                        // even after an exception partway.
                        xml.WriteEndElement();
                        xml.WriteEndDocument();
                        xml.Close();

                        this.mTableData = tableDataBuilder.ToString();
                        // From here on, reads of Value return this cached text instead of querying
                        // the broker.
                        mTableDataDirty = false;
                    }
                    finally
                    {
                        // On the normal path the writer was already closed above; Dispose here
                        // also releases it when building throws before Close is reached.
                        if (xml != null)
                            xml.Dispose();
                    }
                }
                
                return this.mTableData;
            }
        }

        public string VBControlName
        {
            get 
            { 
                // The control name is fetched from the broker on every read; Name returns it, so
                // the name is never held locally.
                return mVirtualPbGrid.GetControlName(ref mObjectId); 
            }
        }

        public override string Name
        {
            get { return this.VBControlName; }
        }

        public string Describe(string expr)
        {
            // Sends the DataWindow expression unchanged and returns the broker's string result;
            // FirstRowOnPage and LastRowOnPage use the same proxy call.
            return mVirtualPbGrid.Describe(ref mObjectId, expr);
        }

        public string DescribeData(int column)
        {
            // Shorthand for DataWindowDescribe with the fixed "datawindow.data" expression for the
            // given column.
            return this.DataWindowDescribe(column, "datawindow.data");
        }

        public void Modify(string expr)
        {
            // Passes the modification expression unchanged to the PowerBuilder proxy; no result is
            // returned.
            mVirtualPbGrid.Modify(ref mObjectId, expr);
        }

        public int RowCount
        {
            // RowCount and ColumnCount go to the broker on every read rather than being cached.
            get { return mVirtualPbGrid.GetRowCount(ref mObjectId); }
        }

        public int ColumnCount
        {
            get { return mVirtualPbGrid.GetColumnCount(ref mObjectId); }
        }

        /// <summary>
        /// Virtual, so a subclass can change how the selected row is found; here it uses the
        /// standard data-grid proxy rather than the PowerBuilder one.
        /// </summary>
        public virtual int SelectedRow
        {
            get { return mVirtualDataGrid.GetSelectedRow(ref mObjectId); }
        }

        #endregion IDataGridTarget Members

        #region IDataGridTarget Members

        DataGridCell IDataGridTarget.SelectedCell
        {
            get { throw new NotImplementedException(); }
        }

        public DataTable SelectedCells
        {
            get { throw new NotImplementedException(); }
        }

        public DataTable SelectedRows
        {
            get { throw new NotImplementedException(); }
        }

        public bool MultiSelect
        {
            get { throw new NotImplementedException(); }
        }

        #endregion IDataGridTarget Members

        #region Standard DataGrid Interface

        public void ClickCell(int row, string columnName)
        {
            // The column-name and column-index overloads map to separate broker calls; row and
            // column arguments are passed through without any conversion.
            mVirtualDataGrid.ClickCellByColumnName(ref mObjectId, row, columnName);
        }

        public void ClickCell(int row, int column)
        {
            mVirtualDataGrid.ClickCell(ref mObjectId, row, column);
        }

        public void ClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        public void ClickRow(int row)
        {
            mVirtualDataGrid.ClickRow(ref mObjectId, row);
        }

        public void DoubleClickCell(int row, string columnName)
        {
            mVirtualDataGrid.DoubleClickCellByColumnName(ref mObjectId, row, columnName);
        }

        public void DoubleClickCell(int row, int column)
        {
            mVirtualDataGrid.DoubleClickCell(ref mObjectId, row, column);
        }

        public void DoubleClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        public void DoubleClickRow(int row)
        {
            mVirtualDataGrid.ClickRow(ref mObjectId, row);        // No DbClk Row available in PB        
        }

        public string GetCellValue(int row, string columnName, out string reason)
        {
            reason = "Sucess";
            return mVirtualDataGrid.GetCellValueByColumnName(ref mObjectId, row, columnName);
        }

        public string GetCellValue(int row, int column)
        {
            return mVirtualDataGrid.GetCellValue(ref mObjectId, row, column);
        }

        #endregion Standard DataGrid Interface

        #region Dw Specific Operations

        public string GetDisplayValue(int row, int column)
        {
            // Goes through the PowerBuilder proxy's LookupDisplayValue, whereas GetCellValue reads
            // through the standard data-grid proxy.
            return mVirtualPbGrid.LookupDisplayValue(ref mObjectId, row, column);
        }

        public int GetCount(int iColumn)
        {
            return mVirtualPbGrid.GetCount(ref mObjectId, iColumn);           
        }

        public int GetSelectedIndex(int iColumn)
        {
            return mVirtualPbGrid.GetSelectedIndex(ref mObjectId, iColumn);         
        }

        public void SetSelectedIndex(int iColumn, int iValue)
        {
            mVirtualPbGrid.SetSelectedIndex(ref mObjectId, iColumn, iValue);
        }

        public int SetSelectedIndex(int nColumn, string strSearchValue)
        {
            // The by-value overload and SetSelectedIndexByExpression return the broker's int
            // result; the by-index overload returns nothing.
            return mVirtualPbGrid.SetSelectedIndexByValue(ref mObjectId, nColumn, strSearchValue);
        }

        public int SetSelectedIndexByExpression(int nColumn, string strExpression)
        {
            return mVirtualPbGrid.SetSelectedIndexByExpression(ref mObjectId, nColumn, strExpression);
        }

        public string DataWindowDescribe(int nColumn, string expr)
        {
            // Column-scoped describe on the PowerBuilder proxy; DescribeData is built on it.
            return mVirtualPbGrid.DescribeData(ref mObjectId, nColumn, expr);
        }

        #endregion Dw Specific Operations

        public void RightClickCell(int row, string columnName)
        {
            mVirtualDataGrid.RightClickCellByColumnName(ref mObjectId, row, columnName);
        }

        public void RightClickCell(int row, int column)
        {
            mVirtualDataGrid.RightClickCell(ref mObjectId, row, column);
        }

        public void RightClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        public void RightClickRow(int row)
        {
            mVirtualDataGrid.RightClickRow(ref mObjectId, row);
        }

        public void RightDoubleClickCell(int row, string columnName)
        {
            mVirtualDataGrid.RightDoubleClickCellByColumnName(ref mObjectId, row, columnName);
        }

        public void RightDoubleClickCell(int row, int column)
        {
            mVirtualDataGrid.RightDoubleClickCell(ref mObjectId, row, column);
        }

        public void RightDoubleClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        public void RightDoubleClickRow(int row)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectCell(int row, int column)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectCell(int row, string columnName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectCell(DataGridCell cell)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectCells(System.Data.DataTable cells)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectRow(int row)
        {
            // Row selection goes through the standard data-grid proxy, like the click methods.
            mVirtualDataGrid.SelectRow(ref mObjectId, row);
        }

        public void SelectRowByText(string columnName, string searchValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SelectRows(string rows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetCellValue(int row, string columnName, string value)
        {
            mVirtualDataGrid.SetCellValueByColumnName(ref mObjectId, row, columnName, value);
        }

        /// <summary>
        /// The reason-returning wrappers turn any exception from the underlying call into a false
        /// result with the exception message in reason; on success reason keeps "Success" and true
        /// is returned.
        /// </summary>
        public bool SelectRowByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            reason = "Success";
            try
            {
                // With no out argument this resolves to the two-parameter overload, not to this
                // method.
                SelectRowByText(columnName, searchValue);
                result = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            return result;
        }

        public bool ClickCellByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            reason = "Success";
            try
            {
                this.ClickCellByText(columnName, searchValue);
                result = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            return result;
        }

        public bool DoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            reason = "Success";
            try
            {
                this.DoubleClickCellByText(columnName, searchValue);
                result = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            return result;
        }

        public bool RightClickCellByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            reason = "Success";
            try
            {
                this.RightClickCellByText(columnName, searchValue);
                result = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            return result;
        }

        public bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            bool result = false;
            reason = "Success";
            try
            {
                this.RightDoubleClickCellByText(columnName, searchValue);
                result = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            return result;
        }

        public void SetCellValue(int row, int column, string value)
        {
            mVirtualDataGrid.SetCellValue(ref mObjectId, row, column, value);
        }

        public void SetCellValue(int row, int column, string value, int length)
        {
            mVirtualDataGrid.SetCellValue(ref mObjectId, row, column, value);
        }

        public string GetCellValue(int row, int column, int length)
        {
            return this.GetCellValue(row, column);
        }

        public string[] GetColumnNames()
        {
            throw new NotImplementedException();
        }

        #region DataWindow Specific Functions

        public void PerformButtonClick(string name)
        {
            // Buttons are addressed by name; PerformButtonClickInRow adds a row for buttons that
            // appear in each row.
            mVirtualPbGrid.PerformButtonClick(ref mObjectId, name);
        }

        public void PerformButtonClickInRow(int row, string name)
        {
            mVirtualPbGrid.PerformButtonClickInRow(ref mObjectId, row, name);
        }

        public void HighlightCell(int row, int col)
        {
            // Row and column are passed straight to the PowerBuilder proxy.
            mVirtualPbGrid.HighlightCell(ref mObjectId, row, col);
        }

        #endregion

        #region Dw Events

        public event DataGridTargetEventHandler CellClicked
        {
            add
            {
                // The broker event is subscribed only when the first local handler is added, so
                // the broker holds one subscription per event kind however many handlers are
                // registered.
                if (!IsEventHandlerRegister(DataGridCellClickedObject))
                    mVirtualDataGrid.CellClicked += CellClickedEventHandler;
                // The handler is stored after the check, so the check sees the state before this
                // handler was added.
                this.AddEventHandler(DataGridCellClickedObject, value);
            }
            remove
            {
                // Removal comes before the check so that removing the last handler is seen as no
                // handlers left and the broker subscription is dropped.
                this.RemoveEventHandler(DataGridCellClickedObject, value);
                if (!IsEventHandlerRegister(DataGridCellClickedObject))
                    mVirtualDataGrid.CellClicked -= CellClickedEventHandler;
            }
        }

        /// <summary>
        /// Wraps the broker callback's row, column, column name and cell text in DataGridEventArgs
        /// and raises them to every handler stored under the key; it always returns false to the
        /// broker.
        /// </summary>
        private bool CellClickedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellClickedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellClicking
        {
            add
            {
                // Same relay pattern as CellClicked, keyed by DataGridCellClickingObject.
                if (!IsEventHandlerRegister(DataGridCellClickingObject))
                    mVirtualDataGrid.CellClicking += CellClickingEventHandler;
                this.AddEventHandler(DataGridCellClickingObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellClickingObject, value);
                if (!IsEventHandlerRegister(DataGridCellClickingObject))
                    mVirtualDataGrid.CellClicking -= CellClickingEventHandler;
            }
        }

        private bool CellClickingEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellClickingObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellDoubleClicked
        {
            add
            {
                // Same relay pattern as CellClicked, keyed by DataGridCellDoubleClickedObject.
                if (!IsEventHandlerRegister(DataGridCellDoubleClickedObject))
                    mVirtualDataGrid.CellDoubleClicked += CellDoubleClickedEventHandler;
                this.AddEventHandler(DataGridCellDoubleClickedObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellDoubleClickedObject, value);
                if (!IsEventHandlerRegister(DataGridCellDoubleClickedObject))
                    mVirtualDataGrid.CellDoubleClicked -= CellDoubleClickedEventHandler;
            }
        }

        private bool CellDoubleClickedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellDoubleClickedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellDoubleClicking
        {
            add
            {
                if (!IsEventHandlerRegister(DataGridCellDoubleClickingObject))
                    mVirtualDataGrid.CellDoubleClicking += CellDoubleClickingEventHandler;
                this.AddEventHandler(DataGridCellDoubleClickingObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellDoubleClickingObject, value);
                if (!IsEventHandlerRegister(DataGridCellDoubleClickingObject))
                    mVirtualDataGrid.CellDoubleClicking -= CellDoubleClickingEventHandler;
            }
        }

        private bool CellDoubleClickingEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellDoubleClickingObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellRightClicked
        {
            add
            {
                // Same relay pattern, for right clicks keyed by DataGridCellRightClickedObject.
                if (!IsEventHandlerRegister(DataGridCellRightClickedObject))
                    mVirtualDataGrid.CellRightClicked += CellRightClickedEventHandler;
                this.AddEventHandler(DataGridCellRightClickedObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellRightClickedObject, value);
                if (!IsEventHandlerRegister(DataGridCellRightClickedObject))
                    mVirtualDataGrid.CellRightClicked -= CellRightClickedEventHandler;
            }
        }

        private bool CellRightClickedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellRightClickedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellRightClicking
        {
            add
            {
                if (!IsEventHandlerRegister(DataGridCellRightClickingObject))
                    mVirtualDataGrid.CellRightClicking += CellRightClickingEventHandler;
                this.AddEventHandler(DataGridCellRightClickingObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellRightClickingObject, value);
                if (!IsEventHandlerRegister(DataGridCellRightClickingObject))
                    mVirtualDataGrid.CellRightClicking -= CellRightClickingEventHandler;
            }
        }

        private bool CellRightClickingEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellRightClickingObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellRightDoubleClicked
        {
            add
            {
                if (!IsEventHandlerRegister(DataGridCellRightDoubleClickedObject))
                    mVirtualDataGrid.CellRightDoubleClicked += CellRightDoubleClickedEventHandler;
                this.AddEventHandler(DataGridCellRightDoubleClickedObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellRightDoubleClickedObject, value);
                if (!IsEventHandlerRegister(DataGridCellRightDoubleClickedObject))
                    mVirtualDataGrid.CellRightDoubleClicked -= CellRightDoubleClickedEventHandler;
            }
        }

        private bool CellRightDoubleClickedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellRightDoubleClickedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellRightDoubleClicking
        {
            add
            {
                if (!IsEventHandlerRegister(DataGridCellRightDoubleClickingObject))
                    mVirtualDataGrid.CellRightDoubleClicking += CellRightDoubleClickingEventHandler;
                this.AddEventHandler(DataGridCellRightDoubleClickingObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellRightDoubleClickingObject, value);
                if (!IsEventHandlerRegister(DataGridCellRightDoubleClickingObject))
                    mVirtualDataGrid.CellRightDoubleClicking -= CellRightDoubleClickingEventHandler;
            }
        }

        private bool CellRightDoubleClickingEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellRightDoubleClickingObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler SelectionChanged
        {
            add
            {
                // Selection changes are relayed the same way, with the broker's row and column
                // carried in DataGridEventArgs.
                if (!IsEventHandlerRegister(DataGridSelectionChangedObject))
                    mVirtualDataGrid.SelectionChanged += SelectionChangedEventHandler;
                this.AddEventHandler(DataGridSelectionChangedObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridSelectionChangedObject, value);
                if (!IsEventHandlerRegister(DataGridSelectionChangedObject))
                    mVirtualDataGrid.SelectionChanged -= SelectionChangedEventHandler;
            }
        }

        private bool SelectionChangedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridSelectionChangedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        public event DataGridTargetEventHandler CellValueChanged
        {
            add
            {
                // Cell value changes use the same pattern; the subscription lasts only while a
                // local handler exists.
                if (!IsEventHandlerRegister(DataGridCellValueChangedObject))
                    mVirtualDataGrid.CellValueChanged += CellValueChangedEventHandler;
                this.AddEventHandler(DataGridCellValueChangedObject, value);
            }
            remove
            {
                this.RemoveEventHandler(DataGridCellValueChangedObject, value);
                if (!IsEventHandlerRegister(DataGridCellValueChangedObject))
                    mVirtualDataGrid.CellValueChanged -= CellValueChangedEventHandler;
            }
        }

        /// <summary>
        /// Always returns false to the broker after raising the local event.
        /// </summary>
        private bool CellValueChangedEventHandler(int row, int column, string columnName, string cellText)
        {
            this.FireEvent(DataGridCellValueChangedObject, new DataGridEventArgs(row, column, columnName, cellText));
            return false;
        }

        #endregion Dw Events
    }
}
