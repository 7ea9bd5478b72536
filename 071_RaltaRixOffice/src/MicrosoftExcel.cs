/*
 * Connects a designer component to one Microsoft Excel workbook through COM interop and exposes
 * cell, range, worksheet, import/export, macro and save helpers on it. CreateOfficeInstance either
 * starts a new Excel and opens or creates the file, or binds to an already open workbook. It then
 * fixes a startup worksheet, attaches events and starts a thread that polls Excel's main window.
 * ReleaseOfficeInstance undoes all of this and may quit or kill the Excel process. Assigning
 * Workbook after initialization drives that release-and-create cycle, so Open, Close and the
 * designer all pass through it. When opening failed with TYPE_E_INV_DATA_READ, the COM calls run
 * under a fixed en-US thread culture that each wrapper restores in finally; mExcel, mExcelWorkbook
 * and mStartupWorksheet are the state the event handlers, the watcher and the public methods share
 * and reset.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Security;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using System.IO;

using RaltaRix.Utils;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.TypeManagement;
using XL = Microsoft.Office.Interop.Excel; // not "Excel": RaltaRix.Office.Excel is a namespace here

namespace RaltaRix.Office
{
    [ToolboxBitmap(typeof(MicrosoftExcel), "MicrosoftExcel.ico")]
    [Description("Provides access to Microsoft Excel via COM PIA.")]
    public partial class MicrosoftExcel : MicrosoftOfficeBase
    {
        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public MicrosoftExcel()
        {
        }

        #endregion //Constructor

        #region WinAPI

        /// <summary>
        /// Win32 call used by GetExcelProcess. It returns the creating thread's id and writes the
        /// owning process id into lpdwProcessId. The handle is declared as int because Excel's Hwnd
        /// property is an int.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        #endregion

        #region Properties

        /// <summary>
        /// Gets Excel Application COM instance.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Excel COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public XL._Application ExcelApplication
        {
            // The application is taken from the tracked workbook, not from mExcel. Once
            // WorkbookBeforeClose or OnExcelQuit has set mExcelWorkbook to null, this returns null
            // even while mExcel still points to a live Excel, and every property built on it falls
            // back to its disconnected value.
            get
            {
                if (mExcelWorkbook != null)
                {
                    return mExcelWorkbook.Application;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets Excel Workbook COM instance.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Excel workbook COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public XL._Workbook ExcelWorkbook
        {
            // Null before CreateOfficeInstance has opened a workbook, after the tracked workbook
            // is closed inside Excel, and after ReleaseOfficeInstance.
            get { return mExcelWorkbook; }
        }

        /// <summary>
        /// Gets Excel Application active cell.
        /// </summary>
        [Browsable(false)]
        [Description("Active cell in the Excel application.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL.Range ExcelApplicationActiveCell
        {
            get
            {
                // No application means nothing is connected. Returning null instead of throwing
                // lets designers and bindings read the property at any time.
                if (ExcelApplication == null)
                {
                    return null;
                }
                // ActiveCell is the cell selected in Excel at that moment, which may belong to a
                // workbook other than the tracked one.
                return ExcelApplication.ActiveCell;
            }
        }


        /// <summary>
        /// Gets Excel Application active sheet.
        /// </summary>
        [Browsable(false)]
        [Description("Active sheet in the Excel application.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public XL._Worksheet ExcelApplicationActiveSheet
        {
            get
            {
                if (ExcelApplication == null)
                {
                    return null;
                }
                // The `as` cast yields null when the active sheet is a chart sheet or any other
                // non-worksheet, so callers must check for null even while connected.
                return ExcelApplication.ActiveSheet as XL._Worksheet;
            }
        }

        /// <summary>
        /// Gets Application Workbooks collection.
        /// </summary>
        [Browsable(false)]
        [Description("Workbooks collection in the Excel application.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL.Workbooks ExcelApplicationWorkbooks
        {
            get
            {
                if (ExcelApplication == null)
                {
                    return null;
                }
                // The collection spans every workbook open in that Excel process, not only the one
                // this component tracks.
                return ExcelApplication.Workbooks;
            }
        }

        /// <summary>
        /// Gets Application Worksheets collection.
        /// </summary>
        [Browsable(false)]
        [Description("Worksheets collection in the Excel application.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL.Sheets ExcelApplicationWorksheets
        {
            get
            {
                if (ExcelApplication == null)
                {
                    return null;
                }
                // Application.Worksheets refers to the active workbook, which differs from
                // ExcelWorkbook when the user has switched windows; ExcelWorkbookWorksheets reads
                // the tracked workbook instead.
                return ExcelApplication.Worksheets;
            }
        }

        /// <summary>
        /// If set to false, Microsoft Excel chooses the default response for a prompt or alert. This only needs to be set once. If you set this property to false, Microsoft Excel sets it back to true when the macro finishes. When using the SaveAs method for workbooks to overwrite an existing file, the "Overwrite" alert has a default of "No", while the "Yes" response is selected by Excel when the DisplayAlerts property is set to false.
        /// </summary>
        [Browsable(false)]
        [Category("Behavior")]
        [Description("For the Excel application, set this property to False if you don't want to view prompts and alert messages while a program is running; any time a message requires a response, Microsoft Excel chooses the default response. If you set this property to False, Microsoft Excel sets this property to True when the code is finished, unless you are running cross process code. When using the SaveAs method for workbooks to overwrite an existing file, the 'Overwrite' alert has a default of 'No', while the 'Yes' response is selected by Excel when the DisplayAlerts property is set to False. The default value is True.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DisplayAlerts
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // While disconnected, the value last assigned is reported, or true when
                    // nothing has been assigned yet.
                    return mDisplayAlerts ?? true;
                }
                return ExcelApplication.DisplayAlerts;
            }
            set
            {
                // The value is cached before the connection check so that
                // UpdateApplicationProperties can push it into the Excel that CreateOfficeInstance
                // starts or binds to later.
                mDisplayAlerts = value;
                if (ExcelApplication == null)
                {
                    return;
                }
                // While connected, the value is also written straight through to Excel, so it
                // takes effect at once.
                ExcelApplication.DisplayAlerts = value;
            }
        }

        /// <summary>
        /// Enables or disables prompting for updating external references.
        /// </summary>
        [Browsable(false)]
        [Category("Behavior")]
        [Description("For the Excel application, set this property to False if you don't want to be prompted to update links. The default value is True.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AskToUpdateLinks
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // Same fallback as DisplayAlerts: the cached value, or true when the property
                    // was never set.
                    return mAskToUpdateLinks ?? true;
                }
                return ExcelApplication.AskToUpdateLinks;
            }
            set
            {
                // Cached first for the same reason as DisplayAlerts, so a value set before
                // connecting reaches Excel in UpdateApplicationProperties.
                mAskToUpdateLinks = value;
                if (ExcelApplication == null)
                {
                    return;
                }
                // Written through immediately when a workbook is connected.
                ExcelApplication.AskToUpdateLinks = value;
            }
        }

        /// <summary>
        /// Specifies the horizontal position of Microsoft Excel main window on the screen.
        /// </summary>
        [Browsable(false)]
        [Description("Left position of the Excel application window.")]
        [DefaultValue(0d)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double ExcelWindowLeft
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // Zero is reported while no workbook is connected, matching the DefaultValue
                    // attribute.
                    return 0.0;
                }
                return ExcelApplication.Left;
            }
            set
            {
                // Unlike DisplayAlerts, window geometry set while disconnected is dropped, not
                // cached, so it must be assigned again once the connection exists.
                if (ExcelApplication == null)
                {
                    return;
                }
                ExcelApplication.Left = value;
            }
        }

        /// <summary>
        /// Specifies the vertical position of Microsoft Excel main window on the screen.
        /// </summary>
        [Browsable(false)]
        [Description("Top position of the Excel applicatione window.")]
        [DefaultValue(0d)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double ExcelWindowTop
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // Zero while disconnected, as for ExcelWindowLeft.
                    return 0.0;
                }
                return ExcelApplication.Top;
            }
            set
            {
                // Ignored while disconnected; nothing is stored for later.
                if (ExcelApplication == null)
                {
                    return;
                }
                ExcelApplication.Top = value;
            }
        }

        /// <summary>
        /// Specifies the height of Microsoft Excel main window on the screen.
        /// </summary>                
        [Browsable(false)]
        [Description("Height of the Excel application window.")]
        [DefaultValue(0d)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double ExcelWindowHeight
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // Zero while disconnected.
                    return 0.0;
                }
                return ExcelApplication.Height;
            }
            set
            {
                // Ignored while disconnected; nothing is stored for later.
                if (ExcelApplication == null)
                {
                    return;
                }
                ExcelApplication.Height = value;
            }
        }

        /// <summary>
        /// Specifies the width of Microsoft Excel main window on the screen.
        /// </summary>
        [Browsable(false)]
        [Description("Width of the Excel application window.")]
        [DefaultValue(0d)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double ExcelWindowWidth
        {
            get
            {
                if (ExcelApplication == null)
                {
                    // Zero while disconnected.
                    return 0.0;
                }
                return ExcelApplication.Width;
            }
            set
            {
                // Ignored while disconnected; nothing is stored for later.
                if (ExcelApplication == null)
                {
                    return;
                }
                ExcelApplication.Width = value;
            }
        }

        /// <summary>
        /// Gets the Worksheets collection of the workbook opened by the connector.
        /// </summary>
        [Browsable(false)]
        [Description("Worksheets collection in the Excel workbook opened by the connector.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public XL.Sheets ExcelWorkbookWorksheets
        {
            get
            {
                if (ExcelWorkbook == null)
                {
                    return null;
                }
                // Reads the tracked workbook rather than the active one, so the result does not
                // change when the user activates another workbook.
                return ExcelWorkbook.Worksheets;
            }
        }

        /// <summary>
        /// Gets the active worksheet of the workbook opened by the connector.
        /// </summary>
        [Browsable(false)]
        [Description("Active worksheet in the Excel workbook opened by the connector.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public XL._Worksheet ExcelWorkbookActiveSheet
        {
            get
            {
                if (ExcelWorkbook == null)
                {
                    return null;
                }
                // The `as` cast gives null when the tracked workbook's active sheet is a chart
                // sheet.
                return ExcelWorkbook.ActiveSheet as XL._Worksheet;
            }
        }

        #endregion //Properties

        #region Methods

        #region Event Handlers

        /// <summary>
        /// There is no RaiseEvent filter here, so a workbook created anywhere in that Excel process
        /// raises NewWorkbook. Listeners receive only EventArgs.Empty, not the workbook.
        /// </summary>
        private void ExcelEvents_NewWorkbook(XL.Workbook Wb)
        {
            if (NewWorkbook != null)
            {
                NewWorkbook(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// RaiseEvent limits NewSheet to sheets added to the tracked workbook, or to any workbook
        /// while none is tracked.
        /// </summary>
        private void ExcelEvents_WorkbookNewSheet(XL.Workbook Wb, object Sh)
        {
            if (RaiseEvent(Wb) && NewSheet != null)
            {
                NewSheet(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unfiltered: opening any workbook in the same Excel raises WorkbookOpened.
        /// </summary>
        private void ExcelEvents_WorkbookOpen(XL.Workbook Wb)
        {
            if (WorkbookOpened != null)
            {
                WorkbookOpened(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_WorkbookBeforeClose(XL.Workbook Wb, ref bool Cancel)
        {
            // Cancel is reset to false, so this handler never blocks a close, even if an earlier
            // handler in the chain set it.
            Cancel = false;
            if (RaiseEvent(Wb))
            {
                // The workbook and startup sheet are cleared before WorkbookClosed is raised, so
                // listeners already see ExcelWorkbook and the properties derived from it as null.
                // mExcel and the watcher thread stay in place until a release.
                mExcelWorkbook = null;
                mStartupWorksheet = string.Empty;
                if (WorkbookClosed != null)
                {
                    WorkbookClosed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Unfiltered: a recalculation of a sheet in any workbook of that Excel raises
        /// SheetCalculate.
        /// </summary>
        private void ExcelEvents_SheetCalculate(object Sh)
        {
            if (SheetCalculate != null)
            {
                SheetCalculate(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_WorkbookBeforeSave(XL.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            // This runs from Excel's before-save notification, so WorkbookSaved fires before the
            // file is written and also for a Save As; SaveAsUI is not looked at. Cancel is reset
            // so the save always proceeds.
            Cancel = false;
            if (RaiseEvent(Wb) && WorkbookSaved != null)
            {
                WorkbookSaved(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_WorkbookBeforePrint(XL.Workbook Wb, ref bool Cancel)
        {
            // Runs before printing starts; Cancel is reset so printing is never blocked here, and
            // only the tracked workbook raises WorkbookPrinted.
            Cancel = false;
            if (RaiseEvent(Wb) && WorkbookPrinted != null)
            {
                WorkbookPrinted(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_SheetActivate(object Sh)
        {
            // Unfiltered, like SheetCalculate: activating a sheet of any workbook raises
            // SheetActivate.
            if (SheetActivate != null)
            {
                SheetActivate(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_SheetDeactivate(object Sh)
        {
            // Unfiltered: deactivating a sheet of any workbook raises SheetDeactivate.
            if (SheetDeactivate != null)
            {
                SheetDeactivate(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_SheetChange(object Sh, XL.Range Target)
        {
            // Unfiltered, and the changed Target range is discarded, so listeners learn only that
            // some sheet somewhere changed.
            if (SheetChange != null)
            {
                SheetChange(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_WindowActivate(XL.Workbook Wb, XL.Window Wn)
        {
            // Filtered to the tracked workbook's windows by RaiseEvent.
            if (RaiseEvent(Wb) && WindowActivate != null)
            {
                WindowActivate(this, EventArgs.Empty);
            }
        }

        private void ExcelEvents_WindowDeactivate(XL.Workbook Wb, XL.Window Wn)
        {
            // Filtered to the tracked workbook's windows by RaiseEvent.
            if (RaiseEvent(Wb) && WindowDeactivate != null)
            {
                WindowDeactivate(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Determines whether an event of the given workbook concerns the workbook used by the connector.
        /// </summary>
        private bool RaiseEvent(XL.Workbook workbook)
        {
            // The caller's culture is captured first so that the finally block can put it back
            // after the no-MUI swap.
            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                // With no tracked workbook every event passes. Otherwise FullName, which is path
                // plus file name, is compared ignoring case under the current, possibly swapped,
                // culture; for example C:\Data\Book.xlsx and c:\data\BOOK.xlsx match.
                if (mExcelWorkbook == null ||
                    String.Compare(workbook.FullName, mExcelWorkbook.FullName, true) == 0)
                {
                    return true;
                }
                return false;
            }
            finally
            {
                // The culture is restored on both the true and the false return path.
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Polls the Excel main window and disconnects when it no longer belongs to XL.
        /// </summary>
        private void ExcelQuitWatcher(CancellationToken cancellationToken)
        {
            // The main window handle is read once when the thread starts. The loop then checks
            // only this handle and never reads mExcel again.
            IntPtr excelHandle = new IntPtr(mExcel.Hwnd);
            // Runs until ReleaseOfficeInstance cancels the token or a quit is detected. With the
            // one-second sleep below, both detection and cancellation take effect within about a
            // second.
            while (!cancellationToken.IsCancellationRequested)
            {
                // Only a mismatch between the window's real visibility and the requested mVisible
                // leads to the process check. With Visible true, a window that has gone reads as
                // not visible and triggers it. With Visible false a gone window also reads as not
                // visible, so nothing is detected, which is why the Quit event is documented for a
                // visible window only.
                bool windowVisible = Convert.ToBoolean(User.IsWindowVisible(excelHandle));
                if (windowVisible != mVisible)
                {
                    try
                    {
                        // The handle is mapped to the process that owns it. If no process comes
                        // back, the comparison below evaluates to null rather than false and the
                        // loop keeps polling.
                        Process process = User.GetWindowProcessesByHandle(excelHandle);
                        // A process name other than excel, compared in lower case, is taken to
                        // mean the handle no longer belongs to Excel, so Excel has quit. A visible
                        // Excel that was merely hidden or shown still belongs to excel and is
                        // ignored.
                        if (process?.ProcessName.ToLower().Equals("excel") == false)
                        {
                            // OnExcelQuit releases COM objects and raises Quit, so from this
                            // worker thread it is marshalled onto the thread that owns
                            // mInvokeControl. Invoke blocks until it has finished.
                            if (mInvokeControl.InvokeRequired)
                            {
                                mInvokeControl.Invoke(new MethodInvoker(OnExcelQuit));
                            }
                            else
                            {
                                OnExcelQuit();
                            }
                            // The loop ends after one detected quit so OnExcelQuit runs only once;
                            // the release inside it also cancels this token.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is only traced. The loop carries on and tries again on
                        // the next pass.
                        Diagnostic.TraceError(TraceCategory.OFFICE, String.Format("Excel.ExcelQuitWatcher: Failed to verify if process is still running and disconnect excel connector for the following exception: {0}", ex));
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the control thread once the watcher decides Excel is gone. Workbook and startup
        /// sheet are cleared before ReleaseOfficeInstance, so the release skips closing the
        /// workbook. TypeDescriptor.Refresh makes property grids re-read the now disconnected
        /// values before Quit listeners run.
        /// </summary>
        private void OnExcelQuit()
        {
            mExcelWorkbook = null;
            mStartupWorksheet = string.Empty;
            ReleaseOfficeInstance();
            TypeDescriptor.Refresh(this);
            if (Quit != null)
            {
                Quit(this, EventArgs.Empty);
            }
        }

        #endregion //Event Handlers

        #region Private Methods

        /// <summary>
        /// Resolves the sheet that GetCellValue, SetCellValue and ExportData target, in this order:
        /// the cached mStartupWorksheet, then the configured Worksheet, then the sheet active in
        /// the tracked workbook. The result stays cached until the Workbook setter, a workbook
        /// close or a quit resets it to empty. If GetWorksheet returns empty, nothing is cached and
        /// the next call tries again.
        /// </summary>
        private string GetStartupWorksheet()
        {
            if (!String.IsNullOrEmpty(mStartupWorksheet))
            {
                return mStartupWorksheet;
            }

            if (!String.IsNullOrEmpty(mWorksheet))
            {
                mStartupWorksheet = mWorksheet;
                return mStartupWorksheet;
            }

            // Example: with Worksheet empty and Sheet2 active right after opening, Sheet2 becomes
            // the startup sheet and stays so even if the user later activates Sheet1.
            mStartupWorksheet = GetWorksheet();
            return mStartupWorksheet;
        }
        
        /// <summary>
        /// Gets the name of the active worksheet in the workbook.
        /// </summary>
        private string GetWorksheet()
        {
            // Without a workbook the name is empty rather than an exception.
            if (mExcelWorkbook == null)
            {
                return String.Empty;
            }

            try
            {
                // A chart sheet fails the cast and yields an empty name.
                var worksheet = mExcelWorkbook.ActiveSheet as XL._Worksheet;
                if (worksheet == null)
                {
                    return string.Empty;
                }
                return worksheet.Name;
            }
            catch (COMException ex)
            {
                // COM errors are published and swallowed; callers treat the empty string as
                // unknown.
                Diagnostic.PublishException(ex);
            }

            return String.Empty;
        }

        /// <summary>
        /// Selects specified worksheet.
        /// </summary>
        private void SetWorksheet()
        {
            // Nothing happens until both a Worksheet name is set and a workbook is connected,
            // which is why CreateOfficeInstance calls this again after connecting.
            if (!String.IsNullOrEmpty(mWorksheet) &&
                mExcelWorkbook != null)
            {
                var cultureInfo = Thread.CurrentThread.CurrentCulture;

                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
                }

                try
                {
                    // The Worksheets indexer looks the sheet up by name. An unknown name raises a
                    // COMException, which is published below without rethrowing, so an unknown
                    // Worksheet leaves the active sheet unchanged.
                    var worksheet = (XL._Worksheet)
                        mExcelWorkbook.Worksheets[mWorksheet];
                    if (worksheet != null)
                    {
                        // The sheet is made visible before Activate, so a hidden startup sheet is
                        // shown and selected as well.
                        worksheet.Visible = XL.XlSheetVisibility.xlSheetVisible;
                        worksheet.Activate();
                    }
                }
                catch (COMException ex)
                {
                    Diagnostic.PublishException(ex);
                }
                finally
                {
                    if (mNoMUIPackMode)
                    {
                        // The caller's culture returns even when the lookup failed.
                        Thread.CurrentThread.CurrentCulture = cultureInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the tracked workbook and the startup sheet active again before calls that address
        /// cells through mExcel.Range or excelApplication.Range, which resolve against whatever is
        /// active in Excel. Without it, a user switching windows would redirect reads and writes to
        /// another workbook or sheet.
        /// </summary>
        private void EnsureStartupWorkbookAndWorksheet()
        {
            // Without both a workbook and an Excel instance the method only traces warnings and
            // returns, leaving activation unchanged for the caller.
            if (mExcelWorkbook == null ||
                mExcel == null)
            {
                if (mExcelWorkbook == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.OFFICE,
                                            "Excel.EnsureStartupBookAndSheet: mExcelWorkbook as null.");
                }
                if (mExcel == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.OFFICE,
                                            "Excel.EnsureStartupBookAndSheet: mExcel was null.");
                }
                return;
            }

            //
            // Set active workbook if it doesn't match one used on startup.
            //
            if (mExcel.ActiveWorkbook != mExcelWorkbook)
            {
                // The trace is written only when some other workbook is active; the activation
                // below runs either way.
                if (mExcel.ActiveWorkbook != null)
                {
                    Diagnostic.TraceInfo(TraceCategory.OFFICE,
                                         String.Format(ACTIVE_WORKBOOK_CHANGE,
                                                       (mExcel.ActiveWorkbook != null) ? mExcel.ActiveWorkbook.Name : String.Empty,
                                                       mExcelWorkbook.Name
                                                       )
                                         );
                }

                try
                {
                    // A failed activation is published and ends the method, so the worksheet step
                    // is skipped.
                    mExcelWorkbook.Activate();
                }
                catch (COMException ex)
                {
                    Diagnostic.PublishException(ex);
                    return;
                }
            }

            //
            // Set active worksheet if it doesn't match one used on startup.
            //
            string strSheet = GetWorksheet();
            // The sheet is switched only when both the current and the startup names are known and
            // differ ignoring case. For example, active Summary with startup Data activates Data,
            // while active data with startup Data does nothing.
            if (!String.IsNullOrEmpty(strSheet) &&
                !String.IsNullOrEmpty(mStartupWorksheet) &&
                String.Compare(strSheet, mStartupWorksheet, true) != 0)
            {
                Diagnostic.TraceInfo(TraceCategory.OFFICE,
                                     String.Format(ACTIVE_WORKSHEET_CHANGE, strSheet, mStartupWorksheet)
                                     );

                try
                {
                    // The startup sheet is looked up by name, made visible and activated; an
                    // unknown name is published, not thrown.
                    var worksheet = (XL._Worksheet)
                        mExcelWorkbook.Worksheets[mStartupWorksheet];
                    if (worksheet != null)
                    {
                        worksheet.Visible = XL.XlSheetVisibility.xlSheetVisible;
                        worksheet.Activate();
                    }
                }
                catch (COMException ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
        }

        /// <summary>
        /// Updates Excel Application server properties.
        /// </summary>
        private void UpdateApplicationProperties()
        {
            // Pushes the DisplayAlerts and AskToUpdateLinks values cached while disconnected into
            // mExcel. A null cache means the property was never set, and Excel's own setting is
            // left as it is. In the new-instance path this runs before the workbook is opened, so
            // the settings already govern prompts raised during opening.
            if (mExcel == null)
            {
                return;
            }

            if (mDisplayAlerts != null)
            {
                mExcel.DisplayAlerts = (bool)mDisplayAlerts;
            }
            if (mAskToUpdateLinks != null)
            {
                mExcel.AskToUpdateLinks = (bool)mAskToUpdateLinks;
            }
        }

        /// <summary>
        /// Shared by the ImportData overloads. It takes the worksheet's Cells, or the application's
        /// Cells, which is the active sheet, when worksheet is null, and passes them to
        /// InternalTableToRange under the no-MUI culture. With uiUpdates false, Excel events and
        /// screen redraw are switched off for the bulk write and set back in finally to their
        /// earlier values, even if the write throws.
        /// </summary>
        private void InternalImportData(XL._Application excelApplication, XL._Worksheet worksheet, DataTable dataTable, bool createHeader, int rowStart, int columnStart, bool uiUpdates)
        {
            // These defaults matter only when uiUpdates is true, and in that case the finally
            // block never reads them.
            bool bOldEnableEvents = true;
            bool bOldScreenUpdating = true;

            if (!uiUpdates)
            {
                // The current settings are saved before they are changed, so the restore does not
                // turn on events or redraw that were already off.
                bOldEnableEvents = excelApplication.EnableEvents;
                bOldScreenUpdating = excelApplication.ScreenUpdating;

                excelApplication.EnableEvents = false;
                excelApplication.ScreenUpdating = false;
            }

            var cultureInfo = Thread.CurrentThread.CurrentCulture;

            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                XL.Range range = (worksheet == null) ?
                    excelApplication.Cells :
                    worksheet.Cells;

                InternalTableToRange(range, dataTable, createHeader, rowStart, columnStart);
            }
            catch (COMException ex)
            {
                // The edit-mode HRESULT becomes an OfficeException with a readable message; any
                // other COM error propagates unchanged.
                switch (ex.ErrorCode)
                {
                    case TYPE_E_EDIT_MODE:
                        throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                    default:
                        throw;
                }
            }
            finally
            {
                // The culture is restored before events and screen updating, all inside finally.
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }

                if (!uiUpdates)
                {
                    excelApplication.EnableEvents = bOldEnableEvents;
                    excelApplication.ScreenUpdating = bOldScreenUpdating;
                }
            }
        }

        /// <summary>
        /// Reads cellStart through cellEnd into a new DataTable. With ensureActive true, used by
        /// the overload without a worksheet, it first reactivates the startup workbook and sheet,
        /// because excelApplication.Range resolves against the active sheet. With a worksheet
        /// given, the range is taken from that sheet and activation is skipped. Range lookup
        /// failures become OfficeExceptions naming the range, and edit mode gets its own message.
        /// </summary>
        private DataTable InternalExportData(XL._Application excelApplication, bool ensureActive, string cellStart, string cellEnd, bool createHeader, XL._Worksheet worksheet = null)
        {
            DataTable dt = new DataTable();

            var cultureInfo = Thread.CurrentThread.CurrentCulture;

            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                XL.Range range;

                try
                {
                    if (ensureActive)
                    {
                        EnsureStartupWorkbookAndWorksheet();
                    }
                    range = worksheet == null ? excelApplication.Range[cellStart, cellEnd] : worksheet.Range[cellStart, cellEnd];
                }
                catch (COMException ex)
                {
                    switch (ex.ErrorCode)
                    {
                        case TYPE_E_EDIT_MODE:
                            throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                        default:
                            throw new OfficeException(String.Format(INVALID_CELL_RANGE, cellStart, cellEnd), ex);
                    }
                }

                // The conversion runs outside the inner catch, so COM errors while reading cell
                // values surface without being wrapped.
                InternalRangeToTable(range, dt, createHeader);
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }

            return dt;
        }

        /// <summary>
        /// Writes a DataTable into range using Excel's 1-based indices, treating rowStart and
        /// columnStart as 0-based offsets. Each counter is incremented before use, so offsets 0 and
        /// 0 start at cell (1,1). With a header, column names go on row rowStart+1 and the data
        /// starts one row lower. Example: rowStart 2, columnStart 1, header on, two columns and
        /// three rows put the names in B3:C3 and the data in B4:C6.
        /// </summary>
        private void InternalTableToRange(XL.Range range, DataTable dataTable, bool createHeader, int rowStart, int columnStart)
        {
            int iCounter = columnStart;

            if (createHeader)
            {
                foreach (DataColumn col in dataTable.Columns)
                {
                    ++iCounter;
                    range[rowStart + 1, iCounter] = col.ColumnName;
                }
            }

            // iOffset moves data rows below the header row when one was written.
            int iOffset = createHeader ? 1 : 0;

            int iRow = rowStart;
            foreach (DataRow row in dataTable.Rows)
            {
                ++iRow;
                // The column counter restarts for each row at the same left edge.
                iCounter = columnStart;

                foreach (DataColumn col in dataTable.Columns)
                {
                    ++iCounter;
                    // Every value is converted with Convert.ToString before assignment, so it is
                    // formatted by the current, possibly en-US, culture, and DBNull becomes an
                    // empty string.
                    object objValue = Convert.ToString(row[col]);
                    // Each cell is written by its own COM call, so the cost grows with rows times
                    // columns.
                    range[iRow + iOffset, iCounter] = objValue;
                }
            }
        }

        /// <summary>
        /// Fills dataTable with one column per range column and one row per range row, optionally
        /// taking the column names from the first row. Example: A1:C4 with createHeader gives three
        /// columns named from A1 to C1 and three rows from rows 2 to 4; without the header it gives
        /// four rows. A null range leaves the table untouched.
        /// </summary>
        private void InternalRangeToTable(XL.Range range, DataTable dataTable, bool createHeader)
        {
            if (range == null)
            {
                return;
            }

            // Determines the range properties.
            int iXlsRowCount = range.Rows.Count;
            // Counts are taken once from the range's rows and columns.
            int iXlsColumnCount = range.Columns.Count;

            // Determine the starting row to read the data from.
            int iStartRow = createHeader ? 2 : 1;
            //
            // Create data table columns that will hold the range data.
            // Also take the column names from the first row, if specified.
            //
            for (int column = 1; column <= iXlsColumnCount; column++)
            {
                // Without a header the column gets the default name assigned when it is added,
                // Column1, Column2 and so on.
                DataColumn dc = new DataColumn();
                if (createHeader)
                {
                    XL.Range xlsRange = (XL.Range)range[1, column];
                    // A header cell holding a formula contributes its formula text, otherwise its
                    // displayed text. Two equal header names make Columns.Add throw
                    // DuplicateNameException.
                    dc.ColumnName = (bool)xlsRange.HasFormula ?
                        xlsRange.FormulaLocal.ToString() :
                        xlsRange.Text.ToString();
                }
                dataTable.Columns.Add(dc);
            }

            // Transfer data from each range/row.
            for (int row = iStartRow; row <= iXlsRowCount; row++)
            {
                // The first data row is 2 when row 1 holds the header and 1 otherwise.
                DataRow dr = dataTable.NewRow();
                // Add each cell to the data row.
                for (int xlsColumn = 1; xlsColumn <= iXlsColumnCount; xlsColumn++)
                {
                    // Value2 returns the raw cell value, so dates arrive as serial numbers rather
                    // than DateTime values.
                    object objCellValue = ((XL.Range)range[row, xlsColumn]).Value2;
                    // DataRow columns are 0-based while Excel indices start at 1, hence xlsColumn
                    // - 1.
                    dr[xlsColumn - 1] = objCellValue;
                }
                dataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Maps Excel's main window handle to its process, so ReleaseOfficeInstance can wait for
        /// the process to exit or kill it. Process.GetProcessById throws ArgumentException when no
        /// process with that id is running, which the caller's catch handles.
        /// </summary>
        private Process GetExcelProcess(XL._Application excelApp)
        {
            int id;

            GetWindowThreadProcessId(excelApp.Hwnd, out id);
            return Process.GetProcessById(id);
        }

        #endregion //Private Methods

        #region Public Methods

        /// <summary>
        /// <para>Determines if office instance can be created based on the member state..</para>
        /// </summary>
        /// <returns><b>True</b> if the member state is valid, <b>False</b>otherwise.</returns>
        [MemberVisibility(MemberVisibilityLevel.SystemOnly)]
        public override bool CanCreateOfficeInstance()
        {
            // Only a non-empty workbook path is required here; whether the file exists is decided
            // later in CreateOfficeInstance together with Mode.
            if (!string.IsNullOrEmpty(this.Workbook.FilePath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates Excel COM instance.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SystemOnly)]
        public override void CreateOfficeInstance()
        {
            //
            // If mExcel is not null then there is an instance already created.
            //
            if (mExcel != null)
            {
                // A second call while connected does nothing, so a different workbook needs a
                // release first, as the Workbook setter does.
                return;
            }

            EnsureOffice();
            // The no-MUI flag is reset for each new instance and set again only if opening fails
            // with TYPE_E_INV_DATA_READ.
            mNoMUIPackMode = false;
            // The culture is captured before any switch so the finally block can restore the
            // caller's culture.
            var cultureInfo = Thread.CurrentThread.CurrentCulture;

            try
            {
                string strSaveFile = String.Empty;

                //
                // A new Excel instance opens or creates the workbook; otherwise bind to an opened workbook.
                //
                if (InstanceBehavior == OfficeInstanceBehavior.New)
                {
                    // An empty path counts as a missing file.
                    bool fileExists = !(mWorkbookFileName.IsEmpty) && File.Exists(mWorkbookFileName.FilePath);
                    // In Open mode a missing file is an error. In any other mode the missing file
                    // is created further down.
                    if (!fileExists &&
                        mOfficeFileMode == OfficeFileMode.Open)
                    {
                        throw new OfficeException(String.Format(FILE_NOT_FOUND, mWorkbookFileName.FilePath));
                    }

                    //
                    // New Excel application instance.
                    //
                    mCloseExcel = true;
                    // mCloseExcel is set first because this Excel belongs to the connector, and
                    // ReleaseOfficeInstance may quit it.
                    mExcel = (XL._Application)new XL.ApplicationClass();
                    // Cached alert and link settings are applied before the workbook opens, so
                    // they already cover prompts raised during Open.
                    UpdateApplicationProperties();
                    // Excel is shown while opening. The requested visibility is applied only after
                    // the workbook window has been checked further down.
                    mExcel.Visible = true;

                    object oMissingArg;
                    if (fileExists)
                    {
                        //
                        // Opening existing workbook.
                        //
                        oMissingArg = Type.Missing;

                        // Without a stored password or read-only flag, Type.Missing lets Excel use
                        // its defaults for those arguments. The stored password is converted from
                        // its SecureString only for this call.
                        object password = (mWorkbookPassword != null) ? mWorkbookPassword.FromSecureString() : oMissingArg;
                        object readOnly = mWorkbookReadOnly ?? oMissingArg;

                        //
                        // Try to open document, catch any issues with non exisitng Microsoft Language Packs.
                        //
                        try
                        {
                            // Arguments are positional: file name, UpdateLinks, ReadOnly, Format
                            // and Password, with the remaining ten left as Type.Missing.
                            mExcelWorkbook = mExcel.Workbooks.Open(mWorkbookFileName.FilePath,
                                                                   oMissingArg,
                                                                   readOnly,
                                                                   oMissingArg,
                                                                   password,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg,
                                                                   oMissingArg
                                                                   );
                        }
                        catch (COMException ex)
                        {
                            // TYPE_E_INV_DATA_READ is handled by retrying once under
                            // mNoMUIPackCulture and recording that in mNoMUIPackMode, so the later
                            // COM wrappers in this class also switch culture. Any other COM error,
                            // or a failure of the retry, propagates.
                            if (ex.ErrorCode == TYPE_E_INV_DATA_READ)
                            {
                                mNoMUIPackMode = true;
                                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;

                                mExcelWorkbook = mExcel.Workbooks.Open(mWorkbookFileName.FilePath,
                                                                       oMissingArg,
                                                                       readOnly,
                                                                       oMissingArg,
                                                                       password,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg,
                                                                       oMissingArg
                                                                       );
                            }
                            else
                            {
                                // Other COM errors leave this method through the outer finally,
                                // which restores the culture only when the no-MUI mode was set.
                                throw;
                            }
                        }
                    }
                    else
                    {
                        //
                        // Create a new workbook and save it with the provided name.
                        //

                        string directory = Path.GetDirectoryName(mWorkbookFileName.FilePath);
                        // Missing folders on the path are created so SaveAs can write the new
                        // file; a bare file name has an empty directory and skips this step.
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        oMissingArg = Type.Missing;

                        object bookFileName = mWorkbookFileName.FilePath;
                        object password = (mWorkbookPassword != null) ? mWorkbookPassword.FromSecureString() : oMissingArg;

                        //
                        // Try to create document, catch any issues with non exisitng Microsoft Language Packs.
                        //
                        try
                        {
                            // Workbooks.Add with xlWorksheet creates a workbook holding a single
                            // worksheet.
                            mExcelWorkbook = mExcel.Workbooks.Add(XL.XlSheetType.xlWorksheet);
                        }
                        catch (COMException ex)
                        {
                            // Same single retry under the en-US culture as for Open.
                            if (ex.ErrorCode == TYPE_E_INV_DATA_READ)
                            {
                                mNoMUIPackMode = true;
                                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;

                                mExcelWorkbook = mExcel.Workbooks.Add(XL.XlSheetType.xlWorksheet);
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // The new workbook is saved at once under the requested name, in
                        // OfficeInfo.ExcelDefaultFormat with exclusive access and the given
                        // password. The file therefore exists on disk, and the window caption
                        // carries the file name that the window search below looks for.
                        mExcelWorkbook.SaveAs(bookFileName,
                                              OfficeInfo.ExcelDefaultFormat,
                                              password,
                                              oMissingArg,
                                              oMissingArg, oMissingArg,
                                              XL.XlSaveAsAccessMode.xlExclusive,
                                              oMissingArg,
                                              oMissingArg,
                                              oMissingArg,
                                              oMissingArg,
                                              oMissingArg
                                              );
                    }
                }
                else
                {
                    //Bind to an already opened workbook without opening new instance of XL.
                    mExcelWorkbook = (XL._Workbook)Marshal.BindToMoniker(mWorkbookFileName.FilePath);
                    // The workbook object comes from Marshal.BindToMoniker on the file path, and
                    // mExcel is then taken from that workbook rather than created; cached alert
                    // and link settings are applied to it right after.
                    mExcel = mExcelWorkbook.Application;
                    UpdateApplicationProperties();

                    // An Excel found hidden is shown and marked as owned, so the release may quit
                    // it. An Excel that was already visible is left running when the connector
                    // releases.
                    if (!mExcel.Visible)
                    {
                        mExcel.Visible = true;
                        mCloseExcel = true;
                    }
                }

                //
                // First step is to determine a startup worksheet.
                //
                GetStartupWorksheet();

                //
                // Make the window of the workbook visible if it is hidden.
                //
                strSaveFile = Path.GetFileName(mWorkbookFileName.FilePath);
                // The window whose caption equals the file name, for example Budget.xlsx, is made
                // visible if it is hidden. The loop stops at the first match and does nothing when
                // no caption matches.
                if (!string.IsNullOrEmpty(strSaveFile))
                {
                    XL.Windows excelWindows = mExcel.Windows;
                    for (int i = 1; i <= excelWindows.Count; i++)
                    {
                        // Excel's Windows collection is 1-based and indexed through an object
                        // argument.
                        object oWindowIndex = i;
                        XL.Window window = excelWindows[oWindowIndex];
                        if (window.Caption.ToString() == strSaveFile)
                        {
                            if (window.Visible)
                            {
                                break;
                            }
                            window.Visible = true;
                            break;
                        }
                    }
                }

                // The connector counts as running from here on, once a workbook is open.
                mIsRunning = true;
                //
                // Set Excel instance to be visible/hidden.
                //
                mExcel.Visible = mVisible;

                //
                // Set an initial worksheet.
                //
                SetWorksheet();
                //
                // Attach Excel events.
                //
                AttachEvents();
            }
            finally
            {
                // The culture is restored only when the no-MUI mode was set, since only then was
                // it changed.
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }

            //
            // Excel does not notify us when the Excel main window is closed
            // by the user, so poll the main window for it.
            //
            mCancellationTokenSource = new CancellationTokenSource();
            // A new watcher thread and token source are created for each connection;
            // ReleaseOfficeInstance stops the thread by cancelling this source. The thread name
            // carries the component id so it can be told apart in diagnostics.
            mExcelQuitThread = new Thread(() => this.ExcelQuitWatcher(this.mCancellationTokenSource.Token));
            mExcelQuitThread.Name = $"Excel Quit Watcher - {ExtendedProperty.GetId(this)}";
            mExcelQuitThread.Start();
        }

        /// <summary>
        /// Closes Excel COM instance.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SystemOnly)]
        public override void ReleaseOfficeInstance()
        {
            // The lock serializes releases, for example a Workbook change against OnExcelQuit.
            // Whichever call enters second finds mExcel null and only traces.
            lock (mLock)
            {
                //
                // Check if Excel instance is still running.
                //
                if (mExcel == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.OFFICE, "Excel.ReleaseOfficeInstance: mExcel is already null, nothing to do.");
                    return;
                }

                var cultureInfo = Thread.CurrentThread.CurrentCulture;
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
                }

                try
                {
                    //
                    // Detach events.
                    //
                    if (mExcelEvents != null)
                    {
                        // The watcher is stopped only by cancellation and is not joined, so it may
                        // finish its current one-second sleep after this method returns.
                        if (mExcelQuitThread != null)
                        {
                            mCancellationTokenSource.Cancel();
                            mExcelQuitThread = null;
                        }

                        DetachEvents();
                    }

                    //
                    // Close the workbook according to the save mode.
                    //
                    if (mExcelWorkbook != null)
                    {
                        object saveMode;
                        // Only DoNotSave closes without saving. Save and any other mode value
                        // close with saving.
                        switch (mOfficeSaveMode)
                        {
                            case OfficeSaveMode.Save:
                                saveMode = true;
                                break;
                            case OfficeSaveMode.DoNotSave:
                                saveMode = false;
                                break;
                            default:
                                saveMode = true;
                                break;
                        }

                        // Only the SaveChanges argument is given; the file name and routing
                        // arguments stay Type.Missing.
                        mExcelWorkbook.Close(saveMode, Type.Missing, Type.Missing);
                    }
                }
                finally
                {
                    if (mNoMUIPackMode)
                    {
                        Thread.CurrentThread.CurrentCulture = cultureInfo;
                    }
                    // The token source is disposed even if closing the workbook threw; the cancel
                    // above has already been signalled.
                    mCancellationTokenSource?.Dispose();
                }


                //
                // Close Excel if connector opened it.
                //
                if (mCloseExcel)
                {
                    // Excel is quit only if the connector started or revealed it and no other
                    // workbooks remain open in it. If the user opened others, mCloseExcel is
                    // cleared and Excel keeps running.
                    if ((mExcel.Workbooks != null) &&
                        mExcel.Workbooks.Count > 0)
                    {
                        mCloseExcel = false;
                    }

                    if (mCloseExcel)
                    {
                        mExcel.Quit();

                        try
                        {
                            // After Quit the process gets up to ten checks 500 ms apart, about
                            // five seconds, to exit. If it is still alive after that it is killed.
                            Process proc = this.GetExcelProcess(mExcel);
                            bool processQuit = false;

                            for (int i = 0; i < 10; ++i)
                            {
                                Thread.Sleep(500);
                                if (proc.HasExited)
                                {
                                    Diagnostic.TraceVerbose(TraceCategory.OFFICE, "Excel.ReleaseOfficeInstance: process has closed.");
                                    processQuit = true;
                                    break;
                                }
                            }

                            if (!processQuit)
                            {
                                Diagnostic.TraceInfo(TraceCategory.OFFICE, "Excel.ReleaseOfficeInstance: Killing excel process.");
                                proc.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure here, such as the process already being gone, is traced
                            // and published but not thrown.
                            Diagnostic.TraceError(TraceCategory.OFFICE, "Excel.ReleaseOfficeInstance: Exception was caught when trying to close excel.");
                            Diagnostic.PublishException(ex);
                        }
                    }
                }

                //
                // Drop the COM references and collect them right away instead of
                // leaving them for the GC to collect later in time.
                //
                mExcelWorkbook = null;
                mExcel = null;

                mCloseExcel = false;
                mIsRunning = false;

                // The no-MUI flag belongs to one connection; clearing it means later wrappers use
                // the caller's culture until the next CreateOfficeInstance decides again.
                mNoMUIPackMode = false;

                // Two collect-and-wait rounds are run, so objects freed by the first round's
                // finalizers can be collected in the second and the dropped COM wrappers are
                // released now.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Called when initialization has been completed. At this point we can connect
        /// to Excel and do other processing.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SystemOnly)]
        public override void OnInitializationComplete(object sender)
        {
            // The flag is set before the base implementation runs, so it is already true for
            // anything the base does on completion.
            mCheckExcel = true;
            base.OnInitializationComplete(sender);
        }

        /// <summary>
        /// Opens specified workbook. Only available while not connected to a Excel COM instance.
        /// </summary>
        /// <param name="workbook">Workbook full file name to be opened.</param>
        [Description("Opens a new workbook using supplied file name.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void Open(string workbook)
        {
            // Whitespace-only names are rejected as well.
            if (String.IsNullOrWhiteSpace(workbook))
            {
                throw new ArgumentNullException("workbook");
            }

            // Read-only and password are cleared so options from an earlier Open overload are not
            // passed on. Assigning Workbook then runs the release-and-create cycle, and any
            // failure in it leaves this method as an exception.
            mWorkbookReadOnly = null;
            mWorkbookPassword = null;
            this.Workbook = workbook;
        }

        /// <summary>
        /// Safely opens specified workbook and provides error message for casuse of the failure. Only available while not connected to a Excel COM instance.
        /// </summary>
        /// <param name="workbook">Workbook full file name to be opened.</param>
        /// <param name="message">Result message for failed operation.</param>
        [Description("Opens a new workbook using supplied file name. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool Open(string workbook, out string message)
        {
            message = string.Empty;
            try
            {
                // Any exception, the ArgumentNullException and COM failures while connecting
                // included, is traced, published and returned as the message with false.
                this.Open(workbook);
                return true;
            }
            catch (Exception ex)
            {
                RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(this.Open)} - Exception thrown while opening workbook '{workbook}'.");
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Safely opens specified workbook and provides error message for casuse of the failure. Only available while not connected to a Excel COM instance.
        /// </summary>
        /// <param name="workbook">Workbook full file name to be opened.</param>
        /// <param name="readOnly">True will open the document in read-only mode.</param>
        /// <param name="password">Specifies a password to open the spreadsheet.</param>
        /// <param name="message">Result message for failed operation.</param>
        [Description("Opens a new workbook using supplied file name, read only property and password. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool Open(string workbook, bool readOnly, string password, out string message)
        {
            message = string.Empty;
            try
            {
                // Inside the try, a blank name ends as false with the exception's message instead
                // of being thrown.
                if (String.IsNullOrWhiteSpace(workbook))
                {
                    throw new ArgumentNullException("workbook");
                }

                // The options are stored before Workbook is assigned because CreateOfficeInstance,
                // called from the setter, reads them. A null password leaves the password unset.
                mWorkbookReadOnly = readOnly;
                mWorkbookPassword = (password != null) ? password.ToSecureString() : null;
                this.Workbook = workbook;
                return true;
            }
            catch (Exception ex)
            {
                RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(this.Open)} - Exception thrown while opening workbook '{workbook}'.");
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Closes currently opened workbook.
        /// </summary>
        [Description("Closes a currently opened workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override void Close()
        {
            // Assigning an empty path makes the Workbook setter release the instance, saving or
            // discarding changes according to Changes.
            this.Workbook = string.Empty;
        }

        /// <summary>
        /// Saves currently opened workbook.
        /// </summary>
        [Description("Saves currently opened workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void Save()
        {
            // With no workbook connected this is a silent no-op, unlike Save(out), which reports
            // it.
            if (mExcelWorkbook == null)
            {
                return;
            }

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                // Exceptions from Excel propagate after the culture has been restored.
                mExcelWorkbook.Save();
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Safely saves currently opened workbook and provides error message if any.
        /// </summary>
        /// <param name="message">Save failure message if any.</param>
        [Description("Saves currently opened workbook. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool Save(out string message)
        {
            if (mExcelWorkbook == null)
            {
                // Fixed text for the disconnected case; other failures return the exception's
                // message.
                message = "ExcelWorkbook is null.";
                return false;
            }

            message = string.Empty;
            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                // Any exception is turned into false plus its message after being traced and
                // published.
                mExcelWorkbook.Save();
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(Save)} - Exception thrown while saving workbook.");
                Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Saves currently opened workbook under a new file name.
        /// </summary>
        [Description("Saves currently opened workbook under a new file name.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void SaveAs(string fileName)
        {
            // The name is checked before the connection, so an empty name throws even while
            // disconnected, while a missing workbook is silently ignored.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (mExcelWorkbook == null)
            {
                return;
            }

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                object oNoParam = Type.Missing;
                // Only Filename and AccessMode are given. xlNoChange keeps the access mode, and
                // FileFormat is left as Type.Missing for Excel to choose.
                mExcelWorkbook.SaveAs(fileName,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      XL.XlSaveAsAccessMode.xlNoChange,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam
                                      );
            }
            catch (COMException)
            {
                throw;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Safely saves currently opened workbook under new file and provides error message in case of failure.
        /// </summary>
        /// <param name="fileName">New file name. Specify a valid path and a valid file name unless workbook already exists and has been saved before.</param>
        /// <param name="message">Error message while saving.</param>
        [Description("Saves currently opened workbook under a new file name. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool SaveAs(string fileName, out string message)
        {
            // Reported as false with a fixed message instead of being ignored as in
            // SaveAs(string).
            if (mExcelWorkbook == null)
            {
                message = "ExcelWorkbook is null.";
                return false;
            }

            message = string.Empty;
            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                // Inside the try, a blank name ends as false with the ArgumentNullException
                // message instead of throwing.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new ArgumentNullException("fileName");
                }

                object oNoParam = Type.Missing;
                mExcelWorkbook.SaveAs(fileName,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      XL.XlSaveAsAccessMode.xlNoChange,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam
                                      );
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(SaveAs)} - Exception thrown while saving workbook as '{fileName}'.");
                Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Saves currently opened workbook under new file name in the specified external format type.
        /// </summary>
        /// <param name="fileName">New file name. Specify a valid path and a valid file name unless workbook already exists and has been saved before.</param>
        /// <param name="saveAsType">The format to save the workbook in.</param>
        /// <param name="message">Error message upon failure.</param>
        [Description("Saves currently opened workbook under a new file name specifying the format to save. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool SaveAs(string fileName, SaveAsType saveAsType, out string message)
        {
            if (mExcelWorkbook == null)
            {
                message = "ExcelWorkbook is null.";
                return false;
            }

            message = string.Empty;
            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new ArgumentNullException("fileName");
                }

                object oNoParam = Type.Missing;
                // The component's SaveAsType is translated to Excel's XlFileFormat; values without
                // a mapping fall back to xlWorkbookDefault.
                var excelFormat = this.SaveAsTypeToFileFormat(saveAsType);

                mExcelWorkbook.SaveAs(fileName,
                                      excelFormat,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      XL.XlSaveAsAccessMode.xlNoChange,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam
                                      );
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(SaveAs)} - Exception thrown while saving workbook as '{fileName}'.");
                Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Saves currently opened workbook to XLSB format.
        /// </summary>
        [Description("Saves currently opened workbook to XLSB format.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void SaveAsXLSB(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (mExcelWorkbook == null)
            {
                return;
            }

            // The extension is forced to .xlsb, so C:\out\report.xlsx becomes C:\out\report.xlsb
            // and report becomes report.xlsb, matching the xlExcel12 format passed below.
            fileName = Path.ChangeExtension(fileName, ".xlsb");

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                object oNoParam = Type.Missing;
                // xlExcel12 is the binary workbook format; the file name and format are the only
                // arguments besides the access mode.
                mExcelWorkbook.SaveAs(fileName,
                                      XL.XlFileFormat.xlExcel12,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      XL.XlSaveAsAccessMode.xlNoChange,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam
                                      );
            }
            catch (COMException)
            {
                throw;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Saves currently opened workbook to XLSB format and provides error message in case of failure.
        /// </summary>
        [Description("Saves currently opened workbook to XLSB format. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool SaveAsXLSB(string fileName, out string message)
        {
            // The disconnected case is checked before the name.
            if (mExcelWorkbook == null)
            {
                message = "ExcelWorkbook is null.";
                return false;
            }

            message = string.Empty;

            // This check sits outside the try block, so an empty name throws ArgumentNullException
            // instead of returning false.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            fileName = Path.ChangeExtension(fileName, ".xlsb");

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                object oNoParam = Type.Missing;
                mExcelWorkbook.SaveAs(fileName,
                                      XL.XlFileFormat.xlExcel12,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      XL.XlSaveAsAccessMode.xlNoChange,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam,
                                      oNoParam
                                      );
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(SaveAsXLSB)} - Exception thrown while saving workbook as '{fileName}'.");
                Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Gets Excel Workbook Active Sheet cell value.
        /// </summary>
        [Description("Returns current workbook active worksheet cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public string GetCellValue(string cell)
        {
            // An empty address is traced and rejected before any COM work.
            if (String.IsNullOrEmpty(cell))
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, "Excel.GetCellValue: Passed in cell value is null or empty.");
                throw new ArgumentNullException("cell");
            }

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                XL.Range range;

                try
                {
                    // Reactivating the startup workbook and sheet first makes an address such as
                    // B7 refer to that sheet, since mExcel.Range resolves against the active
                    // sheet.
                    EnsureStartupWorkbookAndWorksheet();
                    range = mExcel.Range[cell, cell];
                }
                catch (COMException ex)
                {
                    switch (ex.ErrorCode)
                    {
                        case TYPE_E_EDIT_MODE:
                            throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                        default:
                            // Any other COM error during activation or lookup becomes an
                            // OfficeException naming the cell.
                            throw new OfficeException(String.Format(INVALID_CELL, cell), ex);
                    }
                }

                if (range != null)
                {
                    // Value with Type.Missing returns dates as DateTime rather than serial
                    // numbers. Convert.ToString turns an empty cell's null into an empty string
                    // and formats numbers and dates with the current culture, which is en-US in
                    // no-MUI mode.
                    object objValue = range.Value[Type.Missing];
                    return Convert.ToString(objValue);
                }
                // A null range gives an empty string, the same as an empty cell.
                return string.Empty;
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Sets Excel Workbook Active Sheet cell value.
        /// </summary>
        [Description("Sets current workbook active worksheet cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void SetCellValue(string cell, string cellValue)
        {
            if (String.IsNullOrEmpty(cell))
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, "Excel.SetCellValue: Passed in cell value is null or empty.");
                throw new ArgumentNullException("cell");
            }

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                XL.Range range;

                try
                {
                    // Same activation as GetCellValue, so the address refers to the startup sheet.
                    EnsureStartupWorkbookAndWorksheet();
                    range = mExcel.Range[cell, cell];
                }
                catch (Exception ex)
                {
                    // Every failure while activating or resolving the address becomes the
                    // invalid-cell OfficeException, whatever its cause.
                    OfficeException officeEx = new OfficeException(String.Format(INVALID_CELL, cell), ex);
                    throw officeEx;
                }

                try
                {
                    // Edit mode is recognised here, on the write, and gets its own message; other
                    // COM errors propagate unchanged.
                    range.Value[Type.Missing] = cellValue;
                }
                catch (COMException ex)
                {
                    switch (ex.ErrorCode)
                    {
                        case TYPE_E_EDIT_MODE:
                            throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                        default:
                            throw;
                    }
                }
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Copies the DataTable into the Excel Workbook Active Sheet.
        /// If strart position is not specified data is copied on top of the Workbook.
        /// </summary>
        /// <param name="dataTable">DataTable to be copied into the Workbook.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        /// <param name="rowStart">Row number from where importing the data. First row is "0".</param>
        /// <param name="columnStart">Column number from where importing the data. First column is "0".</param>
        [Description("Imports .NET data table into current workbook (row and column are 0-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ImportData(DataTable dataTable, bool createHeader, int rowStart, int columnStart)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }
            // Delegates with uiUpdates true, so Excel keeps redrawing and raising events during
            // the write.
            ImportData(dataTable, createHeader, rowStart, columnStart, true);
        }

        /// <summary>
        /// Copies the DataTable into the Excel Workbook Active Sheet.
        /// If strart position is not specified data is copied on top of the Workbook.
        /// </summary>
        /// <param name="dataTable">DataTable to be copied into the Workbook.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        /// <param name="rowStart">Row number from where importing the data. First row is "0".</param>
        /// <param name="columnStart">Column number from where importing the data. First column is "0".</param>
        /// <param name="uiUpdates">Updates to the UI will be done if set to true.</param>                
        [Description("Imports .NET data table into current workbook with or without updating the UI (row and column are 0-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ImportData(DataTable dataTable, bool createHeader, int rowStart, int columnStart, bool uiUpdates)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // A null worksheet makes InternalImportData write into mExcel.Cells, the active sheet
            // of whichever workbook is active. Unlike ExportData, this path does not call
            // EnsureStartupWorkbookAndWorksheet first.
            this.InternalImportData(mExcel, null, dataTable, createHeader, rowStart, columnStart, uiUpdates);
        }

        /// <summary>
        /// Copies the DataTable into the Excel Workbook Sheet.
        /// If strart position is not specified data is copied on top of the Workbook.
        /// </summary>
        /// <param name="worksheet">Worksheet where the copying will be done.</param>
        /// <param name="dataTable">DataTable to be copied into the Workbook.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        /// <param name="rowStart">Row number from where importing the data. First row is "0".</param>
        /// <param name="columnStart">Column number from where importing the data. First column is "0".</param>
        [Description("Imports .NET data table into the specified worksheet (row and column are 0-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ImportData(XL._Worksheet worksheet, DataTable dataTable, bool createHeader, int rowStart, int columnStart)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }
            // Delegates with uiUpdates true.
            ImportData(worksheet, dataTable, createHeader, rowStart, columnStart, true);
        }

        /// <summary>
        /// Copies the DataTable into the Excel Workbook Sheet.
        /// If strart position is not specified data is copied on top of the Workbook.
        /// </summary>
        /// <param name="worksheet">Worksheet where the copying will be done.</param>
        /// <param name="dataTable">DataTable to be copied into the Workbook.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        /// <param name="rowStart">Row number from where importing the data. First row is "0".</param>
        /// <param name="columnStart">Column number from where importing the data. First column is "0".</param>
        /// <param name="uiUpdates">Updates to the UI will be done if set to true.</param>        
        [Description("Imports .NET data table into the specified worksheet with or without updating the UI (row and column are 0-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ImportData(XL._Worksheet worksheet, DataTable dataTable, bool createHeader, int rowStart, int columnStart, bool uiUpdates)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // The worksheet's own Application is used, so a sheet from any Excel instance can be
            // filled, not just the connected one.
            this.InternalImportData(worksheet.Application, worksheet, dataTable, createHeader, rowStart, columnStart, uiUpdates);
        }

        /// <summary>
        /// Exports the current Excel Workbook into a DataTable.
        /// </summary>
        /// <param name="cellStart">Start cell.</param>
        /// <param name="cellEnd">End cell.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        [Description("Exports current workbook into .NET data table (row and column are 1-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public DataTable ExportData(string cellStart, string cellEnd, bool createHeader)
        {
            if (string.IsNullOrEmpty(cellStart))
            {
                throw new ArgumentNullException("cellStart");
            }
            if (string.IsNullOrEmpty(cellEnd))
            {
                throw new ArgumentNullException("cellEnd");
            }
            // ensureActive is true, so the startup workbook and sheet are reactivated and
            // addresses such as A1 and D20 refer to them.
            return this.InternalExportData(mExcel, true, cellStart, cellEnd, createHeader);
        }

        /// <summary>
        /// Exports the Excel Sheet into a DataTable.
        /// </summary>
        /// <param name="worksheet">Worksheet where the copying will be done.</param>
        /// <param name="cellStart">Start cell.</param>
        /// <param name="cellEnd">End cell.</param>
        /// <param name="createHeader">Header is crated if set to True.</param>
        [Description("Exports specified worksheet into .NET data table (row and column are 1-based).")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public DataTable ExportData(XL._Worksheet worksheet, string cellStart, string cellEnd, bool createHeader)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (string.IsNullOrEmpty(cellStart))
            {
                throw new ArgumentNullException("cellStart");
            }
            if (string.IsNullOrEmpty(cellEnd))
            {
                throw new ArgumentNullException("cellEnd");
            }
            // ensureActive is false, so the range is read from the given worksheet whatever is
            // active in Excel.
            return this.InternalExportData(worksheet.Application, false, cellStart, cellEnd, createHeader, worksheet);
        }

        /// <summary>
        /// Exports the range between <i>cellStart</i> and <i>cellEnd</i> into the provided table.
        /// Only the columns whose names the export table already holds are filled; DBNull values
        /// are replaced with an empty string.
        /// </summary>
        /// <param name="worksheet">The worksheet housing the table.</param>
        /// <param name="cellStart">The first cell where data exists.</param>
        /// <param name="cellEnd">The last cell where data exists.</param>
        /// <param name="createHeader">Indicates if the first row of the range holds the column names.</param>
        /// <param name="exportTable">The table to export the data into.</param>
        [Description("Exports a range between cell start and cell end from the specified worksheet into the provided .NET data table. This method only retains data for column names found in the provided data table. This method replaces DBNull.Values with String.Empty in the result table. If createHeader is set to True, the method names the columns in the table based on the first row in the range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ExportData(XL._Worksheet worksheet, string cellStart, string cellEnd, bool createHeader, ref DataTable exportTable)
        {
            if (exportTable == null)
            {
                throw new ArgumentNullException("exportTable");
            }

            if (string.IsNullOrEmpty(cellStart))
            {
                throw new ArgumentNullException("cellStart");
            }
            if (string.IsNullOrEmpty(cellEnd))
            {
                throw new ArgumentNullException("cellEnd");
            }

            // A null worksheet is caught by the inner ExportData overload, which throws
            // ArgumentNullException.
            DataTable dtSource;
            // Load up the datatable.
            dtSource = this.ExportData(worksheet, cellStart, cellEnd, createHeader);

            // Move the data from our spreadsheet only if their is a valid column name on the export table.
            foreach (DataColumn col in dtSource.Columns)
            {
                // The two traces list the source and target column names, which shows at verbose
                // level why a column was or was not copied.
                Diagnostic.TraceVerbose(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(ExportData)} - Workbook: '{dtSource.TableName}', Column: '{col.ColumnName}'.");
            }

            foreach (DataColumn col in exportTable.Columns)
            {
                Diagnostic.TraceVerbose(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(ExportData)} - Export Table: '{exportTable.TableName}', Column: '{col.ColumnName}'.");
            }

            // For each row from the source table.
            foreach (DataRow dr in dtSource.Rows)
            {
                // A row is added for every source row, even when no column name matches, in which
                // case it holds only default values.
                DataRow myRow = exportTable.NewRow();
                // Loop through each column.
                foreach (DataColumn col in dtSource.Columns)
                {
                    // Source names are trimmed before matching, so a header of ' Amount ' fills
                    // the export column Amount.
                    string name = col.ColumnName.Trim();
                    if (exportTable.Columns.Contains(name))
                    {
                        // here we check to see if the data rows contains dbNull value & replace it with
                        // an empty string.
                        if (dr[col.ColumnName] == DBNull.Value)
                        {
                            // Empty cells arrive as DBNull and are stored as empty strings, so the
                            // target column must accept a string value.
                            myRow[name] = string.Empty;
                        }
                        else
                        {
                            // Other values are assigned as read through Value2; the DataRow
                            // converts them to the target column's type or throws if it cannot.
                            myRow[name] = dr[col.ColumnName];
                        }
                    }
                }
                exportTable.Rows.Add(myRow);
            }
        }

        /// <summary>
        /// Executes Excel macro or function.
        /// </summary>
        /// <param name="macroName">Macro/function name.</param>
        [Description("Runs a Visual Basic macro or calls a function.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public object RunMacro(string macroName)
        {
            // Passing null for all five parameters means every argument is omitted.
            return RunMacro(macroName, null, null, null, null, null);
        }

        /// <summary>
        /// Executes Excel macro or function.
        /// </summary>
        /// <param name="macroName">Macro/function name.</param>
        /// <param name="param1">Param1 is optional.</param>
        /// <param name="param2">Param2 is optional.</param>
        /// <param name="param3">Param3 is optional.</param>
        /// <param name="param4">Param4 is optional.</param>
        /// <param name="param5">Param5 is optional.</param>
        [Description("Runs a Visual Basic macro or calls a function. All param1-param5 parameters are optional.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public object RunMacro(string macroName, object param1, object param2, object param3, object param4, object param5)
        {
            if (String.IsNullOrEmpty(macroName))
            {
                throw new ArgumentNullException("macroName");
            }
            // Unlike most helpers, this requires mExcel and throws an OfficeException when no
            // instance exists.
            if (mExcel == null)
            {
                throw new OfficeException(String.Format(NO_COM_INSTANCE, "Excel"));
            }

            object oNoParam = Type.Missing;
            // Null parameters become Type.Missing, so Excel treats them as not supplied.
            param1 = (param1 == null) ? oNoParam : param1;
            param2 = (param2 == null) ? oNoParam : param2;
            param3 = (param3 == null) ? oNoParam : param3;
            param4 = (param4 == null) ? oNoParam : param4;
            param5 = (param5 == null) ? oNoParam : param5;

            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            if (mNoMUIPackMode)
            {
                Thread.CurrentThread.CurrentCulture = mNoMUIPackCulture;
            }

            try
            {
                // Application.Run takes the macro name and thirty optional arguments. The first
                // five carry param1 to param5, the rest are Type.Missing, and whatever Run returns
                // is passed back.
                return mExcel.Run(macroName,
                                  param1,
                                  param2,
                                  param3,
                                  param4,
                                  param5,
                                  oNoParam, oNoParam, oNoParam, oNoParam, oNoParam,
                                  oNoParam, oNoParam, oNoParam, oNoParam, oNoParam,
                                  oNoParam, oNoParam, oNoParam, oNoParam, oNoParam,
                                  oNoParam, oNoParam, oNoParam, oNoParam, oNoParam,
                                  oNoParam, oNoParam, oNoParam, oNoParam, oNoParam
                                  );
            }
            finally
            {
                if (mNoMUIPackMode)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Finds a chart object by name on the worksheet and copies it to the clipboard. Null
        /// arguments, a chart that cannot be found and any exception all return false with a
        /// message, and exceptions are also traced and published, so the method never throws.
        /// </summary>
        [Description("Returns a chart from a spreadsheet")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool CopyChart(XL.Worksheet worksheet, string chartName, out string message)
        {
            if (chartName == null)
            {
                message = "chartName not initialized";
                return false;
            }

            if (worksheet == null)
            {
                message = "worksheet not initialized";
                return false;
            }

            try
            {
                // ChartObjects with Type.Missing returns the whole collection. The `as` casts and
                // the null-conditional call turn any unexpected result into null, which is
                // reported as not found.
                XL.ChartObject chartObject = (worksheet.ChartObjects(Type.Missing) as XL.ChartObjects)?.Item(chartName) as XL.ChartObject;

                if (chartObject == null)
                {
                    message = "Chart '" + chartName + "' was not found.";
                    return false;
                }

                // The chart is copied to the clipboard; the method itself hands nothing else back.
                chartObject.Copy();

                message = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.OFFICE, "Excel.CopyChart - Exception thrown while attempting to get chart from a worksheet.");
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Attempts to cast an object to a Range.
        /// </summary>
        /// <param name="obj">The object to be casted.</param>
        /// <param name="range">The Range that the object has been casted to.</param>
        /// <returns><b>True</b> if object is a Range, <b>False</b> otherwise.</returns>
        [Description("Casts an object to a Range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool TryCastToRange(object obj, out XL.Range range)
        {
            // A plain `as` test: a null obj or a COM object that does not support Range gives null
            // and false.
            range = obj as XL.Range;
            return range != null;
        }

        /// <summary>
        /// Attempts to cast an object to a _Worksheet.
        /// </summary>
        /// <param name="obj">The object to be casted.</param>
        /// <param name="worksheet">The _Worksheet that the object has been casted to.</param>
        /// <returns><b>True</b> if object is a _Worksheet, <b>False</b> otherwise.</returns>
        [Description("Casts an object to a _Worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool TryCastToWorksheet(object obj, out XL._Worksheet worksheet)
        {
            // A chart sheet or a null obj gives null and false.
            worksheet = obj as XL._Worksheet;
            return worksheet != null;
        }

        /// <summary>
        /// Attempts to cast an object to a _Workbook.
        /// </summary>
        /// <param name="obj">The object to be casted.</param>
        /// <param name="workbook">The _Workbook that the object has been casted to.</param>
        /// <returns><b>True</b> if object is a _Workbook, <b>False</b> otherwise.</returns>
        [Description("Casts an object to a _Workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool TryCastToWorkbook(object obj, out XL._Workbook workbook)
        {
            // Same `as` test for workbooks.
            workbook = obj as XL._Workbook;
            return workbook != null;
        }

        /// <summary>
        /// Gets the active Cell Column and Row from the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The Worksheet to get the value from.</param>
        /// <param name="column">The Column.</param>
        /// <param name="row">The Row.</param>
        /// <returns>A string representing the cell address where cell column letter and Row</returns>
        [Description("Gets the active cell column and row from the specified worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public string CellGetActive(XL._Worksheet worksheet, out string column, out int row)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            column = string.Empty;
            row = 0;

            // Only the worksheet's Application is used, so the result is the active cell of
            // whatever sheet is active there, which need not be this worksheet. Example: column 28
            // and row 5 give AB, 5 and the address AB5.
            column = this.ColumnGetLetter(worksheet.Application.ActiveCell.Column);
            row = worksheet.Application.ActiveCell.Row;

            return string.Format("{0}{1}", column, row);
        }

        /// <summary>
        /// Gets the cell value from the specified worksheet. If the cell is empty String.Empty is returned.
        /// </summary>
        /// <param name="worksheet">The Worksheet to get the value from.</param>
        /// <param name="column">The Column.</param>
        /// <param name="row">The Row.</param>
        /// <returns>Value of the cell specified.</returns>
        [Description("Gets the cell value from the specified worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public string CellGetValue(XL._Worksheet worksheet, string column, int row)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(column))
            {
                throw new ArgumentNullException("column");
            }

            // Column C and row 7 give C7. The row is not range-checked, so 0 or a negative row
            // fails inside WorksheetGetRange with an OfficeException.
            string cell = string.Format("{0}{1}", column, row);

            XL.Range range;

            // WorksheetGetRange throws on failure rather than returning false, so errors propagate
            // as OfficeException.
            this.WorksheetGetRange(worksheet, cell, cell, out range);

            string retValue = string.Empty;

            if (range != null)
            {
                // Convert.ToString turns an empty cell's null value into an empty string.
                retValue = Convert.ToString(range.Value[Missing]);
            }

            return retValue;
        }

        /// <summary>
        /// Sets the cell value for the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The Worksheet to set the value for.</param>
        /// <param name="column">The Column.</param>
        /// <param name="row">The Row.</param>
        /// <param name="value">The value to be set.</param>
        [Description("Sets the cell value for the specified worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void CellSetValue(XL._Worksheet worksheet, string column, int row, string value)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(column))
            {
                throw new ArgumentNullException("column");
            }

            string cell = string.Format("{0}{1}", column, row);

            XL.Range range;

            try
            {
                // Any exception from the lookup, including the OfficeException WorksheetGetRange
                // already built, is wrapped once more in the invalid-cell OfficeException.
                this.WorksheetGetRange(worksheet, cell, cell, out range);
            }
            catch (Exception ex)
            {
                OfficeException officeEx = new OfficeException(string.Format(INVALID_CELL, cell), ex);
                throw officeEx;
            }

            try
            {
                // Edit mode shows up here, on the write, and gets its own message.
                range.Value[Missing] = value;
            }
            catch (COMException ex)
            {
                switch (ex.ErrorCode)
                {
                    case TYPE_E_EDIT_MODE:
                        throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Converts a Column number into a letter (A, B, C, etc., AA, etc.).
        /// </summary>
        /// <param name="columnNumber">The column number.</param>
        /// <returns>A string representing the column letter.</returns>
        [Description("Converts a column number (1-based) to an Excel column letter.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public string ColumnGetLetter(int columnNumber)
        {
            // Converts a number to Excel's letter form, base 26 with digits 1 to 26. Each step
            // takes (n-1) mod 26 as a letter from A to Z. Example 28: modulo 1 gives B and the
            // remainder becomes 1; then modulo 0 gives A and it becomes 0, so AB. Example 26:
            // modulo 25 gives Z, then 0, so Z. Zero or a negative number returns an empty string.
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                char temp = Convert.ToChar(65 + modulo); // 65=A
                // Letters are prepended because the least significant one is found first.
                columnName = string.Concat(temp, columnName);
                // Subtracting modulo before dividing carries the 1-to-26 digit correctly; for 52
                // the modulo is 25 (Z) and (52-25)/26 is 1 (A), giving AZ.
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Converts a Column letter into a number (A=1, B=2, etc., AA, etc.).
        /// </summary>
        /// <param name="columnLetter">The column letter.</param>
        /// <returns>An int representing the column number.</returns>
        [Description("Converts an Excel column letter to a 1-based column number.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public int ColumnGetNumber(string columnLetter)
        {
            if (string.IsNullOrWhiteSpace(columnLetter))
            {
                throw new ArgumentNullException("columnLetter");
            }

            // Upper-casing first lets ab and AB both give 28.
            string column = columnLetter.ToUpper();
            int columnNumber = 0;

            for (int index = 0; index < column.Length; index++)
            {
                // Horner's scheme: shift by one base-26 place, then add the letter's value from 1
                // to 26. AB gives 0*26+1 = 1, then 1*26+2 = 28; Z gives 26 and AA gives 27.
                columnNumber *= 26;
                columnNumber += (Convert.ToInt32(Convert.ToChar(column.Substring(index, 1))) - 'A' + 1);
            }

            return columnNumber;
        }

        /// <summary>
        /// Shows or Hides the specified column.
        /// </summary>
        /// <param name="worksheet">Worksheet from which to show/hide the column.</param>
        /// <param name="columnLetter">Column index to be show or hidden.</param>
        [Description("Shows/Hides a column in a worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void ColumnShowHide(XL._Worksheet worksheet, string columnLetter, bool visible)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(columnLetter))
            {
                throw new ArgumentNullException("columnLetter");
            }

            XL.Range columnHeaderRange;
            // The row-1 cell of the column, for example D1, is used to reach the column, and
            // EntireColumn widens it so Hidden applies to the whole column. A bad letter makes
            // WorksheetGetRange throw an OfficeException.
            if (this.WorksheetGetRange(worksheet, string.Format("{0}1", columnLetter), null, out columnHeaderRange))
            {
                columnHeaderRange.EntireColumn.Hidden = !visible;
            }
        }

        /// <summary>
        /// Inserts a column into a worksheet, after the column specified.
        /// </summary>
        /// <param name="worksheet">Worksheet in to which the column is to be inserted.</param>
        /// <param name="columnLetter">The column letter to insert the column after.</param>
        /// <param name="insertFormatOrigin">The insert format of the column to be inserted.</param>
        /// <returns>A bool indicating whether or not insertion was successful.</returns>
        [Description("Inserts a column into a worksheet, after the column specified.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool ColumnInsert(XL._Worksheet worksheet, string columnLetter, XL.XlInsertFormatOrigin insertFormatOrigin)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(columnLetter))
            {
                throw new ArgumentNullException("columnLetter");
            }

            try
            {
                XL.Range columnHeader;
                // Excel's Insert on an entire column with xlShiftToRight puts the new column at
                // that letter and moves the existing column and all to its right one place right.
                // insertFormatOrigin chooses whether formatting comes from the left or the right
                // neighbour.
                if (this.WorksheetGetRange(worksheet, string.Format("{0}1", columnLetter), null, out columnHeader))
                {
                    columnHeader.EntireColumn.Insert(XL.XlInsertShiftDirection.xlShiftToRight, insertFormatOrigin);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures, including the OfficeException for a bad letter, are published and
                // reported as false.
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes a specified column from the worksheet.
        /// </summary>
        /// <param name="worksheet">Worksheet from which the column is to be deleted.</param>
        /// <param name="columnLetter">The column be deleted.</param>
        /// <returns>A bool indicating whether or not deletion was successful.</returns>
        [Description("Deletes the specified column from a worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool ColumnDelete(XL._Worksheet worksheet, string columnLetter)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(columnLetter))
            {
                throw new ArgumentNullException("columnLetter");
            }

            try
            {
                XL.Range columnHeader;
                if (this.WorksheetGetRange(worksheet, string.Format("{0}1", columnLetter), null, out columnHeader))
                {
                    // Deleting the entire column shifts the columns to its right one place left.
                    columnHeader.EntireColumn.Delete(XL.XlDeleteShiftDirection.xlShiftToLeft);
                }
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the AutoFilter property of a Range object so that only the rows with the specified data appear,
        /// and returns the filtered range.
        /// </summary>
        /// <param name="range">Range to do AutoFilter</param>
        /// <param name="columnNumber">The column to do AutoFilter on</param>
        /// <param name="filterText">The text to do filtering on</param>
        /// <param name="filterOperator">The operator used to create a filter with criteria</param>
        /// <param name="visibleDropdown">True to display filtering dropdown, false to hide</param>
        /// <returns>The filtered range</returns>
        [Description("Sets the AutoFilter property for a single column and returns the filtered range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL.Range RangeSetAutoFilter(XL.Range range, int columnNumber, string filterText, XL.XlAutoFilterOperator filterOperator, bool visibleDropdown)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // AutoFilter takes Field, Criteria1, Operator, Criteria2 and VisibleDropDown.
            // columnNumber is the 1-based field inside the range and filterText the first
            // criterion, so 2 and >100 keep the rows whose second column exceeds 100.
            range.AutoFilter(columnNumber, filterText, filterOperator, Missing, visibleDropdown);

            // SpecialCells with xlCellTypeVisible returns the cells still showing after the
            // filter, the filtered-out rows excluded.
            return range.SpecialCells(XL.XlCellType.xlCellTypeVisible, XL.XlSpecialCellsValue.xlLogical);
        }

        /// <summary>
        /// Clears the AutoFilter properties for the range (worksheet).
        /// </summary>
        /// <param name="range">Range to clear AutoFilter</param>
        [Description("Clears the AutoFilter properties for the range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeClearAutoFilter(XL.Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // AutoFilterMode false removes the filter and its drop-downs from the whole worksheet
            // that owns the range, not only from this range.
            range.Worksheet.AutoFilterMode = false;
        }

        /// <summary>
        /// Clears format for the specified range.
        /// </summary>
        /// <param name="range">The range to clear the formats of.</param>
        [Description("Clears format for the specified range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeClearFormats(XL.Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // Only formatting is removed; values and formulas stay.
            range.ClearFormats();
        }

        /// <summary>
        /// Sets the Background Color for a range.
        /// </summary>
        /// <param name="range">The range to change the background color.</param>
        /// <param name="backgroundColor">The color to set the background color of the range to.</param>
        [Description("Sets the Background Color for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeSetBackgroundColor(XL.Range range, Color backgroundColor)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // ColorTranslator.ToOle packs the colour into the integer form used by OLE and Excel,
            // red in the low byte, so Color.Red becomes 255. The alpha channel is dropped.
            range.Interior.Color = System.Drawing.ColorTranslator.ToOle(backgroundColor);
        }

        /// <summary>
        /// Sets the Font for a range.
        /// </summary>
        /// <param name="range">The range to change the font.</param>
        /// <param name="font">Font to be used in the cells in the range.</param>
        /// <param name="color">Color to be used for the cell's font color.</param>
        [Description("Sets the Font for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeSetFont(XL.Range range, Font font, Color color)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            // Only name, size, bold and colour are copied; italic, underline and strikeout from
            // the Font are not applied. font.Size is in the font's own Unit, which matches Excel's
            // points only when that Unit is Point.
            range.Font.Name = font.Name;
            range.Font.Size = font.Size;
            range.Font.Bold = font.Bold;
            range.Font.Color = System.Drawing.ColorTranslator.ToOle(color);
        }

        /// <summary>
        /// Gets the address bounds for a range.
        /// </summary>
        /// <param name="range">The range to get the boundaries for.</param>
        /// <param name="cellStart">The beginning address of the range.</param>
        /// <param name="cellEnd">The ending address of the range.</param>
        [Description("Gets the address bounds for a range - returns in A1 notation format.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeGetCoordinates(XL.Range range, out string cellStart, out string cellEnd)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // get_Address with both absolute flags false, A1 style and no external reference gives
            // an address without dollar signs, such as B2:D9, split into B2 and D9. A single cell
            // C3 has no colon, so both outputs are C3; a multi-area address such as A1:B2,D4:E5
            // splits into A1 and B2,D4.
            string[] coords = range.get_Address(false, false, XL.XlReferenceStyle.xlA1, false, Missing).Split(':');
            cellStart = coords[0];
            cellEnd = coords.Length > 1 ? coords[1] : coords[0];
        }

        /// <summary>
        /// Sets the column width for a range.
        /// </summary>
        /// <param name="range">The range to set the column width on.</param>
        /// <param name="width">The width to set the column to.</param>
        [Description("Sets the column width for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeSetColumnWidth(XL.Range range, double width)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // Excel measures ColumnWidth in characters of the standard font, not in points.
            range.ColumnWidth = width;
        }

        /// <summary>
        /// Gets the column width for a range.
        /// </summary>
        /// <param name="range">The range to set the column width on.</param>
        /// <param name="width">The width to deliver the column width to.</param>
        [Description("Gets the column width for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeGetColumnWidth(XL.Range range, out double width)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // ColumnWidth comes back as an object and is unboxed to double. Excel reports null
            // when the columns in the range differ in width, and the cast then throws.
            width = (double)range.ColumnWidth;
        }

        /// <summary>
        /// Sets the row height for a range.
        /// </summary>
        /// <param name="range">The range to set the row height on.</param>
        /// <param name="height">The height to set the row to.</param>
        [Description("Sets the row height for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeSetRowHeight(XL.Range range, double height)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // Excel measures RowHeight in points.
            range.RowHeight = height;
        }

        /// <summary>
        /// Gets the row height for a range.
        /// </summary>
        /// <param name="range">The range to set the row height on.</param>
        /// <param name="height">The height to deliver the row height to.</param>
        [Description("Gets the row height for a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeGetRowHeight(XL.Range range, out double height)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // RowHeight is unboxed the same way; Excel reports null when the rows in the range
            // differ in height, and the cast then throws.
            height = (double)range.RowHeight;
        }

        /// <summary>
        /// Sort a defined range.
        /// </summary>
        /// <param name="range">The range to be sorted</param>
        /// <param name="key1">The first column used to sort records</param>
        /// <param name="order1">Sort order for key1: xlAscending or xlDescending. Default value is xlAscending.</param>
        /// <param name="key2">The second column used to sort records</param>
        /// <param name="order2">Sort order for key2: xlAscending or xlDescending.</param>
        /// <param name="key3">The third column used to sort records</param>
        /// <param name="order3">Sort order for key3: xlAscending or xlDescending.</param>
        /// <param name="header">Contains header info. Default value is xlNo</param>
        /// <param name="caseSensitive">True for a case-sensitive sort. Default value is false.</param>
        /// <param name="sortOrientation">Sort top-to-bottom (xlSortRows) or left-to-right (xlSortColumns). Default value is xlSortRows.</param>
        /// <param name="sortMethod">The ordering to be used for text sorts. Default value is xlPinYin (use the Pin Yin phonetic sort order).</param>
        /// <param name="option1">The sort option to be used with key1:  xlSortNormal or xlSortTextAsNumbers</param>
        /// <param name="option2">The sort option to be used with key2:  xlSortNormal or xlSortTextAsNumbers</param>
        /// <param name="option3">The sort option to be used with key3:  xlSortNormal or xlSortTextAsNumbers</param>
        [Description("Sort a range.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeSort(XL.Range range, XL.Range key1, XL.XlSortOrder order1, XL.Range key2, XL.XlSortOrder order2, XL.Range key3, XL.XlSortOrder order3, XL.XlYesNoGuess header, bool caseSensitive, XL.XlSortOrientation sortOrientation, XL.XlSortMethod sortMethod, XL.XlSortDataOption option1, XL.XlSortDataOption option2, XL.XlSortDataOption option3)
        {
            // All three keys must be non-null, even for a sort on one key.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            if (key1 == null)
            {
                throw new ArgumentNullException("key1");
            }
            if (key2 == null)
            {
                throw new ArgumentNullException("key2");
            }
            if (key3 == null)
            {
                throw new ArgumentNullException("key3");
            }

            // Range.Sort is positional: Key1, Order1, Key2, Type, Order2, Key3, Order3, Header,
            // OrderCustom, MatchCase, Orientation, SortMethod and DataOption1 to 3, with Type and
            // OrderCustom left missing.
            range.Sort(key1, order1, key2, Missing, order2, key3, order3, header, Missing, caseSensitive, sortOrientation, sortMethod, option1, option2, option3);
        }

        /// <summary>
        /// Copies a range to the clipboard.
        /// </summary>
        /// <param name="originRange">The range to copy</param>
        /// <param name="destinationRange">The range that will be able to have the values copied onto it</param>
        [Description("Copy range with formatting to clipboard.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void RangeCopy(XL.Range originRange, XL.Range destinationRange)
        {
            if (originRange == null)
            {
                throw new ArgumentNullException("originRange");
            }

            if (destinationRange == null)
            {
                throw new ArgumentNullException("destinationRange");
            }

            // Both ranges must share one Application; otherwise ApplicationException is thrown
            // before anything is copied.
            if (originRange.Application != destinationRange.Application)
            {
                throw new ApplicationException("'originRange' and 'destinationRange' must be from the same application.");
            }

            // Copy the range and paste it with formatting.
            originRange.Copy(Missing);

            // Copy without a destination puts the range on the clipboard, and PasteSpecial with
            // xlPasteAll and no operation then pastes values, formulas and formats onto
            // destinationRange.
            destinationRange.PasteSpecial(XL.XlPasteType.xlPasteAll, XL.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Missing, Missing);
        }

        /// <summary>
        /// Deletes a row from the worksheet specified.
        /// </summary>
        /// <param name="worksheet">Worksheet from which the row is to be deleted.</param>
        /// <param name="rowNumber">The row to be deleted.</param>
        /// <returns>True if deletion was successful, false otherwise.</returns>
        [Description("Deletes a row from the worksheet specified.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool RowDelete(XL._Worksheet worksheet, int rowNumber)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            try
            {
                // Rows with one index selects the whole 1-based row, so 3 is row 3. Deleting
                // shifts the rows below up; a number out of range raises an error that is
                // published and returned as false.
                XL.Range delRange = (worksheet.Rows[rowNumber, Missing]) as XL.Range;
                delRange.Delete(XL.XlDeleteShiftDirection.xlShiftUp);
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts a row into the specified worksheet after the specified row number.
        /// </summary>
        /// <param name="worksheet">The worksheet into which the row it to be inserted.</param>
        /// <param name="rowNumber">The row number after which the new row is to be inserted.</param>
        /// <param name="insertFormatOrigin">The insert format of the row to be inserted.</param> 
        [Description("Inserts a row into the specified worksheet after the specified row number.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool RowInsert(XL._Worksheet worksheet, int rowNumber, XL.XlInsertFormatOrigin insertFormatOrigin)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            try
            {
                // Inserting at row n with xlShiftDown puts the new row at n and pushes the old row
                // n and everything below down one row.
                XL.Range rowRange = (worksheet.Rows[rowNumber, Missing]) as XL.Range;
                rowRange.Insert(XL.XlInsertShiftDirection.xlShiftDown, insertFormatOrigin);
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Activates the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook to be activated.</param>
        [Description("Activates the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public void WorkbookActivate(XL._Workbook workbook)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            // Activation fails with a COM error when the workbook's window cannot be activated;
            // nothing here catches it.
            workbook.Activate();
        }

        /// <summary>
        /// Gets the Active Sheet from the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook on which the worksheet belongs.</param>
        /// <returns>The _Worksheet representing the currently active Excel worksheet.</returns>
        [Description("Gets the Active Sheet from the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL._Worksheet WorkbookGetActiveSheet(XL._Workbook workbook)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            // The `as` cast gives null when a chart sheet is active.
            return workbook.ActiveSheet as XL._Worksheet;
        }

        /// <summary>
        /// Gets the Sheets from the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook on which the worksheets belong.</param>
        /// <returns>An XL.Sheets object representing all Excel worksheets in the workbook.</returns>
        [Description("Gets the Sheets collection from the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public XL.Sheets WorkbookGetSheets(XL._Workbook workbook)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            // The Worksheets collection holds worksheets only, not chart sheets.
            return workbook.Worksheets;
        }

        /// <summary>
        /// Inserts one or more worksheets to the workbook specified.  Specify the name of the worksheet that
        /// the new worksheets should go before or after and the number of worksheets to add.
        /// </summary>
        /// <param name="workbook">The workbook into which the worksheets are to be inserted.</param>
        /// <param name="sheetName">The sheet name either before or after which the worksheet is to be inserted.</param>
        /// <param name="insertBefore">Indicates whether the sheet is to be inserted before or after the specified sheet.</param>
        /// <param name="count">The number of sheets to insert.</param>
        /// <returns>True if the sheets were inserted, false otherwise.</returns>
        [Description("Inserts one or more worksheets to the workbook specified. Specify the name of the worksheet that the new worksheets should go before or after and the number of worksheets to add.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetInsert(XL._Workbook workbook, string sheetName, bool insertBefore, int count)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            // count must be at least 1; it is checked before the try, so it throws rather than
            // returning false.
            if (count < 1)
            {
                throw new ArgumentException("'count' value must be greater than 0.");
            }

            try
            {
                XL._Worksheet worksheet;

                // A blank sheetName makes WorksheetGetByName throw inside the try, which ends as
                // false. A name that is simply not found falls back to the last worksheet as the
                // anchor.
                if (!WorksheetGetByName(workbook, sheetName, out worksheet))
                {
                    // Worksheets is 1-based, so the index Count is the last worksheet.
                    worksheet = workbook.Worksheets[workbook.Worksheets.Count] as XL._Worksheet;
                }

                XL._Worksheet newWorksheet;

                if (insertBefore)
                {
                    // Sheets.Add takes Before, After, Count and Type. The anchor goes into Before
                    // or After depending on insertBefore, and count sheets are added in one call.
                    newWorksheet = workbook.Sheets.Add(worksheet, Missing, count, Missing) as XL._Worksheet;
                }
                else
                {
                    newWorksheet = workbook.Sheets.Add(Missing, worksheet, count, Missing) as XL._Worksheet;
                }

                // True means only that Add did not throw.
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts a new Worksheet into the Workbook specified either before or after the sheet with the specified name.
        /// </summary>
        /// <param name="workbook">The workbook to which the Worksheet will be added.</param>
        /// <param name="sheetName">The name of the sheet that the new sheet will go before or after.</param>
        /// <param name="insertBefore">Indicates whether the sheet is to be inserted before or after the specified sheet.</param>
        /// <param name="newSheetName">The name of the new sheet.</param>
        /// <param name="newSheet">The new sheet that is inserted if insertion was successful, else null.</param>
        /// <returns>True if the sheet was inerted, false otherwise.</returns>
        [Description("Inserts a new Worksheet into the Workbook specified either before or after the sheet with the specified name.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetInsert(XL._Workbook workbook, string sheetName, bool insertBefore, string newSheetName, out XL._Worksheet newSheet)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            // newSheet stays null when lookup or Add fails, but keeps the added sheet when only
            // the rename fails.
            newSheet = null;
            try
            {
                XL._Worksheet sheet;

                if (!WorksheetGetByName(workbook, sheetName, out sheet))
                {
                    sheet = (XL._Worksheet)workbook.Worksheets[workbook.Worksheets.Count];
                }

                if (insertBefore)
                {
                    newSheet = (XL._Worksheet)workbook.Sheets.Add(sheet, Missing, Missing, Missing);
                }
                else
                {
                    newSheet = (XL._Worksheet)workbook.Sheets.Add(Missing, sheet, Missing, Missing);
                }

                if (newSheet != null)
                {
                    // Renaming can fail, for example on a duplicate or invalid name. The new sheet
                    // then stays in the workbook under Excel's default name and the method returns
                    // false.
                    newSheet.Name = newSheetName;
                }

                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes a worksheet from the specified workbook specified by the workbook and sheetname.
        /// </summary>
        /// <param name="workbook">The workbook on which the worksheet belongs.</param>
        /// <param name="sheetName">The name of the sheet to delete.</param>
        /// <returns>True if the sheet was removed, false otherwise.</returns>
        [Description("Deletes a worksheet by name from the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetDelete(XL._Workbook workbook, string sheetName)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            XL._Worksheet deleteSheet;

            // An unknown name returns false without an exception.
            if (this.WorksheetGetByName(workbook, sheetName, out deleteSheet))
            {
                // DisplayAlerts is turned off so Excel deletes without its confirmation prompt. It
                // stays off afterwards for that Excel application, and the DisplayAlerts property
                // then reports false.
                deleteSheet.Application.DisplayAlerts = false;
                deleteSheet.Delete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes a worksheet from the specified workbook specified by the worksheet index.
        /// </summary>
        /// <param name="workbook">The workbook on which the worksheet belongs.</param>
        /// <param name="index">The index of the sheet to delete.</param>
        /// <returns>True if the sheet was removed, false otherwise.</returns>
        [Description("Deletes a worksheet by index from the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetDelete(XL._Workbook workbook, int index)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            // index is 1-based like Excel's Worksheets collection; with three sheets, 0 and 4
            // throw IndexOutOfRangeException.
            if (index < 1 || index > workbook.Worksheets.Count)
            {
                throw new IndexOutOfRangeException("index");
            }
            if (workbook.Worksheets.Count == 0)
            {
                return true;
            }

            // The `as` cast returns null when the item is not a _Worksheet, which gives false.
            XL._Worksheet deleteSheet = workbook.Worksheets[index] as XL._Worksheet;
            if (deleteSheet != null)
            {
                deleteSheet.Application.DisplayAlerts = false;
                deleteSheet.Delete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a worksheet object from the specified workbook by specifying the name of the sheet to retrieve.
        /// </summary>
        /// <param name="workbook">The workbook from which the worksheet is to be Retrieved.</param>
        /// <param name="sheetName">The name of the worksheet to retrieve.</param>
        /// <param name="worksheet">The worksheet retrieved, null if not found.</param>
        /// <returns>True if the sheet was found, false otherwise.</returns>
        [Description("Gets a worksheet object from the specified workbook by name.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetGetByName(XL._Workbook workbook, string sheetName, out XL._Worksheet worksheet)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            worksheet = null;

            // Linear scan over the worksheets, comparing with the current culture and ignoring
            // case, so data finds Data. The first match wins.
            foreach (XL._Worksheet ws in workbook.Worksheets)
            {
                if (string.Equals(sheetName, ws.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    worksheet = ws;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a range object from the requested worksheet by specifying the cell boundaries of the range.
        /// Exception will be thrown if it occurs.
        /// </summary>
        /// <param name="worksheet">The worksheet from which the range is to be retrieved.</param>
        /// <param name="cellStart">The beginning cell address of the range.</param>
        /// <param name="cellEnd">The ending cell address of the range.</param>
        /// <param name="range">The range obtained; null if not found.</param>
        /// <returns>True if the range was found, false otherwise.</returns>
        [Description("Gets a range object from the requested worksheet by specifying cell boundaries. Exception will be thrown if it occurs.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetGetRange(XL._Worksheet worksheet, string cellStart, string cellEnd, out XL.Range range)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (string.IsNullOrWhiteSpace(cellStart))
            {
                throw new ArgumentNullException("cellStart");
            }

            range = null;

            try
            {
                // With a blank cellEnd, Missing is passed as the second argument, so cellStart
                // alone can be one cell such as B2, a full address such as B2:D9, or a name. With
                // cellEnd given, the range spans both corners, for example B2 and D9.
                range = worksheet.Range[cellStart, string.IsNullOrWhiteSpace(cellEnd) ? Missing : cellEnd];
                // Returns true whenever the lookup did not throw; failures are thrown, never
                // reported as false.
                return true;
            }
            catch (COMException ex)
            {
                switch (ex.ErrorCode)
                {
                    case TYPE_E_EDIT_MODE:
                        throw new OfficeException(INVALID_OP_EDIT_MODE, ex);
                    default:
                        // Any other COM error becomes an OfficeException naming the requested
                        // range.
                        throw new OfficeException(String.Format(INVALID_CELL_RANGE, cellStart, cellEnd), ex);
                }
            }
        }


        /// <summary>
        /// Gets a range object from the requested worksheet by specifying the cell boundaries of the range.
        /// Returns an error message if any. No exception will be thrown.
        /// </summary>
        /// <param name="worksheet">The worksheet from which the range is to be retrieved.</param>
        /// <param name="cellStart">The beginning cell address of the range.</param>
        /// <param name="cellEnd">The ending cell address of the range.</param>
        /// <param name="range">The range obtained; null if not found.</param>
        /// <param name="message">Error message if any; otherwise empty string.</param>
        /// <returns>True if the range was found, false otherwise.</returns>
        [Description("Gets a range object from the requested worksheet by specifying cell boundaries. Returns error message if operation fails. No exception will be thrown.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetGetRange(XL._Worksheet worksheet, string cellStart, string cellEnd, out XL.Range range, out string message)
        {
            message = string.Empty;
            range = null;

            try
            {
                // The argument checks sit inside the try, so blank input ends as false with the
                // ArgumentNullException message.
                if (worksheet == null)
                {
                    throw new ArgumentNullException("worksheet");
                }
                if (string.IsNullOrWhiteSpace(cellStart))
                {
                    throw new ArgumentNullException("cellStart");
                }

                range = worksheet.Range[cellStart, string.IsNullOrWhiteSpace(cellEnd) ? Missing : cellEnd];
                return true;
            }
            catch (Exception ex)
            {
                // COM errors are turned into the same OfficeException messages the throwing
                // overload uses before being published, so the message reads the same in both
                // overloads.
                var comException = ex as COMException;
                if (comException != null)
                {
                    switch (comException.ErrorCode)
                    {
                        case TYPE_E_EDIT_MODE:
                            ex = new OfficeException(INVALID_OP_EDIT_MODE, ex);
                            break;

                        default:
                            ex = new OfficeException(String.Format(INVALID_CELL_RANGE, cellStart, cellEnd), ex);
                            break;
                    }
                }

                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftExcel)}.{nameof(this.WorksheetGetRange)} - Exception thrown while getting range from worksheet.");
                Diagnostic.PublishException(ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets the used range object from the specified worksheet.
        /// </summary>
        /// <param name="workbook">The workbook from which the worksheet is to be retrieved.</param>
        /// <param name="sheetName">The name of the worksheet on which the used range is to be retrieved.</param>
        /// <param name="rowCount">The number of rows in the used range obtained.</param>
        /// <param name="columnCount">The number of columns of the used range obtained.</param>
        /// <param name="range">The used range obtained; null if not found.</param>
        /// <returns>True if the used range is found, false otherwise.</returns>
        [Description("Gets the used range object from the specified worksheet.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetGetUsedRange(XL._Workbook workbook, string sheetName, out int rowCount, out int columnCount, out XL.Range range)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            rowCount = 0;
            columnCount = 0;
            range = null;
            XL._Worksheet worksheet;

            if (WorksheetGetByName(workbook, sheetName, out worksheet))
            {
                // UsedRange starts at the first used cell, not necessarily A1: data in B2:D10
                // gives 9 rows and 3 columns. An empty sheet still reports one row and one column.
                rowCount = worksheet.UsedRange.Rows.Count;
                columnCount = worksheet.UsedRange.Columns.Count;
                range = worksheet.UsedRange;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears formats for the specified worksheet in the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook on which the worksheet belongs.</param>
        /// <param name="sheetName">The worksheet for which formats are to be cleared.</param>
        /// <returns>True if the formats were cleared, false otherwise.</returns>
        [Description("Clears formats for the specified worksheet in the specified workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetClearFormats(XL._Workbook workbook, string sheetName)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            XL._Worksheet worksheet;

            if (WorksheetGetByName(workbook, sheetName, out worksheet))
            {
                // Rows covers every row of the sheet, so formatting is cleared everywhere while
                // values stay.
                worksheet.Rows.ClearFormats();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the specified worksheet is in EditMode.
        /// </summary>
        /// <param name="worksheet">The worksheet to check.</param>
        /// <returns>True if the workbook is in edit mode, false otherwise.</returns>
        [Description("Determines if the specified worksheet is in EditMode.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool WorksheetIsInEditMode(XL._Worksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Check if the app is in interactive mode
            XL.Application parentApp = worksheet.Application;
            // When Interactive is already false, the probe is skipped and false is returned.
            if (parentApp.Interactive)
            {
                // Any exception from either assignment counts as edit mode, and Interactive then
                // keeps whatever value the failed call left behind.
                try
                {
                    // Set the app to non-iteractive, then set it back
                    // to interactive; if the app wasn't busy (editing)
                    // this shouldn't raise an exception
                    parentApp.Interactive = false;
                    parentApp.Interactive = true;
                }
                catch
                {
                    // The app is busy (editing), so return true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts enum <see cref="SaveAsType"/> to Office <see cref="Excel.XlFileFormat"/> value.
        /// </summary>
        /// <param name="saveAsType">The <see cref="SaveAsType"/> to convert.</param>
        /// <returns>The appropriate <see cref="Excel.XlFileFormat"/> value.</returns>
        private XL.XlFileFormat SaveAsTypeToFileFormat(SaveAsType saveAsType)
        {
            // Maps each SaveAsType value to Excel's XlFileFormat one to one; a value without a
            // case falls back to xlWorkbookDefault, the same as WorkbookXlsx.
            switch (saveAsType)
            {
                case SaveAsType.ExcelAddIn:
                    return XL.XlFileFormat.xlAddIn;
                case SaveAsType.Csv:
                    return XL.XlFileFormat.xlCSV;
                case SaveAsType.CsvMac:
                    return XL.XlFileFormat.xlCSVMac;
                case SaveAsType.CsvMsdos:
                    return XL.XlFileFormat.xlCSVMSDOS;
                case SaveAsType.CsvWindows:
                    return XL.XlFileFormat.xlCSVWindows;
                case SaveAsType.CurrentPlatformText:
                    return XL.XlFileFormat.xlCurrentPlatformText;
                case SaveAsType.DataInterchangeFormat:
                    return XL.XlFileFormat.xlDIF;
                case SaveAsType.ExcelBinary:
                    // ExcelBinary maps to xlExcel12, the same format SaveAsXLSB writes.
                    return XL.XlFileFormat.xlExcel12;
                case SaveAsType.Excel2:
                    return XL.XlFileFormat.xlExcel2;
                case SaveAsType.Excel2FarEast:
                    return XL.XlFileFormat.xlExcel2FarEast;
                case SaveAsType.Excel3:
                    return XL.XlFileFormat.xlExcel3;
                case SaveAsType.Excel4:
                    return XL.XlFileFormat.xlExcel4;
                case SaveAsType.Excel4Workbook:
                    return XL.XlFileFormat.xlExcel4Workbook;
                case SaveAsType.Excel5:
                    return XL.XlFileFormat.xlExcel5;
                case SaveAsType.Excel7:
                    return XL.XlFileFormat.xlExcel7;
                case SaveAsType.Excel8:
                    return XL.XlFileFormat.xlExcel8;
                case SaveAsType.Excel9795:
                    return XL.XlFileFormat.xlExcel9795;
                case SaveAsType.Html:
                    return XL.XlFileFormat.xlHtml;
                case SaveAsType.InternationalAddIn:
                    return XL.XlFileFormat.xlIntlAddIn;
                case SaveAsType.InternationalMacro:
                    return XL.XlFileFormat.xlIntlMacro;
                case SaveAsType.OpenXmlAddIn:
                    return XL.XlFileFormat.xlOpenXMLAddIn;
                case SaveAsType.OpenXmlTemplate:
                    return XL.XlFileFormat.xlOpenXMLTemplate;
                case SaveAsType.OpenXmlTemplateMacroEnabled:
                    return XL.XlFileFormat.xlOpenXMLTemplateMacroEnabled;
                case SaveAsType.OpenXmlWorkbook:
                    return XL.XlFileFormat.xlOpenXMLWorkbook;
                case SaveAsType.OpenXmlWorkbookMacroEnabled:
                    return XL.XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                case SaveAsType.SymbolicLink:
                    return XL.XlFileFormat.xlSYLK;
                case SaveAsType.ExcelTemplate:
                    return XL.XlFileFormat.xlTemplate;
                case SaveAsType.TextMac:
                    return XL.XlFileFormat.xlTextMac;
                case SaveAsType.TextMsdos:
                    return XL.XlFileFormat.xlTextMSDOS;
                case SaveAsType.TextPrinter:
                    return XL.XlFileFormat.xlTextPrinter;
                case SaveAsType.TextWindows:
                    return XL.XlFileFormat.xlTextWindows;
                case SaveAsType.UnicodeText:
                    return XL.XlFileFormat.xlUnicodeText;
                case SaveAsType.WebArchive:
                    return XL.XlFileFormat.xlWebArchive;
                case SaveAsType.WorkbookXlsx:
                    return XL.XlFileFormat.xlWorkbookDefault;
                case SaveAsType.WorkbookXls:
                    return XL.XlFileFormat.xlWorkbookNormal;
                case SaveAsType.Works2FarEast:
                    return XL.XlFileFormat.xlWQ1;
                case SaveAsType.XmlSpreadsheet:
                    return XL.XlFileFormat.xlXMLSpreadsheet;
                default:
                    // Values without a case end here and are saved in Excel's default workbook
                    // format.
                    return XL.XlFileFormat.xlWorkbookDefault;
            }
        }

        #endregion //Public Methods

        #endregion //Methods

        #region Events

        /// <summary>
        /// Workbook creation notification.
        /// </summary>
        [Description("Occurs when a new workbook is created.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler NewWorkbook;

        /// <summary>
        /// New worksheet creation notification.
        /// </summary>
        [Description("Occurs before new workbook sheet is created.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler NewSheet;

        /// <summary>
        /// Workbook open notification.
        /// </summary>
        [Description("Occurs when a new workbook is opened.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WorkbookOpened;

        /// <summary>
        /// Workbook close notification.
        /// </summary>
        [Description("Occurs when current workbook is closed.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WorkbookClosed;

        /// <summary>
        /// Workbook recalculation notification.
        /// </summary>
        [Description("Occurs when current workbook is recalculated.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler SheetCalculate;

        /// <summary>
        /// Excel quit notification.
        /// </summary>
        [Description("Occurs when main Excel window is closed manually. Applicable only when main Excel window is Visible.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler Quit;

        /// <summary>
        /// Workbook save notification.
        /// </summary>
        [Description("Occurs when current workbook is saved.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WorkbookSaved;

        /// <summary>
        /// Workbook print notification.
        /// </summary>
        [Description("Occurs when current workbook is printed.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WorkbookPrinted;

        /// <summary>
        /// Workbook worksheet activation notification.
        /// </summary>
        [Description("Occurs when a workbook sheet is activated.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler SheetActivate;

        /// <summary>
        /// Workbook worksheet deactivation notification.
        /// </summary>
        [Description("Occurs when a workbook sheet is deactivated.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler SheetDeactivate;

        /// <summary>
        /// Workbook worksheet change notification.
        /// </summary>
        [Description("Occurs when current workbook sheet changes.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler SheetChange;

        /// <summary>
        /// Excel window activation notification.
        /// </summary>
        [Description("Occurs when Excel main window is activated.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowActivate;

        /// <summary>
        /// Excel window deactivation notification.
        /// </summary>
        [Description("Occurs when Excel main window is deactivated.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowDeactivate;

        #endregion //Events

        #region Member Variables

        /// <summary>
        /// The Excel application this component talks to. CreateOfficeInstance sets it, either new
        /// or taken from a bound workbook, and only ReleaseOfficeInstance sets it back to null.
        /// </summary>
        private XL._Application mExcel;
        /// <summary>
        /// The one workbook the component tracks. RaiseEvent filters events against it, and closing
        /// it in Excel or quitting Excel sets it to null while mExcel may remain.
        /// </summary>
        private XL._Workbook mExcelWorkbook;
        /// <summary>
        /// Event source for the application. ReleaseOfficeInstance stops the watcher and detaches
        /// events only while this is non-null.
        /// </summary>
        private XL.AppEvents_Event mExcelEvents;
        /// <summary>
        /// The quit watcher thread. It is set to null on release, and the thread itself ends on its
        /// own after cancellation.
        /// </summary>
        private Thread mExcelQuitThread;
        /// <summary>
        /// True when the component started Excel or made a hidden one visible.
        /// ReleaseOfficeInstance quits Excel only while this is still true and no other workbook is
        /// open.
        /// </summary>
        private bool mCloseExcel;
        /// <summary>
        /// Null leaves ReadOnly to Excel's default. The Open overloads set it and
        /// CreateOfficeInstance reads it.
        /// </summary>
        private bool? mWorkbookReadOnly;
        /// <summary>
        /// Password for opening an existing file or for the SaveAs of a new one, held as a
        /// SecureString until CreateOfficeInstance converts it.
        /// </summary>
        private SecureString mWorkbookPassword;
        /// <summary>
        /// Cancels ExcelQuitWatcher. A new source is created for each connection and disposed in
        /// ReleaseOfficeInstance.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// True when the workbook could only be opened under mNoMUIPackCulture. The COM wrappers
        /// then switch the thread culture for each call and restore it in finally.
        /// </summary>
        private bool mNoMUIPackMode;
        /// <summary>
        /// Null until DisplayAlerts is assigned; once set, the value is applied to each new Excel
        /// connection.
        /// </summary>
        private bool? mDisplayAlerts;
        /// <summary>
        /// Null until AskToUpdateLinks is assigned; once set, the value is applied to each new
        /// Excel connection.
        /// </summary>
        private bool? mAskToUpdateLinks;
        /// <summary>
        /// Cached startup sheet name; empty means it has not been determined yet.
        /// </summary>
        private string mStartupWorksheet = string.Empty;
        /// <summary>
        /// Guards ReleaseOfficeInstance, so only one release runs at a time.
        /// </summary>
        private readonly object mLock = new object();
        /// <summary>
        /// Fixed en-US culture used for COM calls while mNoMUIPackMode is on.
        /// </summary>
        private CultureInfo mNoMUIPackCulture = new CultureInfo("en-US");

        #region Properties

        /// <summary>
        /// Holds loaded workbook file name.
        /// </summary>
        private ExpandableFilePath mWorkbookFileName = ExpandableFilePath.Empty;
        /// <summary>
        /// Gets or sets Excel workbook and where the connector will connect automatically.
        /// There must be a valid path and exsiting file provided. File name extension must
        /// be supported by XL.
        /// </summary>
        [Description("Workbook file name.")]
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.All)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [FileNameDialog("Excel files (*.xlsx; *.xls; *.xlsm)|*.xlsx;*.xls;*.xlsm|All Files (*.*)|*.*",
            FileMustExist = false)]
        public ExpandableFilePath Workbook
        {
            // The setter replaces null with ExpandableFilePath.Empty, so readers can use FilePath
            // and IsEmpty directly.
            get { return mWorkbookFileName; }
            set
            {
                // Null is normalized to the empty path so the rest of the setter and
                // CreateOfficeInstance need no null checks.
                if (value == null) value = ExpandableFilePath.Empty;

                bool wkBookUpdated;
                // In the designer only the path text counts, compared ignoring case. At run time
                // ExpandableFilePath's own inequality decides whether the workbook changed.
                if (this.Site != null && this.Site.DesignMode)
                {
                    wkBookUpdated = String.Compare(mWorkbookFileName.FilePath, value.FilePath, true) != 0;
                }
                else
                {
                    wkBookUpdated = mWorkbookFileName != value;
                }

                // The new value is stored and the startup sheet forgotten before any reconnect, so
                // CreateOfficeInstance determines the startup sheet afresh.
                mWorkbookFileName = value;

                mStartupWorksheet = string.Empty;

                if (!mWorkbookFileName.IsEmpty)
                {
                    //
                    // Check for missing extension and add it.
                    //
                    string strExtension = Path.GetExtension(mWorkbookFileName.FilePath);

                    // A path without an extension gets .xlsx, so C:\Reports\Monthly becomes
                    // C:\Reports\Monthly.xlsx. The stored object is changed, so the extension is
                    // in place before CreateOfficeInstance looks for the file.
                    if (string.IsNullOrEmpty(strExtension))
                    {
                        mWorkbookFileName.FilePath = Path.ChangeExtension(mWorkbookFileName.FilePath, ".xlsx");
                    }

                    // In the designer after initialization, Folder is recomputed from the path by
                    // ExpandableFilePath.GetFolderType.
                    if (this.mInitialized && this.Site != null && this.Site.DesignMode)
                    {
                        mWorkbookFileName.Folder = ExpandableFilePath.GetFolderType(mWorkbookFileName.FilePath);
                    }

                    // Before initialization the value is only stored. Once initialized, a changed
                    // path releases the current connection and opens the new workbook, and
                    // exceptions from either step reach the caller.
                    if (this.mInitialized)
                    {
                        if (wkBookUpdated)
                        {
                            ReleaseOfficeInstance();
                            CreateOfficeInstance();
                        }
                    }
                }
                else
                {
                    // An empty path disconnects when it differs from the previous value, which is
                    // how Close works.
                    if (wkBookUpdated)
                    {
                        ReleaseOfficeInstance();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the Workbook property should be serialized.
        /// </summary>
        /// <returns><b>True</b> if it has to be serialized, <b>False</b> otherwise.</returns>
        private bool ShouldSerializeWorkbook()
        {
            // Only a non-empty path is written out by the designer.
            return !this.mWorkbookFileName.IsEmpty;
        }

        /// <summary>
        /// Selected worksheet name.
        /// </summary>
        private string mWorksheet = string.Empty;
        /// <summary>
        /// Gets or sets the default worksheet of the workbook.
        /// </summary>
        [Description("Default workbook worksheet.")]
        [Category("Behavior")]
        [DefaultValue("")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [TypeConverter(typeof(WorksheetConverter))]
        public string Worksheet
        {
            get
            {
                return mWorksheet;
            }
            set
            {
                // Setting Worksheet also overwrites the cached startup sheet, so
                // EnsureStartupWorkbookAndWorksheet targets it from then on, and SetWorksheet
                // selects it at once when connected.
                mWorksheet = value;
                this.mStartupWorksheet = this.mWorksheet;
                SetWorksheet();
            }
        }

        /// <summary>
        /// <para> Determines how excel instance is to be created.</para>
        /// </summary>
        private OfficeFileMode mOfficeFileMode;
        /// <summary>
        /// Gets or sets Excel COM instance behaviour.
        /// </summary>
        [Description("Specifies how workbook file should be opened.")]
        [Category("Behavior")]
        [DefaultValue(OfficeFileMode.Create)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public OfficeFileMode Mode
        {
            // Read by CreateOfficeInstance only when InstanceBehavior is New: in Open mode the
            // file must exist, otherwise a missing file is created.
            get { return mOfficeFileMode; }
            // Changing the mode affects only the next connection, not the open one.
            set { mOfficeFileMode = value; }
        }

        /// <summary>
        /// <para>Specifies the behavior of the Office app when the connector is shutdown.</para>
        /// </summary>
        private OfficeSaveMode mOfficeSaveMode;
        /// <summary>
        /// Gets or sets Excel COM instance save behaviour when connector is shut down.
        /// </summary>
        [Description("Specifies the save changes action taken when workbook's closed.")]
        [Category("Behavior")]
        [DefaultValue(OfficeSaveMode.Save)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public OfficeSaveMode Changes
        {
            get
            {
                // Read by ReleaseOfficeInstance when the workbook is closed; only DoNotSave
                // discards changes.
                return this.mOfficeSaveMode;
            }
            set
            {
                // Takes effect at the next release.
                this.mOfficeSaveMode = value;
            }
        }

        /// <summary>
        /// Determine the Excel visibility for runtime.
        /// </summary>
        private bool mVisible = true;
        /// <summary>
        /// Microsoft Excel main window visibility.
        /// </summary>
        [Description("Microsoft Excel main window visibility.")]
        [Category("Behavior")]
        [DefaultValue(true)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool Visible
        {
            get
            {
                // Returns the requested visibility, not Excel's current state.
                return mVisible;
            }
            set
            {
                // The requested visibility is cached so CreateOfficeInstance can apply it after
                // opening, and ExcelQuitWatcher compares the real window state against it.
                mVisible = value;
                if (mExcel != null)
                {
                    mExcel.Visible = mVisible;
                }
            }
        }

        /// <summary>
        /// Returns Excel version.
        /// </summary>
        [Description("Microsoft Excel version.")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override string Version
        {
            get
            {
                if (mExcel != null)
                {
                    // Joins Excel's Version string and Build number with a dot; empty while
                    // disconnected. It reads mExcel directly, so it still answers after the
                    // tracked workbook was closed.
                    return mExcel.Version + "." + mExcel.Build.ToString();
                }
                return string.Empty;
            }
        }

        #endregion //Properties

        #region Constants

        // Office errors
        private const string INVALID_CELL = "Invalid worksheet cell: '{0}'.";
        /// <summary>
        /// The two format slots take the start and end cell; with a blank end the second slot
        /// prints empty.
        /// </summary>
        private const string INVALID_CELL_RANGE = "Invalid worksheet cell range: '{0} - {1}'.";
        /// <summary>
        /// Message for the OfficeException raised when a COM call fails with TYPE_E_EDIT_MODE.
        /// </summary>
        private const string INVALID_OP_EDIT_MODE = "Operation is not allowed while Microsoft Excel is in the 'Edit Mode'.";

        /// <summary>
        /// Used by CreateOfficeInstance in Open mode with the file path that was not found.
        /// </summary>
        private const string FILE_NOT_FOUND = "Microsoft Excel workbook '{0}' is not found.";

        // Trace messages
        private const string ACTIVE_WORKBOOK_CHANGE = "Changing active workbook from '{0}' to '{1}'.";
        /// <summary>
        /// Trace text from EnsureStartupWorkbookAndWorksheet; the slots take the current and the
        /// startup sheet names.
        /// </summary>
        private const string ACTIVE_WORKSHEET_CHANGE = "Changing active worksheet from '{0}' to '{1}'.";

        // HRESULT - File Exceptions
        private const int TYPE_E_INV_DATA_READ = -2147319784;

        // HRESULT - Method Exceptions
        private const int TYPE_E_EDIT_MODE = -2146827284;


        #endregion //Constants

        #endregion //Member Variables
    }
}
