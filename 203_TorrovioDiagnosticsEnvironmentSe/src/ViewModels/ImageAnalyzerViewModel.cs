using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.EnvironmentService.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Torrovio.Diagnostics.EnvironmentService.ViewModels
{
    /// <summary>
    /// The Image Analyzer: the Torrovio environment variables and installed products of this machine and the runtime's
    /// cache folders checked against the versions the updater serves; a cache folder's report is shown when it is
    /// selected, and the results are exported as the settings say (format, output, outputFolder, outputFile).
    /// </summary>
    public class ImageAnalyzerViewModel : BaseNotifyPropertyChanged
    {
        private const string READY = "Ready...";
        private const string CLASS_NAME = "ImageAnalyzerViewModel";

        private readonly IImageAnalysisService mImageAnalysisService;
        private readonly ICacheFolderResultService mCacheFolderResultService;
        private readonly IEnvironmentServiceSettingsService mEnvironmentServiceSettingsService;
        private readonly IWpfService mWpfService;
        private readonly IFileLoggerService mFileLoggerService;

        private CommandHandler mAnalyzeCommand;
        private CommandHandler mExportResultsCommand;

        private int mCacheFolderIndex = -1;
        private string mStatusBarText;
        private CacheReportViewModel mCacheReport;

        public ObservableCollection<KeyValuePair<string, string>> EnvironmentVariables { get; set; }
        public ObservableCollection<KeyValuePair<string, string>> InstalledSoftware { get; set; }
        public ObservableCollection<CacheFolderResult> CacheFolders { get; set; }

        public int SelectedCacheFolderIndex
        {
            get { return mCacheFolderIndex; }
            set
            {
                if (mCacheFolderIndex != value)
                {
                    mCacheFolderIndex = value;
                    RaisePropertyChanged(nameof(SelectedCacheFolderIndex));
                    UpdateCacheReport();
                }
            }
        }

        public CacheReportViewModel CacheReport
        {
            get { return mCacheReport; }
            set
            {
                mCacheReport = value;
                RaisePropertyChanged(nameof(CacheReport));
            }
        }

        public string StatusBarText
        {
            get { return mStatusBarText; }
            set
            {
                if (mStatusBarText != value)
                {
                    mStatusBarText = value;
                    RaisePropertyChanged(nameof(StatusBarText));
                }
            }
        }

        public CommandHandler AnalyzeCommand
        {
            get
            {
                return mAnalyzeCommand ?? (mAnalyzeCommand = new CommandHandler(Analyze, () => AnalyzeCommandCanExecute));
            }
        }
        public bool AnalyzeCommandCanExecute { get; set; }

        public CommandHandler ExportResultsCommand
        {
            get
            {
                return mExportResultsCommand ?? (mExportResultsCommand = new CommandHandler(ExportResults, () => ExportResultsCommandCanExecute));
            }
        }
        public bool ExportResultsCommandCanExecute { get; set; }

        public ImageAnalyzerViewModel(IImageAnalysisService imageAnalysisService, ICacheFolderResultService cacheFolderResultService,
            IEnvironmentServiceSettingsService environmentServiceSettingsService, IWpfService wpfService, IFileLoggerService fileLoggerService)
        {
            mImageAnalysisService = imageAnalysisService;
            mCacheFolderResultService = cacheFolderResultService;
            mEnvironmentServiceSettingsService = environmentServiceSettingsService;
            mWpfService = wpfService;
            mFileLoggerService = fileLoggerService;
            EnvironmentVariables = new ObservableCollection<KeyValuePair<string, string>>();
            InstalledSoftware = new ObservableCollection<KeyValuePair<string, string>>();
            CacheFolders = new ObservableCollection<CacheFolderResult>();
            AnalyzeCommandCanExecute = true;
            ExportResultsCommandCanExecute = false;
            StatusBarText = READY;
        }

        internal void Analyze()
        {
            AnalyzeCommandCanExecute = false;
            ExportResultsCommandCanExecute = false;
            StatusBarText = "Analyzing the Torrovio image...";

            mWpfService.AsyncWorkAndUIThreadUpdate(Dispatcher.CurrentDispatcher,
                () =>
                {
                    // Async work: read the environment and check the cache folders
                    return CollectImage();
                },
                (image) =>
                {
                    // UI thread update with what was found
                    UpdateImage(image);
                }
            );
        }

        internal ImageFacts CollectImage()
        {
            var image = new ImageFacts { EnvironmentVariables = mImageAnalysisService.GetTorrovioEnvironmentVariables() };
            image.InstalledSoftware = Collect("the installed Torrovio products", mImageAnalysisService.GetTorrovioInstalledSoftware, new Dictionary<string, string>(), image.Errors);
            image.CacheFolders = Collect("the runtime's cache folders", mImageAnalysisService.AnalyzeCacheFolderContents, new List<CacheFolderResult>(), image.Errors);
            return image;
        }

        private T Collect<T>(string what, Func<T> collect, T none, List<string> errors)
        {
            try
            {
                return collect();
            }
            catch (Exception ex)
            {
                mFileLoggerService.Error($"{CLASS_NAME}: Failed to read {what}", ex, LogCategories.ImageAnalyzer);
                errors.Add($"{what} could not be read ({ex.Message})");
                return none;
            }
        }

        internal void UpdateImage(ImageFacts image)
        {
            EnvironmentVariables.Clear();
            foreach (var variable in image.EnvironmentVariables)
            {
                EnvironmentVariables.Add(variable);
            }

            InstalledSoftware.Clear();
            foreach (var software in image.InstalledSoftware)
            {
                InstalledSoftware.Add(software);
            }

            CacheFolders.Clear();
            foreach (var cacheFolder in image.CacheFolders)
            {
                cacheFolder.DisplayName = cacheFolder.IsExecutingFolder
                    ? $"{cacheFolder.Version} (executing)"
                    : $"{cacheFolder.Version} ({cacheFolder.FolderStatus})";
                CacheFolders.Add(cacheFolder);
            }
            SelectedCacheFolderIndex = -1;
            UpdateCacheReport();

            StatusBarText = $"Found {EnvironmentVariables.Count} environment variables, {InstalledSoftware.Count} installed products and {CacheFolders.Count} cache folders"
                + (image.Errors.Count == 0 ? string.Empty : "; " + string.Join("; ", image.Errors));
            mFileLoggerService.Info($"{CLASS_NAME}: {StatusBarText}", LogCategories.ImageAnalyzer);
            AnalyzeCommandCanExecute = true;
            ExportResultsCommandCanExecute = true;
        }

        internal void UpdateCacheReport()
        {
            if (SelectedCacheFolderIndex < 0 || SelectedCacheFolderIndex >= CacheFolders.Count)
            {
                CacheReport = null;
                return;
            }

            mCacheFolderResultService.SetCacheFolderResult(CacheFolders[SelectedCacheFolderIndex]);
            CacheReport = new CacheReportViewModel(mCacheFolderResultService, mFileLoggerService);
        }

        internal void ExportResults()
        {
            string format = mEnvironmentServiceSettingsService.GetSetting(EnvironmentConstants.FORMAT_KEY);
            string output = mEnvironmentServiceSettingsService.GetSetting(EnvironmentConstants.OUTPUT_KEY);
            string outputFolder = mEnvironmentServiceSettingsService.GetSetting(EnvironmentConstants.OUTPUT_FOLDER_KEY);
            string outputFile = mEnvironmentServiceSettingsService.GetSetting(EnvironmentConstants.OUTPUT_FILE_KEY);

            Enum.TryParse(format, true, out OutputFormat outputFormat);
            Enum.TryParse(output, true, out OutputType outputType);

            mImageAnalysisService.GetResults(outputType, outputFormat, outputFolder, outputFile);
            StatusBarText = outputType == OutputType.File
                ? $"Exported the results to {outputFolder} ({outputFile})"
                : "Wrote the results to the log";
        }

        /// <summary>
        /// What one analysis found.
        /// </summary>
        internal class ImageFacts
        {
            public Dictionary<string, string> EnvironmentVariables { get; set; }
            public Dictionary<string, string> InstalledSoftware { get; set; }
            public List<string> Errors { get; } = new List<string>();
            public List<CacheFolderResult> CacheFolders { get; set; }
        }
    }
}
