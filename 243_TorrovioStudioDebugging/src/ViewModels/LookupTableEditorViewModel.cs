/*
 * Edits a copy of a LookupTable's DataTable inside a dialog and hands the outcome back through
 * Result and CloseWindow. InitializeDialog must run before any command, because the commands use
 * the stored lookup table and its primary key column. It sets the key column to auto-increment,
 * with a seed just above the existing keys, or to unique values. Save writes the edited copy back
 * into the lookup table and closes the dialog, while Cancel closes it with no table. Import
 * reloads the working copy from the lookup table after the import service fills it, and Export
 * briefly puts the working copy into the lookup table so the exporter sees unsaved edits, then
 * puts the original back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using System.Windows.Input;
using RaltaRix.Controls;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Debugging.Models;
using Torrovio.Studio.Debugging.Services;
using Torrovio.Studio.UI.Extensions;

namespace Torrovio.Studio.Debugging.ViewModels
{
    /// <summary>
    /// Implements the logic and behavior for the lookup table editor of the debugger.
    /// </summary>
    [Service(typeof(LookupTableEditorViewModel))]
    public class LookupTableEditorViewModel : ModelBindableBase,
        IDialogResultProvider<LookupTableDebugEditorResult>,
        IDialogInitializer
    {
        #region Constants

        /// <summary>
        /// Represents the error banner message shown when data is invalid.
        /// </summary>
        private const string ERRORBANNER_MESSAGE = @"The data in the highlighted cells is " +
                                                   @"invalid." +
                                                   @"Correct the data in the cells before you" +
                                                   @" click submit.";

        #endregion
        #region Fields

        /// <summary>
        /// The lookup table.
        /// </summary>
        private LookupTable mLookupTable;

        /// <summary>
        /// Indicates whether the window should close.
        /// </summary>
        private bool mCloseWindow;

        /// <summary>
        /// The name of the table.
        /// </summary>
        private string mTableName;

        /// <summary>
        /// The instance of the data table.
        /// </summary>
        private DataTable mDataTable;

        /// <summary>
        /// The current selected data row
        /// </summary>
        private DataRowView mSelectedDataRow;

        /// <summary>
        /// The instance of the CollectionView.
        /// </summary>
        private CollectionView mDataTableView;

        /// <summary>
        /// A boolean value indicating whether a refresh is required.
        /// </summary>
        private bool mRefreshRequired = false;

        /// <summary>
        /// The primary key.
        /// </summary>
        private string mPrimaryKeyName;

        /// <summary>
        /// The primary key column.
        /// </summary>
        private DataColumn mPrimaryKeyColumn;

        /// <summary>
        /// An instance of the <see cref="IComponentInfoService"/>.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;

        /// <summary>
        /// An instance of the <see cref="ISelectionDialogService"/>.
        /// </summary>
        private readonly ISelectionDialogService mSelectionDialogService;

        /// <summary>
        /// An instance of the <see cref="IMessageService"/>.
        /// </summary>
        private readonly IMessageService mMessageService;

        /// <summary>
        /// An instance of the <see cref="ILookupTableImportExportService"/>.
        /// </summary>
        private readonly ILookupTableImportExportService mLookupTableImportExportService;

        /// <summary>
        /// An instance of the <see cref="IProcessingIndicator"/>.
        /// </summary>
        private readonly IProcessingIndicator mProcessingIndicator;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTableEditorViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public LookupTableEditorViewModel()
        {
            // Builds a 15-row sample table and sets no services or commands; row i gets ID i, Age
            // 25 + i and Salary 50000 + i × 1000, so row 1 is 1, 26, 51000 and row 15 is 15, 40,
            // 65000.
            DataTable table = new DataTable("SampleTable");

            // Add columns
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("FirstName", typeof(string));
            table.Columns.Add("LastName", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Columns.Add("City", typeof(string));
            table.Columns.Add("Country", typeof(string));
            table.Columns.Add("Email", typeof(string));
            table.Columns.Add("Salary", typeof(double));

            // Add rows
            for (int i = 1; i <= 15; i++)
            {
                table.Rows.Add(
                    i,
                    "FirstName" + i.ToString(),
                    "LastName" + i.ToString(),
                    25 + i,
                    "City" + i.ToString(),
                    "Country" + i.ToString(),
                    "email" + i.ToString() + "@example.com",
                    50000 + (i * 1000)
                );
            }

            // The DataTable setter already sets the default view; the lines below set the same
            // view again and announce it.
            DataTable = table;
            TableName = table.TableName;
            mDataTableView =
                CollectionViewSource.GetDefaultView(table) as CollectionView;
            RaisePropertyChanged(nameof(DataTableView));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTableEditorViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">An instance of the command factory.</param>
        /// <param name="componentInfoService">An instance of the <see cref="IComponentInfoService"/>.</param>
        /// <param name="selectionDialogService">An instance of the <see cref="ISelectionDialogService"/>.</param>
        /// <param name="messageService">An instance of the <see cref="IMessageService"/>.</param>
        /// <param name="lookupTableImportExportService">An instance of the <see cref="ILookupTableImportExportService"/>.</param>
        /// <param name="processingIndicator">An instance of the <see cref="IProcessingIndicator"/>.</param>
        public LookupTableEditorViewModel(
            ICommandFactory commandFactory,
            IComponentInfoService componentInfoService,
            ISelectionDialogService selectionDialogService,
            IMessageService messageService,
            ILookupTableImportExportService lookupTableImportExportService,
            IProcessingIndicator processingIndicator)
        {
            // Only services and commands are set up here; the commands depend on state that
            // InitializeDialog sets later.
            mComponentInfoService = componentInfoService;
            mSelectionDialogService = selectionDialogService;
            mMessageService = messageService;
            mLookupTableImportExportService = lookupTableImportExportService;
            mProcessingIndicator = processingIndicator;

            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            SaveCommand = commandFactory.CreateCommand(SaveExecute);
            DeleteCommand = commandFactory.CreateCommand(DeleteExecute);
            AddNewRecordCommand = commandFactory.CreateCommand(AddNewRecordExecute);
            ImportCommand = commandFactory.CreateCommand(ImportExecute);
            ExportCommand = commandFactory.CreateCommand(ExportExecute);
            ClearCommand = commandFactory.CreateCommand(ClearExecute);
        }

        #endregion

        #region IDialogInitializer

        /// <summary>
        /// Any argument that is not a LookupTable, null included, fails the pattern test and throws
        /// ArgumentException.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is LookupTable lookupTable))
            {
                throw new ArgumentException($"{nameof(arguments)} must be " +
                                            $"of {typeof(LookupTable)} type.");
            }

            mLookupTable = lookupTable;
            // The editor works on a copy, so the lookup table changes only when Save, Import or
            // Export call into it.
            DataTable = lookupTable.GetTable().Copy();

            int maxValue = 0;

            // Reads the first primary key column; the table must define a primary key, since
            // indexing an empty PrimaryKey array throws.
            mPrimaryKeyColumn = DataTable.PrimaryKey[0];
            if (mPrimaryKeyColumn != null)
            {
                PrimaryKeyName = mPrimaryKeyColumn.ColumnName;
                // check if it's autogenerated field
                if (mLookupTable.AutoIncrementEnabled)
                {
                    // The seed becomes one more than the largest existing key: keys 3, 7 and 5
                    // give maxValue 8, so new rows get 8, 9, and so on; an empty table gives seed
                    // 0.
                    int columnIndex = mDataTable.Columns.IndexOf(mPrimaryKeyColumn.ColumnName);
                    if (mDataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in mDataTable.Rows)
                        {
                            maxValue = Math.Max(maxValue, Convert.ToInt32(row.ItemArray[columnIndex]) + 1);
                        }
                    }

                    // The generated key is read-only in the grid and rises by 1 for each new row,
                    // starting at the computed seed.
                    mDataTable.Columns[mPrimaryKeyColumn.ColumnName].ReadOnly = true;
                    mDataTable.Columns[mPrimaryKeyColumn.ColumnName].AutoIncrement = true;
                    mDataTable.Columns[mPrimaryKeyColumn.ColumnName].AutoIncrementStep = 1;
                    mDataTable.Columns[mPrimaryKeyColumn.ColumnName].AutoIncrementSeed = maxValue;
                }
                else
                {
                    // Without auto-increment the user types the keys, and the DataTable rejects a
                    // duplicate value in this column.
                    mDataTable.Columns[mPrimaryKeyColumn.ColumnName].Unique = true;
                }
            }

            // The title comes from the component info service, not from the DataTable's own name.
            TableName = mComponentInfoService.GetName(lookupTable);

            //Select Default row if present
            if (DataTable.Rows.Count != 0)
            {
                // Preselects the first row in view order so Delete has a target; an empty table
                // leaves the selection null.
                SelectedDataRow = DataTable.DefaultView[0];
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        public LookupTableDebugEditorResult Result { get; private set; }

        /// <inheritdoc />
        public ICommand SaveCommand { get; }

        /// <inheritdoc />
        public ICommand CancelCommand { get; }

        /// <inheritdoc />
        public ICommand DeleteCommand { get; }

        /// <inheritdoc />
        public ICommand AddNewRecordCommand { get; }

        /// <inheritdoc />
        public ICommand ImportCommand { get; }

        /// <inheritdoc />
        public ICommand ExportCommand { get; }

        /// <inheritdoc />
        public ICommand ClearCommand { get; }

        /// <inheritdoc />
        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                // Setting true tells the view to close; Save sets false when validation fails, and
                // Import reads this flag in its finally block.
                mCloseWindow = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool RefreshRequired
        {
            get { return mRefreshRequired; }
            set
            {
                // AddNewRecordExecute raises this property's change without setting the value, so
                // the view can refresh after a row is added.
                mRefreshRequired = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc />
        public DataTable DataTable
        {
            get { return mDataTable; }
            set
            {
                // Reassigning the table, as Import does, also replaces the view and announces
                // both, so the grid rebinds to the new table.
                mDataTable = value;
                mDataTableView = CollectionViewSource.GetDefaultView(value) as CollectionView;
                RaisePropertyChanged(nameof(DataTableView));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the data table view.
        /// </summary>
        public CollectionView DataTableView
        {
            get { return mDataTableView; }
        }

        /// <summary>
        /// Gets or sets the selected data row
        /// </summary>
        public DataRowView SelectedDataRow
        {
            get
            {
                return mSelectedDataRow;
            }
            set
            {
                // Also set from code by InitializeDialog and AddNewRecordExecute, so the grid's
                // selection follows rows the code adds.
                mSelectedDataRow = value;
                RaisePropertyChanged(nameof(SelectedDataRow));
            }
        }

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        public string TableName
        {
            get { return mTableName; }
            set
            {
                mTableName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the primary key name.
        /// </summary>
        public string PrimaryKeyName
        {
            get { return mPrimaryKeyName; }
            set
            {
                mPrimaryKeyName = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Defines the behavior for the SaveCommand.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void SaveExecute(object parameter)
        {
            // The grid is passed as the command parameter so its own cell validation errors can be
            // checked alongside the DataTable's errors.
            if (!(parameter is System.Windows.Controls.DataGrid dataGrid))
            {
                throw new ArgumentException($"Error: {nameof(parameter)} " +
                                            $"must be of type {typeof(System.Windows.DependencyObject)}.");
            }

            // Errors in either the DataTable or the grid show the banner and keep the dialog open
            // with no Result set.
            if (DataTable.HasErrors || dataGrid.HasErrors())
            {
                RaiseError(ERRORBANNER_MESSAGE);
                CloseWindow = false;
                return;
            }

            // Sets AllowDBNull property to false for PrimaryKeyColumn at time of selecting R
            // OK button on UI.
            mDataTable.Columns[mPrimaryKeyColumn.ColumnName].AllowDBNull = false;

            // update the main module (LookUpTable node instance) to reflect the debug changes
            DataTable.AcceptChanges();
            // The key column's AllowDBNull is reset to false, undoing AddNewRecordExecute, and
            // AcceptChanges clears the pending row states before the lookup table takes this same
            // edited table.
            mLookupTable.ReplaceTable(DataTable);

            // communicate the changes to the caller view model
            Result = new LookupTableDebugEditorResult
            {
                Table = mLookupTable,
                ApplyChange = true
            };

            // Result is set before CloseWindow so the caller finds ApplyChange true and the
            // updated table once the close is signalled.
            CloseWindow = true;
        }

        /// <summary>
        /// Defines the behavior for the CancelCommand.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // The working copy is dropped and the lookup table is left as it was, unless Import or
            // Export already wrote to it.
            Result = new LookupTableDebugEditorResult
            {
                Table = null,
                ApplyChange = false
            };
            CloseWindow = true;
        }

        /// <summary>
        /// Defines the behavior for the DeleteCommand.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void DeleteExecute(object parameter)
        {
            // With nothing selected the command does nothing.
            if (SelectedDataRow == null)
            {
                return;
            }

            // Rows.Remove takes the row out of the table rather than marking it Deleted, so it is
            // simply absent when Save accepts changes.
            DataTable.Rows.Remove(SelectedDataRow.Row);
        }

        /// <summary>
        /// Defines the behavior for the AddNewRecordCommand.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void AddNewRecordExecute(object parameter)
        {
            // Allows an empty key so a blank row can be added to a table that does not generate
            // keys; SaveExecute sets this back to false.
            mDataTable.Columns[mPrimaryKeyColumn.ColumnName].AllowDBNull = true;

            DataRow dataRow = DataTable.NewRow();
            DataTable.Rows.Add(dataRow);
            // AcceptChanges followed by SetModified leaves the new row in the Modified state
            // rather than Added.
            dataRow.AcceptChanges();
            dataRow.SetModified();
            // Finds the new row in the default view by its index in Rows, so the view is assumed
            // to be in the same order as the table.
            SelectedDataRow = DataTable.DefaultView[DataTable.Rows.IndexOf(dataRow)];
            RaisePropertyChanged(nameof(RefreshRequired));
        }

        /// <summary>
        /// Defines the behavior for the ClearCommand.
        /// </summary>
        /// <param name="parameters">The command parameters.</param>
        protected internal void ClearExecute(object parameters)
        {
            // Clearing happens only after confirmation; the rows leave the working copy, and the
            // lookup table keeps its data until Save.
            if (!mMessageService.ShowMessageConfirmation(
                    $"This action will delete all rows in the table. Are you sure you want to continue?"))
            {
                return;
            }

            DataTable.Clear();
            // AcceptChanges drops the pending deletions, so the cleared rows no longer exist in
            // the working copy.
            DataTable.AcceptChanges();
        }

        /// <summary>
        /// Defines the behavior for the ImportCommand.
        /// </summary>
        /// <param name="parameters">The command parameter.</param>
        protected internal void ImportExecute(object parameters)
        {
            // Confirmation is asked only when there is existing data to overwrite.
            if (DataTable.Rows.Count > 0)
            {
                if (!mMessageService.ShowMessageConfirmation(
                        $"This import action overwrites all data in the table. Are you sure you want to continue?"))
                {
                    return;
                }
            }

            // The picker is limited to .csv and .xml; a null or blank name means the user
            // cancelled, and the method returns.
            string filename = mSelectionDialogService.GetFileName(
                "Select file",
                string.Empty,
                new List<string>
                {
                    ".csv",
                    ".xml"
                });

            if (string.IsNullOrWhiteSpace(filename))
            {
                return;
            }

            bool success = true;
            string reason = null;
            try
            {
                mProcessingIndicator.Show("Updating table...");
                // The import writes into the lookup table itself, and only on success is the
                // working copy replaced with a fresh copy read back from it.
                success = mLookupTableImportExportService.TryImport(mLookupTable, filename, out reason);
                if (success)
                {
                    DataTable = mLookupTable.GetTable().Copy();
                }
            }
            finally
            {
                // The finally block runs even when the import throws; the indicator is cleared and
                // a failure reported only while the dialog is open, and after an exception success
                // is still true, so no message is shown.
                if (!CloseWindow)
                {
                    mProcessingIndicator.Clear();
                    if (!success)
                    {
                        mMessageService.ShowMessage(
                            $"The system was unable to import the lookup table.\n{reason}");
                    }
                }
            }
        }

        /// <summary>
        /// Defines the behavior for the ExportCommand.
        /// </summary>
        /// <param name="parameters">The command parameter.</param>
        protected internal void ExportExecute(object parameters)
        {
            // An empty table can still be exported, but only after confirmation.
            if (DataTable.Rows.Count == 0)
            {
                if (!mMessageService.ShowMessageConfirmation(
                        $"There are no rows in the table to export. Are you sure you want to continue?"))
                {
                    return;
                }
            }

            // The suggested file name is the table's display name, and the filter offers CSV or
            // XML.
            string filename = mSelectionDialogService.GetSaveFileName(
                "Export to file",
                TableName,
                "CSV Files|*.csv|XML Files|*.xml");
            if (string.IsNullOrWhiteSpace(filename))
            {
                return;
            }

            // The lookup table holds the working copy only during the export, so unsaved edits are
            // written to the file, and the finally block puts the original table back even if
            // TryExport throws.
            DataTable originalTable = mLookupTable.GetTable();
            mLookupTable.ReplaceTable(DataTable);

            bool exported;
            string reason;
            try
            {
                exported = mLookupTableImportExportService.TryExport(mLookupTable, filename, out reason);
            }
            finally
            {
                mLookupTable.ReplaceTable(originalTable);
            }

            // A successful export returns silently; on failure the service's reason is shown.
            if (exported)
            {
                return;
            }

            mMessageService.ShowMessage(
                $"The system was unable to export the lookup table.\n{reason}");
        }

        #endregion
    }
}
