/*
 * Shows cache-folder check results from ICacheFolderResultService as rows of file name and error
 * type in ReportGrid. The grid starts with all errors. The radio-button command rebuilds it for
 * the chosen view by clearing it and calling one fill method. The string constants are the
 * radio-button parameters matched in OnRadioButtonChecked and, for missing and extra files, also
 * the error labels shown in the grid.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Torrovio.Diagnostics.EnvironmentService.ViewModels
{
    public class CacheReportViewModel : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Missing File and Extra File serve as both command parameters and row labels. Unexpected
        /// File is only a label, and Raw Files and All Errors are only parameters.
        /// </summary>
        internal const string MISSING_FILE = @"Missing File";
        internal const string EXTRA_FILE = @"Extra File";
        internal const string UNEXPECTED_FILE = @"Unexpected File";
        internal const string RAW_FILES = @"Raw Files";
        internal const string ALL_ERRORS = @"All Errors";
        internal const string VERSION_ERROR = @"Version Error";

        private string mCacheVersion;
        private readonly ICacheFolderResultService mCacheFolderResultService;
        private readonly IFileLoggerService mFileLoggerService;

        public ObservableCollection<ReportItem> ReportGrid { get; set; }
        public string CacheVersion
        {
            get { return mCacheVersion; }

            set
            {
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                mCacheVersion = value;
                RaisePropertyChanged(nameof(CacheVersion));
            }
        }

        public ICommand CheckCommand { get; set; }

        public CacheReportViewModel(ICacheFolderResultService cacheFolderResultService, IFileLoggerService fileLoggerService)
        {
            if (cacheFolderResultService == null)
            {
                throw new ApplicationException("Cache folder results service is not available.");
            }

            mCacheFolderResultService = cacheFolderResultService;
            mFileLoggerService = fileLoggerService;
            CheckCommand = new CommandHandler(OnRadioButtonChecked, null);
            ReportGrid = new ObservableCollection<ReportItem>();
            CacheVersion = cacheFolderResultService.Version;
            // The grid is filled before any radio button is checked, so the first view is the
            // all-errors list.
            FillGridAllErrors();
        }

        [ExcludeFromCodeCoverage]
        public CacheReportViewModel()
        {
            ReportGrid = new ObservableCollection<ReportItem>();
            ReportGrid.Add(new ReportItem("Designer File", "designerFile.txt"));
        }

        internal void FillGridAllErrors()
        {
            ReportGrid.Clear();

            // Rows are appended in the order version, missing, extra. An exception is logged and
            // swallowed, which leaves any rows added before the failure in the grid.
            try
            {
                FillGridVersion();
                FillGridMissing();
                FillGridExtra();
            }
            catch (Exception e)
            {
                mFileLoggerService.Error("Failed to fill grid.", e, LogCategories.CacheReport);
            }
        }

        internal void FillGridVersion()
        {
            foreach (string filePath in mCacheFolderResultService.VersionErrorsFiles)
            {
                string fileVersionRead;

                // A file listed as a version error gets a row only when a non-empty version was
                // read for it; for example, a read version 2.1 gives the error text "Version
                // (2.1)".
                if (mCacheFolderResultService.VersionErrors.TryGetValue(filePath, out fileVersionRead) && !string.IsNullOrEmpty(fileVersionRead))
                {
                    ReportGrid.Add(new ReportItem(filePath, $"Version ({fileVersionRead})"));
                }
            }
        }

        internal void FillGridMissing()
        {
            foreach (string filePath in mCacheFolderResultService.MissingFiles)
            {
                ReportGrid.Add(new ReportItem(filePath, MISSING_FILE));
            }
        }

        internal void FillGridExtra()
        {
            foreach (string filePath in mCacheFolderResultService.ExtraFiles)
            {
                ReportGrid.Add(new ReportItem(filePath, EXTRA_FILE));
            }
        }

        internal void FillRawData()
        {
            // This method does not clear the grid, so its caller must. Every expected file first
            // gets a row with an empty error type.
            foreach (string expectedFile in mCacheFolderResultService.ExpectedFiles)
            {
                ReportGrid.Add(new ReportItem(expectedFile, string.Empty));
            }

            // Display any errors for the files
            foreach (string file in mCacheFolderResultService.ExistingFiles)
            {
                // Checks for cases of a file being an expected file or an unexpected file
                bool existing = false;
                foreach (var reportItem in ReportGrid)
                {
                    // Matching is case-insensitive. A match sets that row's ErrorType to the
                    // existing file's own name and stops the search; for example, expected a.dll
                    // with existing A.DLL gives that row the ErrorType A.DLL.
                    if (reportItem.FileName.Equals(file, StringComparison.InvariantCultureIgnoreCase))
                    {
                        reportItem.ErrorType = file;
                        existing = true;
                        break;
                    }
                }

                // An existing file that matches no row is added as Unexpected File, so rows for
                // expected files that are absent from the folder keep an empty error type.
                if (!existing)
                {
                    ReportGrid.Add(new ReportItem(file, UNEXPECTED_FILE));
                }
            }
        }

        internal void OnRadioButtonChecked(object parameters)
        {
            // A null parameter returns before the grid is cleared, so the current rows stay.
            if (parameters == null)
            {
                return;
            }

            ReportGrid.Clear();

            // The grid is cleared before the match, so a non-string or unrecognized parameter ends
            // with an empty grid, an error log entry and an ApplicationException.
            switch (parameters as string)
            {
                case RAW_FILES:
                    FillRawData();
                    break;
                case ALL_ERRORS:
                    FillGridAllErrors();
                    break;
                case VERSION_ERROR:
                    FillGridVersion();
                    break;
                case MISSING_FILE:
                    FillGridMissing();
                    break;
                case EXTRA_FILE:
                    FillGridExtra();
                    break;
                default:
                    mFileLoggerService.Error("Unknown radio button has been checked.", null, LogCategories.CacheReport);
                    throw new ApplicationException("Unknown radio button has been checked.");
            }
        }
    }

    /// <summary>
    /// One grid row: a file name and the text shown as its error type, which in the raw-data view
    /// may be empty or the matched file's name.
    /// </summary>
    public class ReportItem
    {
        public string FileName { get; set; }
        public string ErrorType { get; set; }

        public ReportItem(string fileName, string errorType)
        {
            FileName = fileName;
            ErrorType = errorType;
        }
    }
}
