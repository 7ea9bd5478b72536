/*
 * Wraps a GemBox spreadsheet workbook as a designer-hostable component. It opens a file, tracks a
 * current sheet and forwards nearly every sheet, cell, search, format and import/export call to an
 * IExcelWrapper. FileName and SheetName hold the connection settings. Open or
 * OnInitializationComplete builds the wrapper through SetupWrapper, and Close or a new FileName
 * tears it down through ClearWrapper. Almost every public operation first calls ValidateSetup,
 * which requires a file name, usually a sheet name and an open wrapper, then passes the current
 * SheetName to the wrapper. Ranges registered in mRanges receive state notifications on open,
 * modify, save, reload and close, an optional header map lets callers address columns by header
 * text, and CSV settings live in one shared CsvOptions instance chosen by file extension.
 */
using GemBox.Spreadsheet;

using RaltaRix.ComponentModel;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Office.Excel.Hierarchy;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace RaltaRix.Office.Excel
{
    /// <summary>
    /// The attributes bind the component's icon, designer, type converter and scope for the hosting
    /// designer. The public methods are thin guards over the wrapper, so the behaviour of a cell
    /// operation lives in IExcelWrapper. This class owns the connection state: file, sheet,
    /// password, save-as target, CSV options, header map and the list of ranges it notifies.
    /// </summary>
    [ToolboxBitmap(typeof(ExcelConnector), "ExcelConnector.ico")]
    [Designer("RaltaRix.Office.Excel.ExcelConnectorDesigner, RaltaRix.Office.Excel.Design")]
    [TypeConverter(typeof(ExcelConnectorConverter))]
    [System.ComponentModel.Description("Provides access to Microsoft Excel via Open Office Xml format.")]
    [DesignerCategory("Code")]
    [Scope(ConnectableScope.Local | ConnectableScope.Global, true)]
    public class ExcelConnector : Component
        , IPostInitialization
        , IExtendedComponentContainer
        , ISensitiveControl
        , IAutopilotHierarchyProviderComponent
        , IRequiredPropertyProvider
    {
        /// <summary>
        /// Standard file-dialog filter text: pairs of display text and semicolon-separated
        /// patterns, all joined by '|'. The FileName and SaveAsName editors and the
        /// RequiredProperty prompt share it. The extensions listed here should stay in step with
        /// the cases GetLoadSaveOptions recognises, because that switch decides which options a
        /// chosen file is loaded and saved with.
        /// </summary>
        public const string FILE_FILTER = "Excel Files (*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt)|*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt|Csv File (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt|OpenDocument File (*.ods;*.ots)|*.ods;*.ots|All files (*.*)|*.*";

        #region Fields

        /// <summary>
        /// Messages for the BaseApplicationException thrown by ValidateSetup. Each one names the
        /// first setup check that failed, and the checks run in the order file name, sheet name,
        /// wrapper.
        /// </summary>
        private const string WORKBOOK_SETUP_ERROR = "Excel workbook must be setup first.";
        private const string SHEET_NAME_SETUP_ERROR = "Excel sheet name must be setup first.";
        /// <summary>
        /// Format string with one placeholder for the file name. SetupWrapper uses it to wrap any
        /// failure of the file existence check, including the FileNotFoundException built from
        /// FILE_NOT_FOUND, so callers see this text rather than the inner message.
        /// </summary>
        private const string INVALID_FILE_NAME = "Invalid Excel workbook file name: {0}";
        private const string FILE_NOT_FOUND = "Excel workbook file is not found.";
        private const string WRAPPER_SETUP_ERROR = "Excel wrapper is not set up.";

        /// <summary>
        /// Workbook path and optional save target. Both start as ExpandableFilePath.Empty rather
        /// than null, and the property setters restore Empty on null or empty input, so code in
        /// this class reads FilePath and converts these to strings without null checks.
        /// </summary>
        private RaltaRix.ComponentModel.ExpandableFilePath mFileName = RaltaRix.ComponentModel.ExpandableFilePath.Empty;
        private RaltaRix.ComponentModel.ExpandableFilePath mSaveAsName = RaltaRix.ComponentModel.ExpandableFilePath.Empty;

        /// <summary>
        /// Cached current sheet name that every cell-level call passes to the wrapper. Empty means
        /// not yet resolved: the SheetName getter fills it from the file's first sheet, and
        /// SetupWrapper fills it from the wrapper's default sheet.
        /// </summary>
        private string mSheetName = String.Empty;

        /// <summary>
        /// The open workbook. It is null while the connector is closed, in design mode or before
        /// initialization, and every operation that needs it goes through ValidateSetup first.
        /// mWrapperCreator, when set, replaces the default ExcelWrapper construction in
        /// SetupWrapper.
        /// </summary>
        private IExcelWrapper mWrapper;
        private Func<IExcelWrapper> mWrapperCreator;
        /// <summary>
        /// Optional injected helper for file-level calls that do not need an open workbook, such as
        /// listing sheets or creating a new workbook. When null, each of those calls creates its
        /// own ExcelHelper.
        /// </summary>
        private IExcelHelper mHelper;
        /// <summary>
        /// Used only by the SheetName setter. The injecting constructor replaces it, while the
        /// default wrapper built in SetupWrapper always receives its own new ExcelValidator instead
        /// of this instance.
        /// </summary>
        private IExcelValidator mValidator;

        /// <summary>
        /// True when this connector built the wrapper and must dispose it. The injecting
        /// constructor sets it false; ClearWrapper then only drops the reference, without
        /// disposing, resetting the dirty flag or sending Closed notifications.
        /// </summary>
        private bool mWrapperOwned = true;

        /// <summary>
        /// Ranges added through Register. Every state change (Opened, Modified, Saved, Reloaded,
        /// Closed) is pushed to each of them in list order, synchronously, from the method that
        /// caused it.
        /// </summary>
        private List<IExcelRange> mRanges = new List<IExcelRange>();
        /// <summary>
        /// A single instance reused for every CSV-type load and save. Changes made through
        /// SetCsvOptions or the property grid therefore apply to the next open, save or reload
        /// without reassigning anything.
        /// </summary>
        private CsvOptions mCsvOptions = null;

        /// <summary>
        /// Header text mapped to a 1-based header column, compared case-insensitively, so 'Name'
        /// and 'NAME' are one key. Only SetHeader fills it; ClearHeader and Dispose empty it, and
        /// opening, closing or switching sheets leave it as is.
        /// </summary>
        private Dictionary<string, int> mHeader = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Sheet column that header column 1 sits in. Zero means no header is set, and every
        /// header-based method checks this sentinel rather than the dictionary's count.
        /// </summary>
        private int mHeaderStartColumn;

        /// <summary>
        /// Set by OnInitializationComplete. Until then, and always in design mode, the SheetName
        /// setter skips validation, so designer-serialized values can be assigned in any order
        /// without a workbook being present.
        /// </summary>
        protected internal bool mInitialized = false;
        /// <summary>
        /// Mirrors a successful SetupWrapper. ClearWrapper resets it whether or not the wrapper was
        /// disposed, so it never reads true while mWrapper is null.
        /// </summary>
        private bool mIsOpen = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Default runtime path: no injected creator or helper, so the connector builds its own
        /// ExcelWrapper and ExcelHelper when they are needed and owns the wrapper it builds.
        /// </summary>
        public ExcelConnector()
        {
            // Goes through the FileName setter, so the initial empty path is normalised the same
            // way as any later assignment, including the folder and sheet-name handling.
            FileName = new RaltaRix.ComponentModel.ExpandableFilePath(string.Empty);
            mValidator = new ExcelValidator();

            // CSV defaults set before any designer-serialized content is applied: quoted values
            // are honoured, numbers are parsed and quoted fields may span line breaks. Delimiter,
            // encoding and culture keep the CsvOptions defaults until SetCsvOptions changes them.
            mCsvOptions = new CsvOptions
            {
                AllowNewLineInQuotes = true,
                ParseNumbers = true,
                UseQuotedValues = true
            };
        }

        /// <summary>
        /// Injection constructor for use inside the assembly. It chains to the default constructor
        /// first, so the CSV defaults and the default validator are in place before the supplied
        /// validator replaces it.
        /// </summary>
        internal ExcelConnector(Func<IExcelWrapper> wrapperCreator, IExcelHelper helper,
            IExcelValidator validator) : this()
        {
            // All three dependencies are required; a null throws ArgumentNullException before any
            // injected field is assigned.
            if (wrapperCreator == null)
                throw new ArgumentNullException(nameof(wrapperCreator));
            if (helper == null)
                throw new ArgumentNullException(nameof(helper));
            if (validator == null)
                throw new ArgumentNullException(nameof(validator));

            // The creator is stored rather than called; SetupWrapper invokes it only when the
            // workbook is opened.
            mWrapperCreator = wrapperCreator;
            // An injected wrapper belongs to the caller: marking it not owned makes ClearWrapper
            // and Dispose leave it undisposed and skip the Closed notice.
            mWrapperOwned = false;
            mHelper = helper;
            mValidator = validator;
        }

        #endregion

        /// <summary>
        /// Tear-down order matters here: ClearWrapper runs while mRanges still holds the registered
        /// ranges, so they receive their Modified and Closed notices before the list is emptied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearWrapper();
                mRanges.Clear();
                // The header map is emptied here, but mHeaderStartColumn is left as it was.
                mHeader.Clear();
                mWrapperCreator = null;

                // The connector disposes the password it holds; the property is then nulled, so a
                // second Dispose call skips this block.
                if (Password != null)
                {
                    Password.Dispose();
                    Password = null;
                }
            }

            base.Dispose(disposing);
        }

        #region Class Properties

        /// <summary>
        /// Gives advanced callers the underlying GemBox workbook. It is null while no wrapper is
        /// open, so callers must check IsOpen or the returned value before using it.
        /// </summary>
        [Category("Data")]
        [Description("GemBox Excel File object.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public ExcelFile GemBoxExcelFile
        {
            get { return mWrapper?.GemBoxExcelFile; }
        }

        /// <summary>
        /// GetInvalidProperties reads the RequiredProperty attribute on this property by reflection
        /// for its prompt, filter and response text, so the attribute and the property name must
        /// stay in step with that lookup.
        /// </summary>
        [Category("Data")]
        [Description("Excel workbook file name.")]
        [DefaultValue(typeof(RaltaRix.ComponentModel.ExpandableFilePath), "")]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [RaltaRix.Design.FileNameDialog(FILE_FILTER)]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [ExtendedMetadata(true)]
        [MergableProperty(false)]
        [RequiredProperty("I can't find a file for '{0}'. Will you find it for me?", FileFilter = ExcelConnector.FILE_FILTER, ResponseMessage = "Added '{0}' and configured file at '{1}'.")]
        public ExpandableFilePath FileName
        {
            get { return mFileName; }

            set
            {
                // Null clears the path and the cached sheet name but returns early, so the open
                // wrapper and the password stay as they are. Close depends on ClearWrapper having
                // already run before it assigns null here.
                if (value == null)
                {
                    mFileName = RaltaRix.ComponentModel.ExpandableFilePath.Empty;
                    mSheetName = string.Empty;
                    return;
                }

                // The value is copied into a new ExpandableFilePath before it is stored. Assigning
                // a path equal to the current one changes nothing: sheet name, wrapper and
                // password all stay.
                RaltaRix.ComponentModel.ExpandableFilePath file = new RaltaRix.ComponentModel.ExpandableFilePath(value);
                if (file != mFileName)
                {
                    mFileName = file;

                    // The folder type is derived from the path only when there is one, so an empty
                    // path keeps the default folder type.
                    if (!string.IsNullOrWhiteSpace(mFileName))
                        mFileName.Folder = RaltaRix.ComponentModel.ExpandableFilePath.GetFolderType(mFileName.FilePath);

                    // At runtime a new file invalidates the open workbook, which is released and,
                    // if owned, disposed with its unsaved changes. In the designer no wrapper
                    // exists, so there is nothing to close.
                    if (!RaltaRix.Design.ComponentSite.InDesignMode(this))
                        ClearWrapper();

                    // The sheet list of the new file is read through the helper at assignment
                    // time, and the first sheet becomes the current one. This runs before Password
                    // is reset, so the lookup uses whatever password is held at that moment.
                    GetSheetName();
                    Password = null;
                }
            }
        }

        [Category("Data")]
        [Description("Workbook sheet name.")]
        [DefaultValue(null)]
        [MergableProperty(false)]
        [TypeConverter(typeof(ExcelSheetNameConverter))]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string SheetName
        {
            // Resolves lazily: an empty cached name with a known file path triggers GetSheetName,
            // so the first read can go to the file on disk. A file with no sheets leaves the name
            // empty, and the next read tries again.
            get
            {
                if (string.IsNullOrEmpty(mSheetName) && !string.IsNullOrEmpty(mFileName.FilePath))
                    GetSheetName();

                return mSheetName;
            }

            set
            {
                // Validation applies only after OnInitializationComplete and outside the designer.
                // Before that any value, including null or empty, is stored unchecked.
                if (mInitialized && !RaltaRix.Design.ComponentSite.InDesignMode(this))
                    mValidator.ValidateSheetName(value, true);

                // No wrapper call is made: changing the sheet only retargets later operations, and
                // this setter does not itself look the sheet up in the open workbook.
                mSheetName = value;
            }
        }

        /// <summary>
        /// Held as SensitiveData. The FileName setter and ClearAll set it to null, and
        /// SetupWrapper, GetSheetName and GetHierarchy hand it on whenever the file is read.
        /// </summary>
        [Category("Data")]
        [Description("Optional Excel workbook file password.")]
        [DefaultValue(null)]
        [MergableProperty(false)]
        [TypeConverter(typeof(SensitiveDataConverter))]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public SensitiveData Password { get; set; }

        /// <summary>
        /// When set, Save writes to this path instead of FileName and Reload passes it to the
        /// wrapper. FileName itself does not change, unlike with SaveAs.
        /// </summary>
        [Category("Data")]
        [Description("Optional file name for saving to an output file.")]
        [DefaultValue(null)]
        [MergableProperty(false)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [RaltaRix.Design.FileNameDialog(FILE_FILTER)]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public ExpandableFilePath SaveAsName
        {
            get { return mSaveAsName; }

            set
            {
                // Null or empty input normalises to Empty, which Save reads as 'write back to
                // FileName'.
                if (string.IsNullOrEmpty(value))
                {
                    mSaveAsName = RaltaRix.ComponentModel.ExpandableFilePath.Empty;
                    return;
                }

                // A copy is stored, as with FileName, so the caller's object can change later
                // without affecting the target.
                mSaveAsName = new ExpandableFilePath(value);
            }
        }

        /// <summary>
        /// Read-only reference to the shared instance. DesignerSerializationVisibility.Content
        /// makes the designer serialize its members into the existing object rather than replace
        /// it.
        /// </summary>
        [Category("Data")]
        [Description("Options for loading and saving CSV workbooks.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(true)]
        [TypeConverter(typeof(CsvOptionsConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CsvOptions CsvOptions
        {
            get { return mCsvOptions; }
        }


        /// <summary>
        /// Dirty flag of the open workbook. With no wrapper it reads false, and the setter then
        /// only notifies ranges.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool Modified
        {
            // A closed connector always reports unmodified, whatever state the last wrapper had.
            get { return mWrapper != null && mWrapper.Modified; }

            set
            {
                if (mWrapper != null)
                    mWrapper.Modified = value;

                // Ranges are told Modified on every assignment, true or false, so Save, SaveAs and
                // an owned Close each produce a Modified notice before their Saved or Closed
                // notice.
                mRanges.ForEach(r => r.Notify(ExcelConnectorState.Modified));
            }
        }

        /// <summary>
        /// Passed to every value setter and table import as the string formatting mode.
        /// DefaultValue only controls designer serialization; the auto-property itself starts at
        /// default(ExcelFormat).
        /// </summary>
        [Category("Data")]
        [Description("Strings formatting used to set cell values and for data import.")]
        [DefaultValue(ExcelFormat.Formatted)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public ExcelFormat StringFormatting { get; set; }

        /// <summary>
        /// True only between a SetupWrapper call that built a wrapper and the next ClearWrapper.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Indicates whether the workbook is currently open.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool IsOpen { get { return mIsOpen; } }

        /// <summary>
        /// Gives other types in the assembly direct access to the wrapper, bypassing ValidateSetup;
        /// it is null while the connector is closed.
        /// </summary>
        internal IExcelWrapper Wrapper { get { return mWrapper; } }
        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously by Save and SaveAs after the dirty flag is cleared and before
        /// ranges get their Saved notice. Reload does not raise it.
        /// </summary>
        [System.ComponentModel.Description("Raised when workbook is manually saved.")]
        public event EventHandler Saved;
        #endregion

        #region Public Methods

        // Low-level / technical

        /// <summary>
        /// Opens workbook for data access.
        /// </summary>
        /// <exception cref="Torrovio.Exceptions.BaseApplicationException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="GemBox.Spreadsheet.ExcelFileException"></exception>
        /// <exception cref="ArgumentException"></exception>
        [System.ComponentModel.Description("Opens workbook for data access.")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void Open()
        {
            //Ensure optimal setup
            ValidateSetup(false, false);

            // Close if open
            ClearWrapper();

            // Open the workbook
            SetupWrapper();
        }

        /// <summary>
        /// Opens workbook for data access.
        /// </summary>
        /// <param name="filename">The excel workbook file name.</param>
        /// <param name="message">Output error message.</param>
        /// <returns>True if successful, otherwise false.</returns>
        [System.ComponentModel.Description("Opens workbook for data access.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool Open(string filename, out string message)
        {
            // This assignment runs before the try in Open(out string), so an exception raised
            // while the FileName setter reads the sheet list reaches the caller instead of
            // becoming a false result.
            FileName = filename;
            return Open(out message);
        }

        /// <summary>
        /// Opens workbook for data access.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        /// <param name="message">Output error message.</param>
        [System.ComponentModel.Description("Opens workbook for data access.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool Open(out string message)
        {
            // The message is reset first, so a caller sees null on success even if it reused a
            // variable holding an earlier error.
            message = null;

            try
            {
                // Open() checks only that a file name is set, then closes any current workbook and
                // builds a new wrapper. A missing file arrives here as BaseApplicationException
                // wrapping the FileNotFoundException, so the message returned is the
                // INVALID_FILE_NAME text.
                Open();
                return true;
            }
            catch (Exception x)
            {
                // Failures are traced and also published before the message is handed back; the
                // Save variants below only trace.
                Diagnostic.TraceError(TraceCategory.OFFICE, $"Error opening excel workbook {FileName}");
                Diagnostic.PublishException(x);
                message = x.Message;
            }

            // Reached only through the catch block; success returns from inside the try.
            return false;
        }

        /// <summary>
        /// Closes open workbook and clears all properties.
        /// </summary>
        [System.ComponentModel.Description("Closes open workbook and clears all properties.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Close()
        {
            // ClearWrapper must run first: ClearAll then assigns FileName = null, whose setter
            // returns early without closing anything. The header map is kept across Close.
            ClearWrapper();
            ClearAll();
        }

        /// <summary>
        /// Saves any changes made to workbook.
        /// </summary>
        /// <exception cref="Torrovio.Exceptions.BaseApplicationException">If file name or sheet name or wrapper are not properly setup.</exception>
        /// <exception cref="GemBox.Spreadsheet.ExcelFileException"></exception>
        [System.ComponentModel.Description("Saves any changes made to workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void Save()
        {
            // Needs a sheet name as well as an open wrapper, even though the whole workbook is
            // written.
            ValidateSetup(true, true);

            // Picks the target: SaveAsName when set, else FileName. SaveAsName is not cleared
            // afterwards, so every later Save keeps writing to it while FileName still names the
            // original file; SaveAs is the call that re-points the connector.
            string fileName = string.IsNullOrEmpty(SaveAsName) ? FileName : SaveAsName;
            // The options follow the target's extension: 'out.csv' gets the shared CsvOptions and
            // 'out.xlsx' gets null.
            mWrapper.Save(fileName, GetLoadSaveOptions(fileName));

            // Cleared only after the write has returned, so a save that throws leaves the workbook
            // marked modified and raises no Saved event.
            Modified = false;

            // raise event
            Saved?.Invoke(this, EventArgs.Empty);

            // notify connected ranges
            mRanges.ForEach(r => r.Notify(ExcelConnectorState.Saved));
        }

        /// <summary>
        /// Saves any changes made to workbook.
        /// </summary>
        /// <param name="message">Output error message.</param>
        /// <returns>True if successful, otherwise false.</returns>
        [System.ComponentModel.Description("Saves any changes made to workbook.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool Save(out string message)
        {
            // Reset up front so a successful call always reports a null message.
            message = null;

            try
            {
                // Runs the same steps as Save(). Any exception, including setup failures from
                // ValidateSetup, is traced and turned into a false result carrying its message.
                Save();
                return true;
            }
            catch (Exception x)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE,
                    $"Error saving excel workbook!\n{x.Message}");
                message = x.Message;
            }

            return false;
        }

        /// <summary>
        /// Saves any changes made to workbook if modified or forced.
        /// </summary>
        /// <param name="force">Save even if the workbook is not Modified.</param>
        /// <param name="message">Output error message.</param>
        /// <returns>True if no action is taken or successful save, otherwise false.</returns>
        [System.ComponentModel.Description("Saves any changes made to workbook if modified or forced.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool Save(bool force, out string message)
        {
            message = null;

            // With no wrapper Modified reads false, so an unforced call on a closed connector
            // returns true without checking setup. A forced call goes on to Save(), which then
            // fails setup validation and returns false.
            if (!Modified && !force)
                return true;

            try
            {
                // From here on the behaviour matches Save(out string): the same target choice,
                // events and notifications.
                Save();
                return true;
            }
            catch (Exception x)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, string.Format("Error saving excel workbook!\n{0}", x.Message));
                message = x.Message;
            }

            return false;
        }

        /// <summary>
        /// Saves the workbook to a new file path and attaches the connector to that file.
        /// </summary>
        /// <param name="saveAsName">The new file name to save workbook to.</param>
        /// <exception cref="Torrovio.Exceptions.BaseApplicationException">If file name or sheet name or wrapper are not properly setup.</exception>
        /// <exception cref="ArgumentNullException">If saveAsName is null, empty string or white space.</exception>
        [System.ComponentModel.Description("Saves the workbook to a new file path and attaches the connector to that file.")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void SaveAs(string saveAsName)
        {
            // Whitespace-only names are rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrWhiteSpace(saveAsName))
            {
                throw new ArgumentNullException(nameof(saveAsName));
            }
            // Full setup check before writing, so a closed connector throws before any file is
            // touched.
            ValidateSetup(true, true);
            // The options follow the new name's extension, so saving an xlsx workbook as
            // 'copy.csv' writes it with the shared CsvOptions.
            mWrapper.Save(saveAsName, GetLoadSaveOptions(saveAsName));
            // The fields are written directly instead of through FileName, whose setter would
            // close the open wrapper and re-read the sheet list. The workbook stays open,
            // SheetName and Password keep their values, and only the path and its folder type
            // change.
            mFileName = new ExpandableFilePath(saveAsName);
            if (!string.IsNullOrWhiteSpace(mFileName.FilePath))
            {
                mFileName.Folder = RaltaRix.ComponentModel.ExpandableFilePath.GetFolderType(mFileName.FilePath);
            }
            // The one-off target is used up, so a following Save writes to the new FileName.
            mSaveAsName = RaltaRix.ComponentModel.ExpandableFilePath.Empty;
            // The new file now holds the current state, so the dirty flag is reset and ranges are
            // told Modified before Saved.
            Modified = false;
            // raise event
            Saved?.Invoke(this, EventArgs.Empty);
            // notify connected ranges
            mRanges.ForEach(r => r.Notify(ExcelConnectorState.Saved));
        }

        /// <summary>
        /// Saves the workbook to a new file path.
        /// </summary>
        /// <param name="saveAsName">The new file name to save workbook to.</param>
        /// <param name="message">Output error message.</param>
        /// <returns>True if successful, otherwise false.</returns>
        [System.ComponentModel.Description("Saves the workbook to a new file path and attaches the connector to that file.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool SaveAs(string saveAsName, out string message)
        {
            message = null;

            try
            {
                // Wraps SaveAs(string). Argument, setup and write failures all come back as false
                // with the exception message, and the connector keeps its old FileName if the
                // write failed.
                SaveAs(saveAsName);
                return true;
            }
            catch (Exception x)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE,
                    "Error saving excel workbook as '" + saveAsName + "'!\n" + x.Message);
                    message = x.Message;
            }

            return false;
        }

        /// <summary>
        /// Reloads workbook data and all associated ranges.
        /// </summary>
        /// <param name="save">Whether to save current changes before reloading.</param>
        [System.ComponentModel.Description("Reloads workbook data and all associated ranges.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Reload(bool save)
        {
            // Requires an open wrapper and a sheet name, even though the whole workbook is
            // reloaded.
            ValidateSetup(true, true);
            // The save flag and SaveAsName go to the wrapper, and the options are derived from
            // SaveAsName, not FileName. With SaveAsName empty, Path.GetExtension gives an empty
            // extension, which takes the default case and selects the shared CsvOptions.
            mWrapper.Reload(save, SaveAsName, GetLoadSaveOptions(SaveAsName));

            // notify connected ranges
            mRanges.ForEach(r => r.Notify(ExcelConnectorState.Reloaded));
        }

        /// <summary>
        /// Exports the entire workbook to given PDF file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>True if successful, otherwise false.</returns>
        [System.ComponentModel.Description("Exports the entire workbook to given PDF file.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool SaveToPDF(string fileName)
        {
            // No sheet name is required, because the export covers the whole workbook.
            ValidateSetup(false, true);
            return mWrapper.SaveToPDF(fileName);
        }

        /// <summary>
        /// Exports sheet(s) in workbook to given PDF file.
        /// If no sheets are specified all sheets are exported.
        /// Note: entire sheet is exported does not respect
        /// the cells used.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sheetNames"></param>
        /// <returns>True if successful, otherwise false.</returns>
        [System.ComponentModel.Description("Exports sheet(s) in workbook to given PDF file.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool SaveToPDF(string fileName, params string[] sheetNames)
        {
            // With no names given, the params array is empty rather than null, and the wrapper
            // decides how to treat it.
            ValidateSetup(false, true);
            return mWrapper.SaveToPDF(fileName, sheetNames);
        }

        #region Workbook/File Operations

        /// <summary>
        /// Creates new workbook file on disk with one empty sheet.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="sheetName">The initial sheet name.</param>
        [System.ComponentModel.Description("Creates new workbook file on disk with one empty sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void NewWorkbook(string fileName, string sheetName)
        {
            // Works without an open workbook and never touches FileName, SheetName or the wrapper;
            // the new file has to be opened separately, for example with Open(string, out string).
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            // A fresh ExcelHelper is created for each call unless one was injected.
            IExcelHelper h = mHelper ?? new ExcelHelper();
            // This overload passes a null password to the helper.
            h.NewWorkbook(fileName, sheetName, null);
        }

        /// <summary>
        /// Creates new workbook file on disk with one empty sheet with a given password.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="sheetName">The initial sheet name.</param>
        /// <param name="password">Optional password.</param>
        [System.ComponentModel.Description("Creates new workbook file on disk with one empty sheet with a given password.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void NewWorkbook(string fileName, string sheetName, string password)
        {
            // Same checks as the two-argument form; only the password argument differs.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));
            if (string.IsNullOrWhiteSpace(sheetName))
                throw new ArgumentNullException(nameof(sheetName));

            IExcelHelper h = mHelper ?? new ExcelHelper();
            // The password is passed as given; null makes this the same call as the two-argument
            // overload.
            h.NewWorkbook(fileName, sheetName, password);
        }

        /// <summary>
        /// Returns all available sheet names.
        /// </summary>
        /// <returns>List of worksheet names.</returns>
        [System.ComponentModel.Description("Returns all available sheet names.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public IList<string> GetAllSheets()
        {
            // Workbook-level queries like this pass validateSheetName false: they act on the
            // workbook as a whole, so only a file name and an open wrapper are required.
            ValidateSetup(false, true);
            return mWrapper.GetAllSheets();
        }

        /// <summary>
        /// Returns available sheet count.
        /// </summary>
        /// <returns>The number of worksheets.</returns>
        [System.ComponentModel.Description("Returns available sheet count.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetSheetCount()
        {
            // Same workbook-level guard; the count comes from the open wrapper, not from the file
            // on disk.
            ValidateSetup(false, true);
            return mWrapper.GetSheetCount();
        }

        /// <summary>
        /// Returns sheet name at a given index.
        /// </summary>
        /// <param name="index">The (0..n-1) index of the worksheet.</param>
        /// <returns>The sheet name.</returns>
        [System.ComponentModel.Description("Returns sheet name at a given index.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetSheetName(int index)
        {
            // The index is 0-based, unlike the row and column indexes that the guarded methods in
            // this class require to be at least 1.
            ValidateSetup(false, true);
            return mWrapper.GetSheetName(index);
        }

        /// <summary>
        /// Adds a new sheet.
        /// </summary>
        /// <param name="sheetName">The name of the new sheet.</param>
        /// <returns>True if the sheet was added, otherwise false (e.g., exists or invalid state).</returns>
        [System.ComponentModel.Description("Adds a new sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool AddSheet(string sheetName)
        {
            // Returns the wrapper's result unchanged. The current SheetName is not moved to the
            // new sheet.
            ValidateSetup(false, true);
            return mWrapper.AddSheet(sheetName);
        }

        /// <summary>
        /// Inserts a new sheet at the given position.
        /// </summary>
        /// <param name="sheetName">The name of the new sheet.</param>
        [System.ComponentModel.Description("Inserts a new sheet at the given position.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void InsertSheet(string sheetName, int index)
        {
            // Returns nothing; an invalid name or index is left for the wrapper to report.
            ValidateSetup(false, true);
            mWrapper.InsertSheet(sheetName, index);
        }

        /// <summary>
        /// Deletes a sheet.
        /// </summary>
        /// <param name="sheetName">The name of the sheet.</param>
        [System.ComponentModel.Description("Deletes a sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool DeleteSheet(string sheetName)
        {
            // SheetName is not updated here, unlike in the RenameSheet methods.
            ValidateSetup(false, true);
            return mWrapper.DeleteSheet(sheetName);
        }

        /// <summary>
        /// Checks if sheet exists.
        /// </summary>
        /// <param name="sheetName">The name of the sheet.</param>
        /// <returns>True if the sheet exists, otherwise false.</returns>
        [System.ComponentModel.Description("Checks if sheet exists.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool SheetExists(string sheetName)
        {
            // Asks the open wrapper, so a sheet added but not yet saved is found.
            ValidateSetup(false, true);
            return mWrapper.SheetExists(sheetName);
        }

        /// <summary>
        /// Checks whether sheet is hidden or not.
        /// </summary>
        /// <param name="sheetName">The name of the sheet.</param>
        /// <returns>True if the sheet is hidden, otherwise false.</returns>
        [System.ComponentModel.Description("Checks whether sheet is hidden or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool IsSheetHidden(string sheetName)
        {
            // Workbook-level guard only; the named sheet does not need to be the current one.
            ValidateSetup(false, true);
            return mWrapper.IsSheetHidden(sheetName);
        }

        /// <summary>
        /// Recalculates all formulas on current sheet.
        /// </summary>
        [System.ComponentModel.Description("Recalculates all formulas on current sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Calculate()
        {
            // Uses the current SheetName; the overload below targets any sheet.
            ValidateSetup(true, true);
            mWrapper.CalculateSheet(SheetName);
        }

        /// <summary>
        /// Recalculates all formulas on a given sheet.
        /// </summary>
        [System.ComponentModel.Description("Recalculates all formulas on a given sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Calculate(string sheetName)
        {
            // Still requires a current sheet name to pass validation, even though the sheet to
            // recalculate is given explicitly.
            ValidateSetup(true, true);
            mWrapper.CalculateSheet(sheetName);
        }

        /// <summary>
        /// Renames a sheet at the given index with a new sheet name.
        /// </summary>
        [System.ComponentModel.Description("Renames a sheet at the given index with a new sheet name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void RenameSheet(string newSheetName, int index)
        {
            // Validation comes first, so the name at the index is read from the open workbook
            // before anything is renamed.
            ValidateSetup(true, true);

            // Captured before the rename because afterwards the index yields the new name, and the
            // comparison below could no longer detect that the active sheet was the one renamed.
            string oldSheetName = mWrapper.GetSheetName(index);
            mWrapper.RenameSheet(index, newSheetName);

            // keep convenience pointer in sync if we renamed the active sheet
            if (string.Compare(oldSheetName, SheetName, StringComparison.OrdinalIgnoreCase) == 0)
                SheetName = newSheetName;
        }

        /// <summary>
        /// Renames a sheet with a given sheet name.
        /// </summary>
        [System.ComponentModel.Description("Renames a sheet with a given sheet name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void RenameSheet(string oldSheetName, string newSheetName)
        {
            ValidateSetup(true, true);

            // The comparison is case-insensitive, so renaming 'data' to 'Summary' also moves
            // SheetName when it holds 'Data'. The SheetName setter then runs the validator once
            // initialized.
            mWrapper.RenameSheet(oldSheetName, newSheetName);

            // keep convenience pointer in sync if we renamed the active sheet
            if (String.Compare(oldSheetName, SheetName, StringComparison.OrdinalIgnoreCase) == 0)
                SheetName = newSheetName;
        }

        /// <summary>
        /// Renames the current sheet with a new sheet name.
        /// </summary>
        [System.ComponentModel.Description("Renames the current sheet with a new sheet name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void RenameSheet(string newSheetName)
        {
            // Renames the active sheet in the workbook first; if the wrapper throws, SheetName
            // keeps the old name.
            ValidateSetup(true, true);
            mWrapper.RenameSheet(SheetName, newSheetName);
            // Always moves SheetName with the rename, through the validating setter.
            SheetName = newSheetName;
        }

        /// <summary>
        /// Hides a sheet.
        /// </summary>
        /// <param name="sheetName">The sheet name.</param>
        [System.ComponentModel.Description("Hides a sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool HideSheet(string sheetName)
        {
            // Hiding requires a current sheet name even though it acts on the named sheet.
            ValidateSetup(true, true);
            return mWrapper.HideSheet(sheetName);
        }

        /// <summary>
        /// Unhides a sheet.
        /// </summary>
        /// <param name="sheetName">The sheet name.</param>
        [System.ComponentModel.Description("Unhides a sheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool UnhideSheet(string sheetName)
        {
            // Same guard as HideSheet; the wrapper's result is returned unchanged.
            ValidateSetup(true, true);
            return mWrapper.UnhideSheet(sheetName);
        }

        /// <summary>
        /// Adds new row at a given index.
        /// </summary>
        /// <param name="index">New row index.</param>
        [System.ComponentModel.Description("Adds new row at a given index.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void AddRow(int index)
        {
            ValidateSetup(true, true);
            // Row and column inserts act on the current SheetName only, with the index passed
            // unchanged.
            mWrapper.NewRow(SheetName, index);
        }

        /// <summary>
        /// Adds new column at a given index.
        /// </summary>
        /// <param name="index">New column index.</param>
        [System.ComponentModel.Description("Adds new column at a given index.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void AddColumn(int index)
        {
            ValidateSetup(true, true);
            // Same pattern as AddRow, for columns of the current sheet.
            mWrapper.NewColumn(SheetName, index);
        }

        /// <summary>
        /// Removes multiple rows.
        /// </summary>
        /// <param name="startRow">The start row index.</param>
        /// <param name="endRow">The end row index.</param>
        [System.ComponentModel.Description("Removes multiple rows.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void DeleteRows(int startRow, int endRow)
        {
            // The bounds go to the wrapper unchecked; nothing here enforces startRow <= endRow or
            // a lower bound.
            ValidateSetup(true, true);
            mWrapper.DeleteRows(SheetName, startRow, endRow);
        }

        /// <summary>
        /// Removes multiple columns.
        /// </summary>
        /// <param name="startColumn">The start column index.</param>
        /// <param name="endColumn">The end column index.</param>
        [System.ComponentModel.Description("Removes multiple columns.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void DeleteColumns(int startColumn, int endColumn)
        {
            // As with DeleteRows, the column bounds are passed unchecked.
            ValidateSetup(true, true);
            mWrapper.DeleteColumns(SheetName, startColumn, endColumn);
        }
        #endregion

        #region Row/Cell Operations

        /// <summary>
        /// Clears cell values and formulas within the given address range.
        /// The 'ValueOnly' option clears only cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Clears cell values and formulas within the given address range.\r\nThe 'ValueOnly' option clears only cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ClearCells(string startAddress, string endAddress, ExcelOption option)
        {
            // Clear, copy and move operations all use the current SheetName as the source and pass
            // the ExcelOption through untouched.
            ValidateSetup(true, true);
            mWrapper.ClearCells(SheetName, startAddress, endAddress, option);
        }
        
        /// <summary>
        /// Clears cell values and formulas within the given address range.
        /// The 'ValueOnly' option clears only cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Clears cell values and formulas within the given address range.\r\nThe 'ValueOnly' option clears only cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ClearCells(int startRow, int startColumn, int endRow, int endColumn, ExcelOption option)
        {
            // Numeric form of the same clear; the indexes are passed without range checks.
            ValidateSetup(true, true);
            mWrapper.ClearCells(SheetName, startRow, startColumn, endRow, endColumn, option);
        }

        /// <summary>
        /// Clears cell values and formulas within the given address range.
        /// The 'ValueOnly' option clears only cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Clears cell values and formulas within the given address range.\r\nThe 'ValueOnly' option clears only cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ClearRow(int row, ExcelOption option)
        {
            // Same guard pattern; the row index goes to the wrapper without a range check.
            ValidateSetup(true, true);
            mWrapper.ClearRow(SheetName, row, option);
        }

        /// <summary>
        /// Clears cell values and formulas within the given address range.
        /// The 'ValueOnly' option clears only cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Clears cell values and formulas within the given address range.\r\nThe 'ValueOnly' option clears only cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally clears cells with non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ClearColumn(int column, ExcelOption option)
        {
            // Same guard pattern for a whole column of the current sheet.
            ValidateSetup(true, true);
            mWrapper.ClearColumn(SheetName, column, option);
        }

        /// <summary>
        /// Copies rows to another sheet at a specified position.
        /// The 'ValueOnly' option copies only values or formulas.
        /// The 'ValueAndStyle' option additionally copies all formatting.
        /// </summary>
        /// <param name="destinationSheetName"></param>
        /// <param name="startRow">The start row index.</param>
        /// <param name="endRow">The end row index.</param>
        /// <param name="destinationRow">The destination row index.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Copies rows to another sheet at a specified position.\r\nThe 'ValueOnly' option copies only values or formulas.\r\nThe 'ValueAndStyle' option additionally copies all formatting.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void CopyRows(string destinationSheetName, int startRow, int endRow, int destinationRow, ExcelOption option)
        {
            // The source sheet is always SheetName; the destination is passed as given, and the
            // current sheet does not change afterwards.
            ValidateSetup(true, true);
            mWrapper.CopyRows(SheetName, destinationSheetName, startRow, endRow, destinationRow, option);
        }

        /// <summary>
        /// Copies specified cells to another sheet at a specified position.
        /// The 'ValueOnly' option copies only values or formulas.
        /// The 'ValueAndStyle' option additionally copies all formatting.        
        /// </summary>
        /// <param name="destinationSheetName"></param>
        /// <param name="startRow">The start row index.</param>
        /// <param name="startColumn">The start column index.</param>
        /// <param name="endRow">The end row index.</param>
        /// <param name="endColumn">The end column index.</param>
        /// <param name="destinationRow">The destination row index.</param>
        /// <param name="destinationColumn">The destination column index.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Copies specified cells to another sheet at a specified position.\r\nThe 'ValueOnly' option copies only values or formulas.\r\nThe 'ValueAndStyle' option additionally copies all formatting.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void CopyCells(string destinationSheetName, int startRow, int startColumn, int endRow, int endColumn,
            int destinationRow, int destinationColumn, ExcelOption option)
        {
            // Copies a rectangular block from the current sheet; all indexes are forwarded without
            // validation.
            ValidateSetup(true, true);
            mWrapper.CopyCells(SheetName, destinationSheetName, startRow, startColumn, endRow, endColumn,
                destinationRow, destinationColumn, option);
        }

        /// <summary>
        /// Copies columns to another sheet at a specified position.
        /// The 'ValueOnly' option copies only values or formulas.
        /// The 'ValueAndStyle' option additionally copies all formatting.
        /// </summary>
        /// <param name="startRow">The start row index.</param>
        /// <param name="startColumn">The start column index.</param>
        /// <param name="endRow">The end row index.</param>
        /// <param name="endColumn">The end column index.</param>
        /// <param name="destinationRow">The destination row index.</param>
        /// <param name="destinationColumn">The destination column index.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Copies columns to another sheet at a specified position.\r\nThe 'ValueOnly' option copies only values or formulas.\r\nThe 'ValueAndStyle' option additionally copies all formatting.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void CopyColumns(string destinationSheetName, int startColumn, int endColumn,
            int destinationColumn, ExcelOption option)
        {
            // Column copy from the current sheet, with the indexes forwarded as given.
            ValidateSetup(true, true);
            mWrapper.CopyColumns(SheetName, destinationSheetName, startColumn, endColumn, destinationColumn, option);
        }

        /// <summary>
        /// Moves rows to another sheet at a specified position. 
        /// The 'ValueOnly' option moves only values or formulas.
        /// The 'ValueAndStyle' option additionally moves all formatting.
        /// </summary>
        /// <param name="destinationSheetName"></param>
        /// <param name="startRow">The start row index.</param>
        /// <param name="endRow">The end row index.</param>
        /// <param name="destinationRow">The destination row index.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Moves rows to another sheet at a specified position.\r\nThe 'ValueOnly' option moves only values or formulas.\r\nThe 'ValueAndStyle' option additionally moves all formatting.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void MoveRows(string destinationSheetName, int startRow, int endRow, int destinationRow, ExcelOption option)
        {
            // Moves rather than copies, so the rows leave the current sheet; the option is
            // forwarded unchanged.
            ValidateSetup(true, true);
            mWrapper.MoveRows(SheetName, destinationSheetName, startRow, endRow, destinationRow, option);
        }

        /// <summary>
        /// Moves columns to another sheet at a specified position.
        /// The 'ValueOnly' option moves only values or formulas.
        /// The 'ValueAndStyle' option additionally moves all formatting.
        /// </summary>
        /// <param name="destinationSheetName"></param>
        /// <param name="startColumn">The start column index.</param>
        /// <param name="endColumn">The end column index.</param>
        /// <param name="destinationColumn">The destination column index.</param>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Moves columns to another sheet at a specified position.\r\nThe 'ValueOnly' option moves only values or formulas.\r\nThe 'ValueAndStyle' option additionally moves all formatting.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void MoveColumns(string destinationSheetName, int startColumn, int endColumn,
            int destinationColumn, ExcelOption option)
        {
            // Column move from the current sheet; SheetName keeps pointing at the source.
            ValidateSetup(true, true);
            mWrapper.MoveColumns(SheetName, destinationSheetName, startColumn, endColumn, destinationColumn, option);
        }

        #endregion

        #region Value Setters/Getters

        /// <summary>
        /// Returns cell value.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public object GetCellValue(string address)
        {
            // Cell reads and writes always use the current SheetName. The address forms take
            // A1-style text and the row/column forms take numeric indexes.
            ValidateSetup(true, true);
            return mWrapper.GetCellValue(SheetName, address);
        }

        /// <summary>
        /// Returns cell value. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public object GetCellValue(int row, int column)
        {
            // Numeric form; the indexes are not range-checked here.
            ValidateSetup(true, true);
            return mWrapper.GetCellValue(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell value.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        [System.ComponentModel.Description("Sets cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellValue(string address, object value)
        {
            ValidateSetup(true, true);
            // Writes use StringFormatting as the formatting mode; the trailing true is passed to
            // the wrapper unchanged.
            mWrapper.SetCellValue(SheetName, address, value, StringFormatting, true);
        }

        /// <summary>
        /// Sets cell value.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        [System.ComponentModel.Description("Sets cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellValue(int row, int column, object value)
        {
            ValidateSetup(true, true);
            // Same write path as the address form, with the same trailing flag.
            mWrapper.SetCellValue(SheetName, row, column, value, StringFormatting, true);
        }

        /// <summary>
        /// Returns formatted cell value.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns formatted cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormattedValue(string address)
        {
            ValidateSetup(true, true);
            // Read-only; the formatting is applied inside the wrapper.
            return mWrapper.GetCellFormattedValue(SheetName, address);
        }

        /// <summary>
        /// Returns formatted cell value. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns formatted cell value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormattedValue(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the formatted read.
            return mWrapper.GetCellFormattedValue(SheetName, row, column);
        }

        /// <summary>
        /// Returns cell string value. 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell string value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellStringValue(string address)
        {
            ValidateSetup(true, true);
            // String form of the read, produced by the wrapper.
            return mWrapper.GetCellStringValue(SheetName, address);
        }

        /// <summary>
        /// Returns cell string value. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell string value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellStringValue(int row, int column)
        {
            // Numeric form; SetHeader uses this same wrapper call to read header text.
            ValidateSetup(true, true);
            return mWrapper.GetCellStringValue(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell string value.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        [System.ComponentModel.Description("Sets cell string value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellStringValue(string address, string value)
        {
            ValidateSetup(true, true);
            // Unlike SetCellValue, this passes no trailing flag, only the value and
            // StringFormatting.
            mWrapper.SetCellStringValue(SheetName, address, value, StringFormatting);
        }

        /// <summary>
        /// Sets cell string value.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        [System.ComponentModel.Description("Sets cell string value.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellStringValue(int row, int column, string value)
        {
            ValidateSetup(true, true);
            // Numeric form of the string write, with the same formatting mode.
            mWrapper.SetCellStringValue(SheetName, row, column, value, StringFormatting);
        }
        #endregion

        #region Retrieving Addresses and Positions

        /// <summary>
        /// Returns address of the first cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.
        /// </summary>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Returns address of the first cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetFirstCellAddress(ExcelSearch option)
        {
            ValidateSetup(true, true);
            // This overload searches the whole current sheet; the overloads below narrow the
            // search to an address or index range.
            return mWrapper.GetFirstCellAddress(SheetName, option);
        }

        /// <summary>
        /// Returns address of the first cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="option">See description.</param>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        [System.ComponentModel.Description("Returns address of the first cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetFirstCellAddress(string startAddress, string endAddress, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // The address range is passed as text and interpreted by the wrapper.
            return mWrapper.GetFirstCellAddress(SheetName, startAddress, endAddress, option);
        }

        /// <summary>
        /// Returns address of the first cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="option">See description.</param>
        /// <param name="startRow"></param>
        /// <param name="startColumn"></param>
        /// <param name="endRow"></param>
        /// <param name="endColumn"></param>
        [System.ComponentModel.Description("Returns address of the first cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetFirstCellAddress(int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Index range form; the indexes are forwarded unchecked.
            return mWrapper.GetFirstCellAddress(SheetName, startRow, startColumn, endRow, endColumn, option);
        }

        /// <summary>
        /// Returns address of the last cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.
        /// </summary>
        /// <param name="option">See description.</param>
        [System.ComponentModel.Description("Returns address of the last cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetLastCellAddress(ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Mirror of GetFirstCellAddress for the last used cell of the current sheet.
            return mWrapper.GetLastCellAddress(SheetName, option);
        }

        /// <summary>
        /// Returns address of the last cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="option">See description.</param>
        /// <param name="startAddress">The start address, for example, 'B1'.</param>
        /// <param name="endAddress">The end address, for example, 'C1'.</param>
        [System.ComponentModel.Description("Returns address of the last cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetLastCellAddress(string startAddress, string endAddress, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Address range form of the last-cell search.
            return mWrapper.GetLastCellAddress(SheetName, startAddress, endAddress, option);
        }

        /// <summary>
        /// Returns address of the last cell with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.    
        /// </summary>
        /// <param name="option">See description.</param>
        /// <param name="startRow"></param>
        /// <param name="startColumn"></param>
        /// <param name="endRow"></param>
        /// <param name="endColumn"></param>
        [System.ComponentModel.Description("Returns address of the last cell with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetLastCellAddress(int startRow, int startColumn, int endRow, int endColumn, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Index range form of the last-cell search.
            return mWrapper.GetLastCellAddress(SheetName, startRow, startColumn, endRow, endColumn, option);
        }

        /// <summary>
        /// Returns first row with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <param name="option">See description.</param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first row with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetFirstRow(int startRow, int endRow, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Searches rows startRow to endRow of the current sheet; the bounds are forwarded as
            // given.
            return mWrapper.GetFirstRow(SheetName, startRow, endRow, option);
        }

        /// <summary>
        /// Returns last row with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <param name="option">See description.</param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns last row with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetLastRow(int startRow, int endRow, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Mirror of GetFirstRow, scanning for the last row with data or style.
            return mWrapper.GetLastRow(SheetName, startRow, endRow, option);
        }

        /// <summary>
        /// Returns first column with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <param name="option">See description.</param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first column with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetFirstColumn(int startColumn, int endColumn, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Column counterpart of GetFirstRow.
            return mWrapper.GetFirstColumn(SheetName, startColumn, endColumn, option);
        }

        /// <summary>
        /// Returns last column with data and/or formatting.
        /// The 'ValueOnly' option searches only for cells that have values or formulas.
        /// The 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.        
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <param name="option">See description.</param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns last column with data and/or formatting.\r\nThe 'ValueOnly' option searches only for cells that have values or formulas.\r\nThe 'ValueAndStyle' option additionally searches for cells with a non-default style, such as formatting or color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetLastColumn(int startColumn, int endColumn, ExcelSearch option)
        {
            ValidateSetup(true, true);
            // Column counterpart of GetLastRow.
            return mWrapper.GetLastColumn(SheetName, startColumn, endColumn, option);
        }

        /// <summary>
        /// Returns the used cell range for the current sheet.
        /// When ignoreCellsWithoutValue is true, only cells with values are included.
        /// When false, cells with formatting only are also included.
        /// Returns null if the sheet has no used cells.
        /// </summary>
        [System.ComponentModel.Description("Returns the used cell range for the current sheet.\r\nWhen ignoreCellsWithoutValue is true, only cells with values are included.\r\nWhen false, cells with formatting only are also included.\r\nReturns null if the sheet has no used cells.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public CellRange GetUsedCellRange(bool ignoreCellsWithoutValue)
        {
            ValidateSetup(true, true);
            // The result can be null for an empty sheet, so callers must check it before use.
            return mWrapper.GetUsedCellRange(SheetName, ignoreCellsWithoutValue);
        }

        /// <summary>
        /// Returns the start and end addresses of the used cell range for the current sheet.
        /// When ignoreCellsWithoutValue is true, only cells with values are included.
        /// When false, cells with formatting only are also included.
        /// Returns null addresses if the sheet has no used cells.
        /// </summary>
        [System.ComponentModel.Description("Returns the start and end addresses of the used cell range for the current sheet.\r\nWhen ignoreCellsWithoutValue is true, only cells with values are included.\r\nWhen false, cells with formatting only are also included.\r\nReturns null addresses if the sheet has no used cells.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void GetUsedCellAddresses(bool ignoreCellsWithoutValue, out string startAddress, out string endAddress)
        {
            ValidateSetup(true, true);
            // Both addresses come back through out parameters and are null together for an empty
            // sheet.
            mWrapper.GetUsedCellAddresses(SheetName, ignoreCellsWithoutValue, out startAddress, out endAddress);
        }

        /// <summary>
        /// Returns the row and column indexes of the used cell range for the current sheet.
        /// When ignoreCellsWithoutValue is true, only cells with values are included.
        /// When false, cells with formatting only are also included.
        /// Returns 0 for all indexes if the sheet has no used cells.
        /// </summary>
        [System.ComponentModel.Description("Returns the row and column indexes of the used cell range for the current sheet.\r\nWhen ignoreCellsWithoutValue is true, only cells with values are included.\r\nWhen false, cells with formatting only are also included.\r\nReturns 0 for all indexes if the sheet has no used cells.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void GetUsedCellIndexes(bool ignoreCellsWithoutValue, out int startRow, out int startColumn, out int endRow, out int endColumn)
        {
            ValidateSetup(true, true);
            // SetHeader relies on this call: zero start or end columns for an empty sheet mean
            // there are no columns to scan.
            mWrapper.GetUsedCellIndexes(SheetName, ignoreCellsWithoutValue, out startRow, out startColumn, out endRow, out endColumn);
        }

        #endregion

        #region Header Maintenance

        /// <summary>
        /// Captures the header from the specified row of the current sheet.
        /// The header range spans from the first to the last non-empty cell on the row,
        /// with the first non-empty cell treated as header column 1. The header is retained until ClearHeader is called.
        /// </summary>
        [System.ComponentModel.Description("Captures the header from the specified row of the current sheet. The header range spans from the first to the last non-empty cell on the row, with the first non-empty cell treated as header column 1. The header is retained until ClearHeader is called.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetHeader(int row)
        {
            // Rows are 1-based; zero and negatives are rejected before the workbook is touched.
            if (row <= 0)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Invalid row {row}");

            ValidateSetup(true, true);

            // The scan width comes from the used range of the whole sheet, counting only cells
            // with values, not from the header row alone; the row is scanned across the full used
            // width.
            mWrapper.GetUsedCellIndexes(SheetName, true, out var startRow, out var startColumn, out var endRow, out var endColumn);

            // The old header is dropped before scanning, so if this call throws the connector is
            // left with no header.
            mHeader.Clear();
            mHeaderStartColumn = 0;

            // An empty sheet reports zero columns and skips the loop, which leads to the exception
            // at the end.
            if (startColumn > 0 && endColumn > 0)
            {
                for (int column = startColumn; column <= endColumn; column++)
                {
                    string value = mWrapper.GetCellStringValue(SheetName, row, column);

                    // Blank and whitespace-only cells are skipped but still count in the
                    // numbering, because the header column is computed from the sheet column.
                    if (string.IsNullOrWhiteSpace(value))
                        continue;

                    // The first non-empty cell fixes the offset for every later header column.
                    if (mHeaderStartColumn == 0)
                        mHeaderStartColumn = column;

                    // Example: used columns 2 to 6, header text in columns 3 and 5 and a blank
                    // column 4. The start is 3, so column 3 maps to 1 and column 5 maps to 5 - 3 +
                    // 1 = 3.
                    int headerColumn = column - mHeaderStartColumn + 1;

                    // Duplicate texts, including ones that differ only by case, keep their first
                    // position, and later occurrences are only traced.
                    if (mHeader.TryGetValue(value, out int existing))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.OFFICE, this, 
                            $"Duplicate header name '{value}' encountered at header column {headerColumn}; keeping first occurrence at header column {existing}.");
                        continue;
                    }

                    mHeader[value] = headerColumn;
                }
            }

            // Zero after the scan means no cell on the row had text, so no header is stored.
            if (mHeaderStartColumn == 0)
                throw new ApplicationException($"Cannot set header from row {row}: no non-empty cells were found.");
        }

        /// <summary>
        /// Returns the 1-based header column index for the given header name, or 0 if not found.
        /// Column name is case-insensitive
        /// </summary>
        [System.ComponentModel.Description("Returns the 1-based header column index for the given header name, or 0 if not found. Column name is case-insensitive")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int GetHeaderColumn(string header)
        {
            // Blank names are rejected before the state check, so a blank name throws
            // ArgumentNullException even when no header is set.
            if (string.IsNullOrWhiteSpace(header))
                throw new ArgumentNullException(nameof(header));

            // Uses the start-column sentinel rather than the dictionary's count to decide whether
            // a header exists.
            if (mHeaderStartColumn == 0)
                throw new ApplicationException("Header has not been set. Call SetHeader before using header-based methods.");

            // An unknown name returns 0 instead of throwing. The value is relative to the header
            // start: with the header starting at sheet column 3, a result of 1 means sheet column
            // 3.
            return mHeader.GetValueOrDefault(header, 0);
        }

        /// <summary>
        /// Clears the stored header.
        /// </summary>
        [System.ComponentModel.Description("Clears the stored header.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ClearHeader()
        {
            // Both parts of the header state are reset together, so later header-based calls throw
            // until SetHeader runs again.
            mHeader.Clear();
            mHeaderStartColumn = 0;
        }
        #endregion

        #region Header-Based Cell Getters/Setters

        /// <summary>
        /// Returns cell value for the given row and header column name.
        /// </summary>
        [System.ComponentModel.Description("Returns cell value for the given row and header column name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public object GetCellValue(int row, string columnName)
        {
            // Argument checks come first, then setup, then header resolution, so a bad row throws
            // before any workbook or header state is consulted.
            if (row <= 0)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Invalid row {row}");

            if (string.IsNullOrWhiteSpace(columnName))
                throw new ArgumentNullException(nameof(columnName));

            ValidateSetup(true, true);
            // Maps the header text to an absolute sheet column. The row is a sheet row, not an
            // offset from the header row, so row 1 may address the header itself.
            ResolveHeaderRequest(columnName, out int actualColumn);

            // Reads through the same wrapper call as GetCellValue(int, int).
            return mWrapper.GetCellValue(SheetName, row, actualColumn);
        }

        /// <summary>
        /// Returns cell string value for the given row and header column name.
        /// </summary>
        [System.ComponentModel.Description("Returns cell string value for the given row and header column name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellStringValue(int row, string columnName)
        {
            // Same argument order and checks as GetCellValue(int, string).
            if (row <= 0)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Invalid row {row}");

            if (string.IsNullOrWhiteSpace(columnName))
                throw new ArgumentNullException(nameof(columnName));

            ValidateSetup(true, true);
            // An unknown header name throws here rather than reading column 0.
            ResolveHeaderRequest(columnName, out int actualColumn);

            return mWrapper.GetCellStringValue(SheetName, row, actualColumn);
        }

        /// <summary>
        /// Sets cell value for the given row and header column name.
        /// </summary>
        [System.ComponentModel.Description("Sets cell value for the given row and header column name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellValue(int row, string columnName, object value)
        {
            // Same validation sequence as the header-based getters.
            if (row <= 0)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Invalid row {row}");

            if (string.IsNullOrWhiteSpace(columnName))
                throw new ArgumentNullException(nameof(columnName));

            ValidateSetup(true, true);
            ResolveHeaderRequest(columnName, out int actualColumn);

            // Writes through the same path as SetCellValue(int, int, object), including
            // StringFormatting and the trailing flag.
            mWrapper.SetCellValue(SheetName, row, actualColumn, value, StringFormatting, true);
        }

        /// <summary>
        /// Sets cell string value for the given row and header column name.
        /// </summary>
        [System.ComponentModel.Description("Sets cell string value for the given row and header column name.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellStringValue(int row, string columnName, string value)
        {
            // Same validation sequence as the other header-based helpers.
            if (row <= 0)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Invalid row {row}");

            if (string.IsNullOrWhiteSpace(columnName))
                throw new ArgumentNullException(nameof(columnName));

            ValidateSetup(true, true);
            ResolveHeaderRequest(columnName, out int actualColumn);

            // Writes through the same path as SetCellStringValue(int, int, string).
            mWrapper.SetCellStringValue(SheetName, row, actualColumn, value, StringFormatting);
        }

        #endregion

        #region Formatting

        /// <summary>
        /// Returns cell font.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell font.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Font GetCellFont(string address)
        {
            ValidateSetup(true, true);
            // Formatting getters and setters all act on the current sheet and leave the conversion
            // of Font, Color and alignment values to the wrapper.
            return mWrapper.GetCellFont(SheetName, address);
        }

        /// <summary>
        /// Returns cell font. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell font.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Font GetCellFont(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the font read.
            return mWrapper.GetCellFont(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell font.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="font"></param>
        [System.ComponentModel.Description("Sets cell font.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFont(string address, Font font)
        {
            ValidateSetup(true, true);
            // The Font object is handed to the wrapper as given.
            mWrapper.SetCellFont(SheetName, address, font);
        }

        /// <summary>
        /// Sets cell font.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="font"></param>
        [System.ComponentModel.Description("Sets cell font.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFont(int row, int column, Font font)
        {
            ValidateSetup(true, true);
            // Numeric form of the font write.
            mWrapper.SetCellFont(SheetName, row, column, font);
        }

        /// <summary>
        /// Returns cell value format.
        /// Format is returned in xlsx format and will need to be converted to 
        /// .NET supported string format if set with SetCellFormat.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>xslx cell format.</returns>
        [System.ComponentModel.Description("Returns cell value format.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormat(string address)
        {
            ValidateSetup(true, true);
            // The returned string is the workbook's own number format, not a .NET format string.
            return mWrapper.GetCellFormat(SheetName, address);
        }

        /// <summary>
        /// Returns cell value format. 
        /// Format is returned in xlsx format and will need to be converted to 
        /// .NET supported string format if set with SetCellFormat.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell value format.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormat(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form; returns the same kind of format string as the address form.
            return mWrapper.GetCellFormat(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell value format.
        /// Helper operation will convert it to the 'xlsx format' expected by Excel.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="format">.NET formatted string supported by Excel</param>
        [System.ComponentModel.Description("Sets cell value format.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFormat(string address, string format)
        {
            ValidateSetup(true, true);
            // The wrapper converts the .NET-style format before it is stored on the cell.
            mWrapper.SetCellFormat(SheetName, address, format);
        }

        /// <summary>
        /// Sets cell value format.
        /// Helper operation will convert it to the 'xlsx format' expected by Excel. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="format">.NET formatted string supported by Excel</param>
        [System.ComponentModel.Description("Sets cell value format.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFormat(int row, int column, string format)
        {
            ValidateSetup(true, true);
            // Numeric form of the format write, with the same conversion.
            mWrapper.SetCellFormat(SheetName, row, column, format);
        }

        /// <summary>
        /// Returns cell foreground color.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Color GetCellForegroundColor(string address)
        {
            ValidateSetup(true, true);
            // Colour read from the current sheet, converted by the wrapper into a
            // System.Drawing.Color.
            return mWrapper.GetCellForegroundColor(SheetName, address);
        }

        /// <summary>
        /// Returns cell foreground color. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Color GetCellForegroundColor(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the foreground colour read.
            return mWrapper.GetCellForegroundColor(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell foreground color.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description(
            "Sets cell foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellForegroundColor(string address, Color color)
        {
            ValidateSetup(true, true);
            // The Color value is forwarded unchanged to the wrapper.
            mWrapper.SetCellForegroundColor(SheetName, address, color);
        }

        /// <summary>
        /// Sets cell foreground color.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets cell foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellForegroundColor(int row, int column, Color color)
        {
            ValidateSetup(true, true);
            // Numeric form of the foreground colour write.
            mWrapper.SetCellForegroundColor(SheetName, row, column, color);
        }

        /// <summary>
        /// Returns cell background color.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Color GetCellBackgroundColor(string address)
        {
            ValidateSetup(true, true);
            // Background counterpart of GetCellForegroundColor.
            return mWrapper.GetCellBackgroundColor(SheetName, address);
        }

        /// <summary>
        /// Returns cell background color. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public Color GetCellBackgroundColor(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the background colour read.
            return mWrapper.GetCellBackgroundColor(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell background color.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets cell background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellBackgroundColor(string address, Color color)
        {
            ValidateSetup(true, true);
            // Background counterpart of SetCellForegroundColor.
            mWrapper.SetCellBackgroundColor(SheetName, address, color);
        }

        /// <summary>
        /// Sets cell background color.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets cell background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellBackgroundColor(int row, int column, Color color)
        {
            ValidateSetup(true, true);
            // Numeric form of the background colour write.
            mWrapper.SetCellBackgroundColor(SheetName, row, column, color);
        }

        /// <summary>
        /// Returns cell horizontal alignment.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell horizontal alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public HorizontalAlignment GetCellHorizontalAlignment(string address)
        {
            ValidateSetup(true, true);
            // Alignment is returned as the enum the wrapper produces.
            return mWrapper.GetCellHorizontalAlignment(SheetName, address);
        }

        /// <summary>
        /// Returns cell horizontal alignment. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell horizontal alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public HorizontalAlignment GetCellHorizontalAlignment(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the horizontal alignment read.
            return mWrapper.GetCellHorizontalAlignment(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell horizontal alignment.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="alignment"></param>
        [System.ComponentModel.Description("Sets cell horizontal alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellHorizontalAlignment(string address, HorizontalAlignment alignment)
        {
            ValidateSetup(true, true);
            // The alignment value is forwarded unchanged.
            mWrapper.SetCellHorizontalAlignment(SheetName, address, alignment);
        }

        /// <summary>
        /// Sets cell horizontal alignment.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="alignment"></param>
        [System.ComponentModel.Description("Sets cell horizontal alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellHorizontalAlignment(int row, int column, HorizontalAlignment alignment)
        {
            ValidateSetup(true, true);
            // Numeric form of the horizontal alignment write.
            mWrapper.SetCellHorizontalAlignment(SheetName, row, column, alignment);
        }

        /// <summary>
        /// Returns cell vertical alignment.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell vertical alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public VerticalAlignment GetCellVerticalAlignment(string address)
        {
            ValidateSetup(true, true);
            // Vertical counterpart of GetCellHorizontalAlignment.
            return mWrapper.GetCellVerticalAlignment(SheetName, address);
        }

        /// <summary>
        /// Returns cell vertical alignment. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell vertical alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public VerticalAlignment GetCellVerticalAlignment(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the vertical alignment read.
            return mWrapper.GetCellVerticalAlignment(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell vertical alignment.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="alignment"></param>
        [System.ComponentModel.Description("Sets cell vertical alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellVerticalAlignment(string address, VerticalAlignment alignment)
        {
            ValidateSetup(true, true);
            // Vertical counterpart of SetCellHorizontalAlignment.
            mWrapper.SetCellVerticalAlignment(SheetName, address, alignment);
        }

        /// <summary>
        /// Sets cell vertical alignment.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="alignment"></param>
        [System.ComponentModel.Description("Sets cell vertical alignment.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellVerticalAlignment(int row, int column, VerticalAlignment alignment)
        {
            ValidateSetup(true, true);
            // Numeric form of the vertical alignment write.
            mWrapper.SetCellVerticalAlignment(SheetName, row, column, alignment);
        }

        #endregion

        #region Attributes Setters/Getters

        // row

        /// <summary>
        /// Sets the entire row foreground color.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets the entire row foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetRowForegroundColor(int row, Color color)
        {
            ValidateSetup(true, true);
            // Whole-row styling applies to the current sheet; the row index is forwarded
            // unchecked.
            mWrapper.SetRowForegroundColor(SheetName, row, color);
        }

        /// <summary>
        /// Sets the entire row background color.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets the entire row background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetRowBackgroundColor(int row, Color color)
        {
            ValidateSetup(true, true);
            // Background counterpart of SetRowForegroundColor.
            mWrapper.SetRowBackgroundColor(SheetName, row, color);
        }

        // column

        /// <summary>
        /// Sets the entire column foreground color.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets the entire column foreground color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetColumnForegroundColor(int column, Color color)
        {
            ValidateSetup(true, true);
            // Whole-column styling applies to the current sheet, like the row versions above.
            mWrapper.SetColumnForegroundColor(SheetName, column, color);
        }

        /// <summary>
        /// Sets the entire column background color.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="color"></param>
        [System.ComponentModel.Description("Sets the entire column background color.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetColumnBackgroundColor(int column, Color color)
        {
            ValidateSetup(true, true);
            // Background counterpart of SetColumnForegroundColor.
            mWrapper.SetColumnBackgroundColor(SheetName, column, color);
        }

        // row

        /// <summary>
        /// Sets the entire row height rounded to 1 decimal point.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="height"></param>
        [System.ComponentModel.Description("Sets the entire row height rounded to 1 decimal point.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetRowHeight(int row, double height)
        {
            ValidateSetup(true, true);
            // The height is passed as given; any rounding happens in the wrapper.
            mWrapper.SetRowHeight(SheetName, row, height);
        }

        /// <summary>
        /// Gets the entire row height rounded to 1 decimal point.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Gets the entire row height rounded to 1 decimal point.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double GetRowHeight(int row)
        {
            ValidateSetup(true, true);
            // Read back through the wrapper for the current sheet.
            return mWrapper.GetRowHeight(SheetName, row);
        }

        // column

        /// <summary>
        /// Sets the entire column width rounded to 2 decimal points.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="width"></param>
        [System.ComponentModel.Description("Sets the entire column width rounded to 2 decimal points.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetColumnWidth(int column, double width)
        {
            ValidateSetup(true, true);
            // The width is passed as given; any rounding happens in the wrapper.
            mWrapper.SetColumnWidth(SheetName, column, width);
        }


        /// <summary>
        /// Gets the entire column width rounded to 2 decimal points.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Gets the entire column width rounded to 2 decimal points.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public double GetColumnWidth(int column)
        {
            ValidateSetup(true, true);
            // Read back through the wrapper for the current sheet.
            return mWrapper.GetColumnWidth(SheetName, column);
        }

        #endregion

        #region Searching Methods

        /// <summary>
        /// Sorts by columns in a given range.
        /// SortColumns is a comma separated list of columns with an optional plus or minus sign, respectively 
        /// denoting ascending or descending. Default order is ascending.
        /// Examples: "1,3+,4-" 
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="endAddress"></param>
        /// <param name="sortColumns"></param>
        [System.ComponentModel.Description("Sorts by columns in a given range.\r\nSortColumns is a comma separated list of columns with an optional plus or minus sign, respectively denoting ascending or descending. Default order is ascending.\r\nExamples: \"1,3+,4-\"")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Sort(string startAddress, string endAddress, string sortColumns)
        {
            ValidateSetup(true, true);
            // The sort specification is passed as unparsed text, so a malformed specification is
            // reported by the wrapper, not checked here.
            mWrapper.Sort(SheetName, startAddress, endAddress, sortColumns);
        }

        /// <summary>
        /// Sorts by columns in a given range.
        /// SortColumns is a comma separated list of columns with an optional plus or minus sign, respectively 
        /// denoting ascending or descending. Default order is ascending.
        /// Examples: "1,3+,4-" 
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="startColumn"></param>
        /// <param name="endRow"></param>
        /// <param name="endColumn"></param>
        /// <param name="sortColumns"></param>
        [System.ComponentModel.Description("Sorts by columns in a given range.\r\nSortColumns is a comma separated list of columns with an optional plus or minus sign, respectively denoting ascending or descending. Default order is ascending.\r\nExamples: \"1,3+,4-\"")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void Sort(int startRow, int startColumn, int endRow, int endColumn, string sortColumns)
        {
            ValidateSetup(true, true);
            // Index form of the same sort; the range bounds are forwarded unchecked.
            mWrapper.Sort(SheetName, startRow, startColumn, endRow, endColumn, sortColumns);
        }

        // single cell

        /// <summary>
        /// Returns first matching cell address.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, out string address)
        {
            ValidateSetup(true, true);
            // Single-cell searches return true when found and give the match through the out
            // parameter; which match counts as first depends on the wrapper's scan order.
            return mWrapper.FindCellAddress(SheetName, value, out address);
        }

        /// <summary>
        /// Returns first matching cell address.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, out int row, out int column)
        {
            ValidateSetup(true, true);
            // Same search, returning numeric indexes instead of an address.
            return mWrapper.FindCellAddress(SheetName, value, out row, out column);
        }

        // this one with address

        /// <summary>
        /// Returns first matching cell address from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, string startAddress, string endAddress, out string address)
        {
            ValidateSetup(true, true);
            // Address-bounded form of the single-cell search on the current sheet.
            return mWrapper.FindCellAddress(SheetName, value, startAddress, endAddress, out address);
        }

        /// <summary>
        /// Returns first matching cell address from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, string startAddress, string endAddress, out int row,
            out int column)
        {
            ValidateSetup(true, true);
            // Address-bounded search returning numeric indexes.
            return mWrapper.FindCellAddress(SheetName, value, startAddress, endAddress, out row, out column);
        }

        // this one with positions

        /// <summary>
        /// Returns first matching cell address from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, int startRow, int startColumn, int endRow, int endColumn, out string address)
        {
            ValidateSetup(true, true);
            // Index-bounded search returning an address.
            return mWrapper.FindCellAddress(SheetName, value, startRow, startColumn, endRow, endColumn, out address);
        }

        /// <summary>
        /// Returns first matching cell address from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns first matching cell address from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddress(string value, int startRow, int startColumn, int endRow, int endColumn, out int row,
            out int column)
        {
            ValidateSetup(true, true);
            // Index-bounded search returning numeric indexes.
            return mWrapper.FindCellAddress(SheetName, value, startRow, startColumn, endRow, endColumn, out row,
                out column);
        }

        // array returning methods

        /// <summary>
        /// Returns all matching cell addresses.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="addresses"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching cell addresses.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddresses(string value, out string[] addresses)
        {
            ValidateSetup(true, true);
            // Array searches return every match in one out array; the bool says whether any were
            // found.
            return mWrapper.FindCellAddresses(SheetName, value, out addresses);
        }

        /// <summary>
        /// Returns all matching cell addresses from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="addresses"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching cell addresses from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddresses(string value, string startAddress, string endAddress,
            out string[] addresses)
        {
            ValidateSetup(true, true);
            // Address-bounded form of the multi-match search.
            return mWrapper.FindCellAddresses(SheetName, value, startAddress, endAddress, out addresses);
        }

        /// <summary>
        /// Returns all matching cell addresses from address range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="addresses"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching cell addresses from address range.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindCellAddresses(string value, int startRow, int startColumn, int endRow, int endColumn,
            out string[] addresses)
        {
            ValidateSetup(true, true);
            // Index-bounded form of the multi-match search.
            return mWrapper.FindCellAddresses(SheetName, value, startRow, startColumn, endRow, endColumn, out addresses);
        }

        /// <summary>
        /// Returns all matching rows.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching rows.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindRowAddresses(string value, out int[] rows)
        {
            ValidateSetup(true, true);
            // Row numbers of matches across the whole current sheet.
            return mWrapper.FindRowAddresses(SheetName, value, out rows);
        }

        /// <summary>
        /// Returns all matching columns.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching columns.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindColumnAddresses(string value, out int[] columns)
        {
            ValidateSetup(true, true);
            // Column numbers of matches across the whole current sheet.
            return mWrapper.FindColumnAddresses(SheetName, value, out columns);
        }

        /// <summary>
        /// Returns all matching rows within a given column.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="column"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching rows within a given column.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindRowAddresses(string value, int column, out int[] rows)
        {
            ValidateSetup(true, true);
            // Restricts the row search to a single column.
            return mWrapper.FindRowAddresses(SheetName, value, column, out rows);
        }

        /// <summary>
        /// Returns all matching columns within a given row.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="row"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns all matching columns within a given row.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindColumnAddresses(string value, int row, out int[] columns)
        {
            ValidateSetup(true, true);
            // Restricts the column search to a single row.
            return mWrapper.FindColumnAddresses(SheetName, value, row, out columns);
        }

        /// <summary>
        /// Returns a DataTable with all rows containing the search value within the cells.
        /// </summary>
        /// <param name="searchValue"></param>
        /// <param name="formatOption"></param>
        /// <param name="table"></param>
        /// <returns>True if any matches found, otherwise false.</returns>
        [System.ComponentModel.Description("Returns a DataTable with all rows containing the search value within the cells.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindRows(string searchValue, ExcelFormat formatOption, out DataTable table)
        {
            ValidateSetup(true, true);
            // Matching rows come back as a DataTable built by the wrapper; formatOption selects
            // the value form used in it.
            return mWrapper.FindRows(SheetName, searchValue, formatOption, out table);
        }

        /// <summary>
        /// Returns a DataTable with all rows containing the search value within the search columns.
        /// SearchColumns is a comma separated list of columns to search through.
        /// Example: "1,4,6"
        /// </summary>
        /// <param name="searchValue"></param>
        /// <param name="searchColumns"></param>
        /// <param name="formatOption"></param>
        /// <param name="table"></param>
        /// <returns>True if any matches found, otherwise false.</returns>
        [System.ComponentModel.Description("Returns a DataTable with all rows containing the search value within the search columns.\r\nSearchColumns is a comma separated list of columns to search through.\r\nExample: \"1,4,6\"")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindRows(string searchValue, string searchColumns, ExcelFormat formatOption, out DataTable table)
        {
            ValidateSetup(true, true);
            // The column list is passed to the wrapper as unparsed text.
            return mWrapper.FindRows(SheetName, searchValue, searchColumns, formatOption, out table);
        }

        /// <summary>
        /// Returns the rows of the current sheet that pass the given RowFilter values, as a
        /// DataTable in the out parameter; the result says whether any row matched. The out table
        /// comes first because the params array has to be last.
        /// </summary>
        public bool FindRowsWithFilters(out DataTable table, ExcelFormat formatOption, params RowFilter[] filters)
        {
            ValidateSetup(true, true);
            // Calling with no filters passes an empty array, and the wrapper decides what that
            // selects.
            return mWrapper.FindRowsWithFilters(out table, SheetName, formatOption, filters);
        }

        /// <summary>
        /// Returns a RowFilter with the information required to filter a row.
        /// </summary>
        [System.ComponentModel.Description("Returns a RowFilter with the information required to filter a row.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public RowFilter CreateRowFilter(int column, FilterType filterType, string filterText)
        {
            // A plain factory that needs no open workbook or setup, so filters can be built before
            // Open.
            return new RowFilter(column, filterType, filterText);
        }

        /// <summary>
        /// Returns a DataTable with all columns containing the search value within the cells.
        /// </summary>
        /// <param name="searchValue"></param>
        /// <param name="formatOption"></param>
        /// <param name="table"></param>
        /// <returns>True if any matches found, otherwise false.</returns>
        [System.ComponentModel.Description("Returns a DataTable with all columns containing the search value within the cells.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindColumns(string searchValue, ExcelFormat formatOption, out DataTable table)
        {
            ValidateSetup(true, true);
            // Column counterpart of FindRows, returning the matching columns as a DataTable.
            return mWrapper.FindColumns(SheetName, searchValue, formatOption, out table);
        }

        /// <summary>
        /// Returns a DataTable with all columns containing the search value within the search rows.
        /// SearchRows is a comma separated list of rows to search through.
        /// Example: "1,4,6"
        /// </summary>
        /// <param name="searchValue"></param>
        /// <param name="searchRows"></param>
        /// <param name="formatOption"></param>
        /// <param name="table"></param>
        /// <returns>True if any matches found, otherwise false.</returns>
        [System.ComponentModel.Description("Returns a DataTable with all columns containing the search value within the search rows.\r\nSearchRows is a comma separated list of rows to search through.\r\nExample: \"1,4,6\"")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool FindColumns(string searchValue, string searchRows, ExcelFormat formatOption, out DataTable table)
        {
            ValidateSetup(true, true);
            // The row list is passed to the wrapper as unparsed text.
            return mWrapper.FindColumns(SheetName, searchValue, searchRows, formatOption, out table);
        }

        #endregion

        #region Helpers

        #region Formulas

        /// <summary>
        /// Returns cell formula.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell formula.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormula(string address)
        {
            ValidateSetup(true, true);
            // Returns the formula text of a cell on the current sheet.
            return mWrapper.GetCellFormula(SheetName, address);
        }

        /// <summary>
        /// Returns cell formula. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Returns cell formula.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string GetCellFormula(int row, int column)
        {
            ValidateSetup(true, true);
            // Numeric form of the formula read.
            return mWrapper.GetCellFormula(SheetName, row, column);
        }

        /// <summary>
        /// Sets cell formula.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="formula"></param>
        [System.ComponentModel.Description("Sets cell formula.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFormula(string address, string formula)
        {
            ValidateSetup(true, true);
            // The formula text is forwarded unchanged; the wrapper interprets it.
            mWrapper.SetCellFormula(SheetName, address, formula);
        }

        /// <summary>
        /// Sets cell formula.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="formula"></param>
        [System.ComponentModel.Description("Sets cell formula.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCellFormula(int row, int column, string formula)
        {
            ValidateSetup(true, true);
            // Numeric form of the formula write.
            mWrapper.SetCellFormula(SheetName, row, column, formula);
        }

        #endregion

        #region Formatting

        /// <summary>
        /// Converts row and column into alphanumeric address.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Converts row and column into alphanumeric address.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public string RowColumnToAddress(int row, int column)
        {
            // Indexes are 1-based; a zero or negative row or column throws ArgumentException
            // before CellAddress is built. No workbook or setup is needed.
            if (row <= 0)
                throw new ArgumentException($"Invalid row {row}");

            if (column <= 0)
                throw new ArgumentException($"Invalid column {column}");

            // CellAddress produces the text form of the address.
            CellAddress address = new CellAddress(row, column);
            return address.Address;
        }

        /// <summary>
        /// Converts alphanumeric address into row and column.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        [System.ComponentModel.Description("Converts alphanumeric address into row and column.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void AddressToRowColumn(string address, out int row, out int column)
        {
            // Null or empty throws ArgumentNullException; other malformed text is left to
            // CellAddress.FromString to reject. No workbook is needed.
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));

            // Parse from "A1" (must be valid A1-style name)
            var parsed = CellAddress.FromString(address);
            // Both outputs are assigned only after parsing succeeds.
            row = parsed.Row;
            column = parsed.Column;
        }
        #endregion

        #region CSV Methods

        /// <summary>
        /// Partial update of the shared CsvOptions: each argument has a 'leave as is' value ('\0',
        /// null, CsvEncoding.Default, a null culture), so a caller can change one setting without
        /// restating the others.
        /// </summary>
        [System.ComponentModel.Description("Sets the CsvOptions for parsing and saving Csv workbooks.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCsvOptions(char delimiter, bool? useQuotedValues, bool? parseNumbers, bool? allowNewLineInQuotes, CsvEncoding encoding, CultureInfo cultureInfo)
        {
            // '\0' means keep the current delimiter; any other character replaces it.
            if (delimiter != '\0')
                mCsvOptions.Delimiter = delimiter;
            // The nullable flags are applied only when a value is given.
            if (useQuotedValues.HasValue)
                mCsvOptions.UseQuotedValues = useQuotedValues.Value;
            if (parseNumbers.HasValue)
                mCsvOptions.ParseNumbers = parseNumbers.Value;
            if (allowNewLineInQuotes.HasValue)
                mCsvOptions.AllowNewLineInQuotes = allowNewLineInQuotes.Value;
            // CsvEncoding.Default acts as the 'leave as is' marker for encoding.
            if (encoding != CsvEncoding.Default)
                mCsvOptions.Encoding = encoding;
            // A null culture keeps the current one.
            if (cultureInfo != null)
                mCsvOptions.CultureInfo = cultureInfo;
        }

        /// <summary>
        /// Enum form of the same partial update: the CsvType becomes a delimiter character and the
        /// other arguments are forwarded unchanged.
        /// </summary>
        [System.ComponentModel.Description("Sets the CsvOptions for parsing and saving Csv workbooks.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void SetCsvOptions(
            CsvType csvType,
            bool? useQuotedValues,
            bool? parseNumbers,
            bool? allowNewLineInQuotes,
            CsvEncoding encoding,
            CultureInfo cultureInfo)
        {
            // None and any value outside the three listed delimiters map to '\0', which the char
            // overload treats as 'keep the current delimiter'; TabDelimited, for example, sets
            // '\t'.
            char del = csvType switch
            {
                CsvType.None => '\0',
                CsvType.CommaDelimited => ',',
                CsvType.TabDelimited => '\t',
                CsvType.SemicolonDelimited => ';',
                _ => '\0'
            };

            SetCsvOptions(del, useQuotedValues, parseNumbers, allowNewLineInQuotes, encoding, cultureInfo);
        }

        #endregion

        #region Import/Export

        #region Import

        // Tables

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The DataTable.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ImportFromTable(string address, DataTable table)
        {
            ValidateSetup(true, true);
            // Table imports write into the current sheet using StringFormatting. This form starts
            // at an A1 address, the overload below at numeric indexes.
            mWrapper.ImportFromTable(SheetName, address, table, StringFormatting);
        }

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The DataTable.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ImportFromTable(int row, int column, DataTable table)
        {
            ValidateSetup(true, true);
            // Numeric start position; the indexes are forwarded unchecked.
            mWrapper.ImportFromTable(SheetName, row, column, table, StringFormatting);
        }

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The DataTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the Datatable.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ImportFromTable(string address, DataTable table, bool containsHeaders)
        {
            ValidateSetup(true, true);
            // containsHeaders is forwarded to the wrapper; the overloads without it use the
            // wrapper's own default.
            mWrapper.ImportFromTable(SheetName, address, table, StringFormatting, containsHeaders);
        }

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The DataTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the Datatable.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public void ImportFromTable(int row, int column, DataTable table, bool containsHeaders)
        {
            ValidateSetup(true, true);
            // Numeric form with the header flag.
            mWrapper.ImportFromTable(SheetName, row, column, table, StringFormatting, containsHeaders);
        }

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// Set overwriteFormulas to false to preserve cells containing formulas.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The DataTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the Datatable.</param>
        /// <param name="overwriteFormulas">Whether to allow overwriting existing formula cells.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table. Set overwriteFormulas to false to preserve cells containing formulas.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTable(string address, DataTable table, bool containsHeaders, bool overwriteFormulas, out string message)
        {
            // The message-returning forms let the wrapper report failures as false plus a message,
            // but setup failures from ValidateSetup still throw.
            ValidateSetup(true, true);
            return mWrapper.ImportFromTable(SheetName, address, table, StringFormatting, containsHeaders, overwriteFormulas, out message);
        }

        /// <summary>
        /// Imports DataTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// Set overwriteFormulas to false to preserve cells containing formulas.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The DataTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the Datatable.</param>
        /// <param name="overwriteFormulas">Whether to allow overwriting existing formula cells.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports DataTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table. Set overwriteFormulas to false to preserve cells containing formulas.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTable(int row, int column, DataTable table, bool containsHeaders, bool overwriteFormulas, out string message)
        {
            ValidateSetup(true, true);
            // Numeric form with both flags and the out message.
            return mWrapper.ImportFromTable(SheetName, row, column, table, StringFormatting, containsHeaders, overwriteFormulas, out message);
        }

        // TorrovioTable

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(string address, TorrovioTable table, out string message)
        {
            // Shorthand defaults: no header row, and formula cells may be overwritten.
            return ImportFromTorrovioTable(address, table, false, true, out message);
        }

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(int row, int column, TorrovioTable table, out string message)
        {
            // Numeric form with the same defaults.
            return ImportFromTorrovioTable(row, column, table, false, true, out message);
        }

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the TorrovioTable.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(string address, TorrovioTable table, bool containsHeaders, out string message)
        {
            // Only the header flag is exposed; overwriteFormulas stays true.
            return ImportFromTorrovioTable(address, table, containsHeaders, true, out message);
        }

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the TorrovioTable.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(int row, int column, TorrovioTable table, bool containsHeaders, out string message)
        {
            // Numeric form; overwriteFormulas stays true.
            return ImportFromTorrovioTable(row, column, table, containsHeaders, true, out message);
        }

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// Set overwriteFormulas to false to preserve cells containing formulas.
        /// </summary>
        /// <param name="address">The starting row.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the TorrovioTable.</param>
        /// <param name="overwriteFormulas">Whether to allow overwriting existing formula cells.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table. Set overwriteFormulas to false to preserve cells containing formulas.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(string address, TorrovioTable table, bool containsHeaders, bool overwriteFormulas, out string message)
        {
            // Setup is checked before the arguments here, unlike in the header-based helpers, so a
            // closed connector reports a setup error even for a null table.
            ValidateSetup(true, true);

            if (string.IsNullOrWhiteSpace(address))
                throw new ArgumentNullException(nameof(address));
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            // GetTable turns the TorrovioTable into a DataTable, so both table types share the
            // wrapper's DataTable import path.
            return mWrapper.ImportFromTable(SheetName, address, table.GetTable(), StringFormatting, containsHeaders, overwriteFormulas, out message);
        }

        /// <summary>
        /// Imports TorrovioTable values into the current spreadsheet.
        /// Set containsHeaders to true to add column headers at the top of the table.
        /// Set overwriteFormulas to false to preserve cells containing formulas.
        /// </summary>
        /// <param name="row">The starting row.</param>
        /// <param name="column">The starting column.</param>
        /// <param name="table">The TorrovioTable.</param>
        /// <param name="containsHeaders">Whether the data contains headers in the TorrovioTable.</param>
        /// <param name="overwriteFormulas">Whether to allow overwriting existing formula cells.</param>
        /// <param name="message">The exception message on failure.</param>
        [System.ComponentModel.Description("Imports TorrovioTable values into the current spreadsheet. Set containsHeaders to true to add column headers at the top of the table. Set overwriteFormulas to false to preserve cells containing formulas.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool ImportFromTorrovioTable(int row, int column, TorrovioTable table, bool containsHeaders, bool overwriteFormulas, out string message)
        {
            // Same ordering as the address form: setup first, then the arguments.
            ValidateSetup(true, true);

            // Row and column must be at least 1; a bad value throws ArgumentException naming the
            // parameter.
            if (row <= 0)
                throw new ArgumentException($"Invalid row {row}", nameof(row));
            if (column <= 0)
                throw new ArgumentException($"Invalid column {column}", nameof(column));
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            // Converted with GetTable and imported through the same wrapper call as the DataTable
            // overloads.
            return mWrapper.ImportFromTable(SheetName, row, column, table.GetTable(), StringFormatting, containsHeaders, overwriteFormulas, out message);
        }

        #endregion

        #region Export

        // Tables

        /// <summary>
        /// Exports the current spreadsheet into a DataTable. 
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTable(ExcelFormat option, ExcelHeader header)
        {
            ValidateSetup(true, true);
            // Whole-sheet export of the current sheet; the range overloads below narrow it.
            return mWrapper.ExportToTable(SheetName, option, header);
        }

        /// <summary>
        /// Exports the current spreadsheet into a DataTable.
        /// Format option determine whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startAddress">The export starting address, for example 'B1'.</param>
        /// <param name="endAddress">The export ending address, for example 'D1'.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable.\r\nFormat option determine whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTable(string startAddress, string endAddress, ExcelFormat option, ExcelHeader header)
        {
            ValidateSetup(true, true);
            // The address range is forwarded as text without checks; the TorrovioTable variant
            // checks it for blanks.
            return mWrapper.ExportToTable(SheetName, startAddress, endAddress, option, header);
        }

        /// <summary>
        /// Exports the current spreadsheet into a DataTable.
        /// Format option determine whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startRow">The export starting row.</param>
        /// <param name="startColumn">The export starting column.</param>
        /// <param name="endRow">The export ending row.</param>
        /// <param name="endColumn">The export ending column.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable.\r\nFormat option determine whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTable(int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header)
        {
            ValidateSetup(true, true);
            // The index range is forwarded unchecked; the TorrovioTable variant checks that each
            // index is at least 1.
            return mWrapper.ExportToTable(SheetName, startRow, startColumn, endRow, endColumn, option, header);
        }

        /// <summary>
        /// Exports the current spreadsheet into a DataTable applying filters to exported rows.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable applying filters to exported rows.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTableWithFilters(ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            ValidateSetup(true, true);
            // The filters are applied by the wrapper during the export; with no filters the params
            // array is empty.
            return mWrapper.ExportToTableWithFilters(SheetName, option, header, filters);
        }

        /// <summary>
        /// Exports the current spreadsheet into a DataTable applying filters to exported rows.
        /// Format option determine whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startAddress">The export starting address, for example 'B1'.</param>
        /// <param name="endAddress">The export ending address, for example 'D1'.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable applying filters to exported rows.\r\nFormat option determine whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTableWithFilters(string startAddress, string endAddress, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            ValidateSetup(true, true);
            // Address-bounded form of the filtered export.
            return mWrapper.ExportToTableWithFilters(SheetName, startAddress, endAddress, option, header, filters);
        }

        /// <summary>
        /// Exports the current spreadsheet into a DataTable applying filters to exported rows.
        /// Format option determine whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startRow">The export starting row.</param>
        /// <param name="startColumn">The export starting column.</param>
        /// <param name="endRow">The export ending row.</param>
        /// <param name="endColumn">The export ending column.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a DataTable applying filters to exported rows.\r\nFormat option determine whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public DataTable ExportToTableWithFilters(int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            ValidateSetup(true, true);
            // Index-bounded form of the filtered export.
            return mWrapper.ExportToTableWithFilters(SheetName, startRow, startColumn, endRow, endColumn, option, header, filters);
        }

        // TorrovioTable

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable for immediate iteration.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable for immediate iteration.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTable(ExcelFormat option, ExcelHeader header)
        {
            // Builds the DataTable with ExportToTable, which carries the setup checks, then copies
            // it into a new TorrovioTable.
            return ConvertToTorrovioTable(ExportToTable(option, header));
        }

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable for immediate iteration.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startAddress">The export starting address, for example 'B1'.</param>
        /// <param name="endAddress">The export ending address, for example 'D1'.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable for immediate iteration.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTable(string startAddress, string endAddress, ExcelFormat option, ExcelHeader header)
        {
            // Blank addresses are rejected here, before setup is checked; ExportToTable itself
            // does not check them.
            if (string.IsNullOrWhiteSpace(startAddress))
                throw new ArgumentNullException(nameof(startAddress));
            if (string.IsNullOrWhiteSpace(endAddress))
                throw new ArgumentNullException(nameof(endAddress));

            return ConvertToTorrovioTable(ExportToTable(startAddress, endAddress, option, header));
        }

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable for immediate iteration.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startRow">The export starting row.</param>
        /// <param name="startColumn">The export starting column.</param>
        /// <param name="endRow">The export ending row.</param>
        /// <param name="endColumn">The export ending column.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable for immediate iteration.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTable(int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header)
        {
            // All four indexes must be at least 1; their order, start before end, is not checked
            // here.
            if (startRow <= 0)
                throw new ArgumentException($"Invalid startRow {startRow}", nameof(startRow));
            if (startColumn <= 0)
                throw new ArgumentException($"Invalid startColumn {startColumn}", nameof(startColumn));
            if (endRow <= 0)
                throw new ArgumentException($"Invalid endRow {endRow}", nameof(endRow));
            if (endColumn <= 0)
                throw new ArgumentException($"Invalid endColumn {endColumn}", nameof(endColumn));

            // Setup validation happens inside ExportToTable, after these argument checks.
            return ConvertToTorrovioTable(ExportToTable(startRow, startColumn, endRow, endColumn, option, header));
        }

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTableWithFilters(ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            // Filtered counterpart of ExportToTorrovioTable, with the same conversion.
            return ConvertToTorrovioTable(ExportToTableWithFilters(option, header, filters));
        }

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startAddress">The export starting address, for example 'B1'.</param>
        /// <param name="endAddress">The export ending address, for example 'D1'.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTableWithFilters(string startAddress, string endAddress, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            // Same blank-address checks as the unfiltered address form.
            if (string.IsNullOrWhiteSpace(startAddress))
                throw new ArgumentNullException(nameof(startAddress));
            if (string.IsNullOrWhiteSpace(endAddress))
                throw new ArgumentNullException(nameof(endAddress));

            return ConvertToTorrovioTable(ExportToTableWithFilters(startAddress, endAddress, option, header, filters));
        }

        /// <summary>
        /// Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.
        /// Format option determines whether to export the values with or without formatting.
        /// Header option determines whether data table has a header or not.
        /// </summary>
        /// <param name="option">The export option.</param>
        /// <param name="header">Whether to export as a header.</param>
        /// <param name="startRow">The export starting row.</param>
        /// <param name="startColumn">The export starting column.</param>
        /// <param name="endRow">The export ending row.</param>
        /// <param name="endColumn">The export ending column.</param>
        /// <param name="filters">The filters to apply to the exported data.</param>
        [System.ComponentModel.Description("Exports the current spreadsheet into a TorrovioTable applying filters to exported rows.\r\nFormat option determines whether to export the values with or without formatting.\r\nHeader option determines whether data table has a header or not.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public TorrovioTable ExportToTorrovioTableWithFilters(int startRow, int startColumn, int endRow, int endColumn, ExcelFormat option, ExcelHeader header, params RowFilter[] filters)
        {
            // Same index checks as the unfiltered index form.
            if (startRow <= 0)
                throw new ArgumentException($"Invalid startRow {startRow}", nameof(startRow));
            if (startColumn <= 0)
                throw new ArgumentException($"Invalid startColumn {startColumn}", nameof(startColumn));
            if (endRow <= 0)
                throw new ArgumentException($"Invalid endRow {endRow}", nameof(endRow));
            if (endColumn <= 0)
                throw new ArgumentException($"Invalid endColumn {endColumn}", nameof(endColumn));

            // Setup is validated inside ExportToTableWithFilters.
            return ConvertToTorrovioTable(ExportToTableWithFilters(startRow, startColumn, endRow, endColumn, option, header, filters));
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Reports FileName as missing when it is blank, so a host can prompt the user for it; a
        /// set file name yields an empty list.
        /// </summary>
        public IEnumerable<InvalidPropertyInfo> GetInvalidProperties()
        {
            List<InvalidPropertyInfo> invalidProperties = new();

            if (!string.IsNullOrWhiteSpace(FileName))
                return invalidProperties;

            // Looks the attribute up by the property's name string, so that string must match the
            // FileName property.
            var attr = typeof(ExcelConnector).GetProperty("FileName").GetCustomAttribute<RequiredPropertyAttribute>();
            if (attr != null)
            {
                // The current blank FileName is reported together with a file-browse input type
                // and the attribute's texts.
                invalidProperties.Add(new InvalidPropertyInfo(
                    FileName,
                    RequiredPropertyInputType.FileBrowse,
                    attr.FileFilter,
                    attr.Prompt,
                    attr.ResponseMessage,
                    (newValue) =>
                    {
                        // The callback accepts either an ExpandableFilePath or any value whose
                        // text is a path, and assigns it through the FileName setter, so the usual
                        // folder, sheet-name and password handling runs.
                        FileName = (newValue is RaltaRix.ComponentModel.ExpandableFilePath epf) ? epf : new RaltaRix.ComponentModel.ExpandableFilePath(newValue?.ToString());
                    }
                ));
            }
            return invalidProperties;
        }

        #endregion

        #region IPostInitialization

        /// <summary>
        /// Called once the host finishes initializing the component. Outside the designer it opens
        /// the workbook immediately: a blank FileName makes SetupWrapper do nothing, but a set name
        /// pointing at a missing file throws from here, leaving mInitialized false.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void OnInitializationComplete(object sender)
        {
            if (!ComponentSite.InDesignMode(this))
                SetupWrapper();

            // Only from here on does the SheetName setter validate values at runtime.
            mInitialized = true;
        }
        #endregion

        #region IExtendedComponentContainer

        /// <summary>
        /// Ranges are found through the designer host's root container rather than mRanges, so this
        /// lists ranges that point at this connector by id even if they never called Register.
        /// </summary>
        ICollection<System.ComponentModel.IComponent> IExtendedComponentContainer.Components
        {
            // A new list is built on each read, so changes to it do not affect the container.
            get { return GetRanges().Cast<System.ComponentModel.IComponent>().ToList(); }
        }

        #endregion

        #region IMultiContainerContainer

        /// <summary>
        /// Fixed technology label for the host; it does not depend on the file type.
        /// </summary>
        public string Technology { get { return "Excel"; } }

        #endregion

        #region IAutoPilotHierarchyProviderCompoenent
        /// <summary>
        /// Returns a JSON hierarchy of the workbook from the site's IExcelHierarchyService, or an
        /// empty string when the component is not sited, the service is missing or the service
        /// returns null.
        /// </summary>
        public string GetHierarchy()
        {
            var provider = this.Site
                ?.GetService<IExcelHierarchyService>(false);

            if (provider == null)
                return string.Empty;

            // The password becomes a plain string only for this call, and is null when no password
            // is set.
            string? password = Password?.Data?.FromSecureString();
            return provider.GetHierarchyJson(FileName, password) ?? string.Empty;
        }
        #endregion

        #region Pvt. Methods

        /// <summary>
        /// The message from ReplaceTable is discarded, and the new table is returned whatever
        /// ReplaceTable reports.
        /// </summary>
        private TorrovioTable ConvertToTorrovioTable(DataTable source)
        {
            TorrovioTable pt = new TorrovioTable();
            pt.ReplaceTable(source, true, out var msg);
            return pt;
        }

        /// <summary>
        /// Maps a file name's extension to load/save options. Workbook formats get null; every
        /// other extension, including csv, tsv, txt, no extension or a null name, gets the shared
        /// CsvOptions. Example: 'Book.XLSX' gives '.xlsx' and null; 'export.txt' and 'data' both
        /// give CsvOptions.
        /// </summary>
        private LoadSaveOptions GetLoadSaveOptions(string fileName)
        {
            LoadSaveOptions options = null;
            // ToLowerInvariant makes the match case-insensitive; a null file name gives a null
            // extension, which matches no case and takes the default.
            string ext = System.IO.Path.GetExtension(fileName)?.ToLowerInvariant();

            switch (ext)
            {
                case ".xlsx":
                case ".xltx":
                case ".xlsb":
                case ".xlsm":
                case ".xltm":
                case ".xls":
                case ".xlt":
                case ".ods":
                case ".ots":
                    break;
                case ".csv":
                case ".tsv":
                case ".txt":
                    // The shared instance is returned, not a copy, so later changes to it affect
                    // every subsequent load and save.
                    options = this.CsvOptions;
                    break;
                default:
                    // Unknown or missing extensions are treated like CSV text.
                    options = this.CsvOptions;
                    break;
            }

            return options;
        }

        #region Workbook Connection

        /// <summary>
        /// Builds the wrapper only once: it does nothing in design mode, when a wrapper already
        /// exists or when FileName is blank, and returns whether a wrapper exists afterwards. Open
        /// calls ClearWrapper first so that a fresh one is built.
        /// </summary>
        private bool SetupWrapper()
        {
            if (!ComponentSite.InDesignMode(this) && mWrapper == null && !string.IsNullOrWhiteSpace(FileName))
            {
                try
                {
                    // The existence check sits inside the try, so both the FileNotFoundException
                    // and any exception from File.Exists come out as BaseApplicationException with
                    // the INVALID_FILE_NAME text and the original as the inner exception.
                    if (!File.Exists(FileName))
                        throw new FileNotFoundException(FILE_NOT_FOUND, FileName);
                }
                catch (Exception x)
                {
                    throw new BaseApplicationException(string.Format(INVALID_FILE_NAME, FileName), x);
                }

                // open workbook
                if (mWrapperCreator == null)
                {
                    // Default path: the connector builds and owns an ExcelWrapper from the file
                    // name, the password and the options for the file's extension, with its own
                    // new validator.
                    mWrapper = new ExcelWrapper(
                        (string)FileName, Password, GetLoadSaveOptions(FileName), new ExcelValidator(), false);
                }
                else
                {
                    // Injected path: the creator is called with no arguments, so FileName and
                    // Password are not passed to it.
                    mWrapper = mWrapperCreator();
                }

                // A sheet name chosen earlier, set by the user or read by GetSheetName, wins; only
                // an empty one falls back to the workbook's default sheet.
                if (String.IsNullOrWhiteSpace(mSheetName))
                {
                    mSheetName = mWrapper.GetDefaultSheetName();
                }

                // notify connected ranges
                mRanges.ForEach(r => r.Notify(ExcelConnectorState.Opened));

                // set flag
                mIsOpen = true;
            }

            // False only when one of the skip conditions applied and no wrapper existed before.
            return mWrapper != null;
        }

        /// <summary>
        /// Closes the current workbook. An owned wrapper has its dirty flag reset, ranges are told
        /// Modified then Closed, and it is disposed with any unsaved changes; an injected wrapper
        /// is only released. Either way the reference and IsOpen are cleared, so calling it with
        /// nothing open only resets those two fields.
        /// </summary>
        private void ClearWrapper()
        {
            if (mWrapperOwned && mWrapper != null)
            {
                // Resetting Modified before disposal lets the ranges see a clean state before the
                // Closed notice.
                Modified = false;
                mRanges.ForEach(r => r.Notify(ExcelConnectorState.Closed));
                mWrapper.Dispose();
            }
            mWrapper = null;
            mIsOpen = false;
        }

        /// <summary>
        /// Resets all connection settings after ClearWrapper. Modified is set while no wrapper
        /// exists, so it only notifies ranges; FileName = null takes the setter's early-return
        /// branch.
        /// </summary>
        private void ClearAll()
        {
            Modified = false;
            FileName = null;
            mSheetName = String.Empty;
            Password = null;
            // A null SaveAsName normalises to Empty through its setter.
            SaveAsName = null;
        }
        #endregion

        /// <summary>
        /// Shared guard for every operation. The checks run in order and stop at the first failure:
        /// file name, then the sheet name if asked, then an open wrapper if asked; each failure is
        /// traced and thrown as BaseApplicationException. Example: a connector with FileName set
        /// but never opened passes the first two checks and fails on the wrapper.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Private)]
        internal void ValidateSetup(bool validateSheetName = true, bool validateWrapper = true)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, this, "Invalid Excel connector setup: file name cannot be empty.");
                throw new BaseApplicationException(WORKBOOK_SETUP_ERROR);
            }
            // Reading SheetName can call GetSheetName, so this check may read the workbook file
            // through the helper when no name is cached.
            if (validateSheetName && string.IsNullOrWhiteSpace(SheetName))
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, this, "Invalid Excel connector setup: sheet name cannot be empty.");
                throw new BaseApplicationException(SHEET_NAME_SETUP_ERROR);
            }
            if (validateWrapper && mWrapper == null)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, this, "Invalid Excel connector setup: wrapper is not set up.");
                throw new BaseApplicationException(WRAPPER_SETUP_ERROR);
            }
        }

        #region Range Container

        /// <summary>
        /// Finds ExcelRange components in the designer host's root container whose ConnectorId
        /// equals this connector's unique id from ExtendedProperty, and returns an empty list when
        /// there is no root container.
        /// </summary>
        protected internal List<ExcelRange> GetRanges()
        {
            var cid = ExtendedProperty.GetUniqueId(this);
            var host = Site.GetService<IDesignerHost>(true);

            var ranges = new List<ExcelRange>();

            var container = host?.RootComponent?.Site?.Container;
            if (container == null)
                return ranges;

            foreach(var x in container.Components)
            {
                // The id comparison is what ties a range to this connector; other connectors'
                // ranges in the same container are skipped.
                if(x is ExcelRange range && range.ConnectorId == cid)
                {
                    ranges.Add(range);
                }
            }
            return ranges;
        }

        /// <summary>
        /// Reads the sheet list of mFileName with the current Password and caches the first name,
        /// or an empty string when the list is empty; it uses the injected helper when there is
        /// one.
        /// </summary>
        private void GetSheetName()
        {
            IExcelHelper helper = mHelper ?? new ExcelHelper();
            mSheetName = helper.GetAllSheets(mFileName, Password).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Turns header text into an absolute sheet column for the header-based cell helpers.
        /// Unlike GetHeaderColumn, an unknown name throws ApplicationException.
        /// </summary>
        private void ResolveHeaderRequest(string columnName, out int resolvedColumn)
        {
            if (mHeaderStartColumn == 0)
                throw new ApplicationException("Header has not been set. Call SetHeader before using header-based cell helpers.");

            if (!mHeader.TryGetValue(columnName, out int headerColumn))
                throw new ApplicationException($"Header column '{columnName}' was not found in the stored header.");

            // Converts the 1-based header column back to a sheet column: with the header starting
            // at sheet column 3, header column 3 gives 3 + 3 - 1 = 5.
            resolvedColumn = mHeaderStartColumn + headerColumn - 1;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see and can change the registered ranges
        /// directly.
        /// </summary>
        protected internal ICollection<IExcelRange> Ranges { get { return mRanges; } }


        /// <summary>
        /// Adding the same range twice is ignored, so each range is notified once per state change;
        /// null throws.
        /// </summary>
        protected internal void Register(IExcelRange range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            if (!mRanges.Contains(range))
                mRanges.Add(range);
        }

        /// <summary>
        /// Removing a range that was never registered does nothing; null throws.
        /// </summary>
        protected internal void Unregister(IExcelRange range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            if (mRanges.Contains(range))
                mRanges.Remove(range);
        }
        #endregion
        #endregion

        #region ISensitiveControl
        /// <summary>
        /// Always true: the host treats this connector's data as sensitive whatever file it points
        /// at.
        /// </summary>
        [Description("Indicates if data is inherently sensitive.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool InherentlySensitive => true;
        #endregion

        #region Nested Class - CsvOptionsConverter
        /// <summary>
        /// Property-grid converter for CsvOptions that shows its properties in a fixed order
        /// instead of alphabetically.
        /// </summary>
        private class CsvOptionsConverter : System.ComponentModel.ExpandableObjectConverter
        {
            public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.ComponentModel.ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                var properties = base.GetProperties(context, value, attributes);
                // PropertyDescriptorCollection.Sort puts the listed names first in the given
                // order, and any properties not listed follow alphabetically.
                var orderedProperties = properties.Sort(new[] { "Delimiter", "CsvType", "UseQuotedValues", "ParseNumbers", "AllowNewLineInQuotes", "Encoding", "CultureInfo" });
                return orderedProperties;
            }
        }
        #endregion
    }
}
