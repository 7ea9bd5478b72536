/*
 * Backs a dialog that lists task-model recordings in an approved tab and a pending-approval tab,
 * filtered by search text. InitializeDialog downloads and deserializes the list into a
 * CollectionViewSource whose OnFilter handler both decides visibility and counts the search
 * matches for each status. Because of this, every change to SearchText or ModelsFilter clears the
 * counts before refreshing the view, so the filter rebuilds them from zero. ShowNoDataView and the
 * tab selection flags are derived from those counts. ImportExecute downloads the selected model
 * and publishes it in Result before asking the window to close, and Cancel closes it with a null
 * Result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.RASL.Design.Recording.Models;
namespace Torrovio.RASL.Design.Recording.ViewModels
{
    [Service(typeof(RecordingListViewModel))]
    public class RecordingListViewModel : ModelBindableBase, IDialogResultProvider<SelectRecordingResult>, IDialogInitializer
    {
        private readonly IRecordingTaskModelService mRecordingTaskModelService;
        private readonly ILogger mLogger;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly ISerializerService mSerializerService;

        /// <summary>
        /// Raised as a property change; set to true by Cancel and by a successful import.
        /// </summary>
        private bool mCloseWindow;
        private CollectionViewSource mRecordingListSource;
        private RecordingModel mSelectedRecording;
        /// <summary>
        /// Starts empty; IndexOf with an empty string returns 0, so at first every item with a
        /// non-null name or description passes the text test.
        /// </summary>
        private string mSearchText = string.Empty;
        /// <summary>
        /// Per-status counts of items that match the search text, rebuilt by OnFilter during each
        /// refresh and reset by ClearCounts.
        /// </summary>
        private int mApprovedCount;
        private int mPendingApprovalCount;
        /// <summary>
        /// Number of pending items in the whole list, ignoring the search; set once and never reset
        /// by ClearCounts.
        /// </summary>
        private int mTotalPendingApprovalCount;
        private bool mIsApprovedSelected;
        private bool mIsPendingApprovalSelected;
        private ApprovalStatus mModelsFilter;

        /// <summary>
        /// Status strings compared exactly and case-sensitively with RecordingModel.Status.
        /// </summary>
        private const string APPROVED = "APPROVED";
        private const string PENDING_APPROVAL = "PENDING-APPROVAL";

        [ExcludeFromCodeCoverage]
        public RecordingListViewModel()
        {
            //design time
        }

        public RecordingListViewModel(ICommandFactory commandFactory, IRecordingTaskModelService recordingTaskModelService, ILogger logger,
               IProcessingIndicator processingIndicator, ISerializerService serializerService)
        {
            mRecordingTaskModelService = recordingTaskModelService;
            mLogger = logger;
            mProcessingIndicator = processingIndicator;
            mSerializerService = serializerService;
            // Import is enabled only while a recording is selected.
            ImportCommand = commandFactory.CreateCommand(ImportExecute, ImportCanExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            ShowTaskModelsCommand = commandFactory.CreateCommand(ShowTaskModelsExecute, ShowTaskModelsCanExecute);
        }

        public void InitializeDialog(object arguments = null)
        {
            // The indicator is shown before the try block and cleared in finally, so it is also
            // cleared on the early returns.
            mProcessingIndicator.Show("Downloading task model list...");

            RecordingListModel recordingListModel;
            try
            {
                // When the list cannot be fetched, the source stays null, so RecordingList is null
                // and ShowNoDataView is true.
                if (!mRecordingTaskModelService.GetTaskModelList(out string recordingListData))
                {
                    return;
                }

                recordingListModel = mSerializerService.Deserialize<RecordingListModel>(recordingListData);
            }
            catch (Exception ex)
            {
                // Deserialization errors are logged and swallowed; the dialog stays empty.
                mLogger.LogError<RecordingListViewModel>(StudioLoggerConsts.RECORDING, ex, "Failed to deserialize recording task model list JSON.");
                return;
            }
            finally
            {
                mProcessingIndicator.Clear();
            }

            // A null model gives a null Source; the filter is attached so every later Refresh
            // recounts the items.
            mRecordingListSource = new CollectionViewSource { Source = recordingListModel?.RecordingModels };
            mRecordingListSource.Filter += OnFilter;
            RaisePropertyChanged("RecordingList");

            // Computed from the unfiltered list before the tab is chosen.
            TotalPendingApprovalCount = recordingListModel?.RecordingModels?.Count(r => r.Status == PENDING_APPROVAL) ?? 0;
            // Approved is chosen when it has matches or when neither status has any;
            // PendingApproval is chosen only when approved is zero and pending is positive.
            // Setting ModelsFilter clears and refreshes, so the counts are rebuilt.
            if (ApprovedCount > 0)
            {
                ModelsFilter = ApprovalStatus.Approved;
            }
            else if (PendingApprovalCount > 0)
            {
                ModelsFilter = ApprovalStatus.PendingApproval;
            }
            else
            {
                ModelsFilter = ApprovalStatus.Approved;
            }
        }

        /// <summary>
        /// Null after Cancel or a failed import; holds the downloaded data only after a successful
        /// import.
        /// </summary>
        public SelectRecordingResult Result
        {
            get;
            private set;
        }

        public ICommand ImportCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ShowTaskModelsCommand { get; }

        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged("CloseWindow");
            }
        }

        /// <summary>
        /// Null until InitializeDialog has built the source.
        /// </summary>
        public ICollectionView RecordingList
        {
            get
            {
                return mRecordingListSource?.View;
            }
        }

        public RecordingModel SelectedRecording
        {
            get
            {
                return mSelectedRecording;
            }
            set
            {
                mSelectedRecording = value;
                RaisePropertyChanged("SelectedRecording");
            }
        }

        public int ApprovedCount
        {
            get { return mApprovedCount; }
            set
            {
                mApprovedCount = value;
                RaisePropertyChanged("ApprovedCount");
                // ShowNoDataView depends on the counts, so it is re-notified with them.
                RaisePropertyChanged("ShowNoDataView");
            }
        }

        public int PendingApprovalCount
        {
            get { return mPendingApprovalCount; }
            set
            {
                mPendingApprovalCount = value;
                RaisePropertyChanged("PendingApprovalCount");
                RaisePropertyChanged("ShowNoDataView");
            }
        }

        public int TotalPendingApprovalCount
        {
            get { return mTotalPendingApprovalCount; }
            set
            {
                mTotalPendingApprovalCount = value;
                RaisePropertyChanged("TotalPendingApprovalCount");
            }
        }

        public bool IsApprovedSelected
        {
            get { return mIsApprovedSelected; }
            set
            {
                mIsApprovedSelected = value;
                RaisePropertyChanged("IsApprovedSelected");
                RaisePropertyChanged("ShowNoDataView");
            }
        }

        public bool IsPendingApprovalSelected
        {
            get { return mIsPendingApprovalSelected; }
            set
            {
                mIsPendingApprovalSelected = value;
                RaisePropertyChanged("IsPendingApprovalSelected");
            }
        }

        /// <summary>
        /// The order matters: clear the counts, refresh so OnFilter recounts, notify, then
        /// SetAvailableStatus, which may switch tabs. Example: on Approved, a search matching 0
        /// approved and 2 pending items switches to PendingApproval.
        /// </summary>
        public string SearchText
        {
            get
            {
                return mSearchText;
            }
            set
            {
                mSearchText = value;
                ClearCounts();
                RecordingList?.Refresh();
                RaisePropertyChanged("RecordingList");
                RaisePropertyChanged("SearchText");
                SetAvailableStatus();
            }
        }

        /// <summary>
        /// An unsupported value throws, either from OnFilter during the refresh or from the switch
        /// below when nothing is filtered.
        /// </summary>
        public ApprovalStatus ModelsFilter
        {
            get
            {
                return mModelsFilter;
            }
            set
            {
                mModelsFilter = value;
                ClearCounts();
                RecordingList?.Refresh();
                RaisePropertyChanged("RecordingList");
                RaisePropertyChanged("SearchText");

                switch (mModelsFilter)
                {
                    case ApprovalStatus.Approved:
                        IsApprovedSelected = true;
                        break;

                    case ApprovalStatus.PendingApproval:
                        IsPendingApprovalSelected = true;
                        break;

                    default:
                        throw new ApplicationException($"Unsupported {nameof(ModelsFilter)} value: {ModelsFilter}");
                }
            }
        }

        /// <summary>
        /// True when there is no list, the unfiltered source is empty, or the selected tab counted
        /// no matches. Example: 5 items, Approved selected, ApprovedCount 0 gives true.
        /// </summary>
        public bool ShowNoDataView
        {
            get
            {
                if (RecordingList == null)
                {
                    return true;
                }

                if (RecordingList.SourceCollection.OfType<RecordingModel>().Any())
                {
                    if (IsApprovedSelected && ApprovedCount == 0)
                    {
                        return true;
                    }

                    // False when neither tab flag is set.
                    return IsPendingApprovalSelected && PendingApprovalCount == 0;
                }

                return true;
            }
        }

        protected internal void CancelExecute(object parameter)
        {
            Cancel();
        }

        protected internal void ImportExecute(object parameter)
        {
            // Importing with no selection behaves like Cancel.
            if (SelectedRecording == null)
            {
                Cancel();
                return;
            }

            mProcessingIndicator.Show("Downloading task model ...");

            string modelData;
            try
            {
                // A false return or an exception both end as Cancel; the finally still clears the
                // indicator after Cancel runs.
                if (!mRecordingTaskModelService.DownloadTaskModel(SelectedRecording.RecordingId,
                    SelectedRecording.RecordingName, out modelData))
                {
                    Cancel();
                    return;
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<RecordingListViewModel>(StudioLoggerConsts.RECORDING, ex, $"Failed to download task model '{SelectedRecording.RecordingName}'.");
                Cancel();
                return;
            }
            finally
            {
                mProcessingIndicator.Clear();
            }

            // Only this path produces a Result with model data.
            Result = new SelectRecordingResult
            {
                Success = true,
                RecordingModelData = modelData
            };
            CloseWindow = true;
        }

        /// <summary>
        /// The parameter must be an ApprovalStatus, because ShowTaskModelsExecute casts it without
        /// checking.
        /// </summary>
        protected internal bool ShowTaskModelsCanExecute(object parameter)
        {
            return parameter is ApprovalStatus;
        }

        protected internal bool ImportCanExecute(object parameter)
        {
            return SelectedRecording != null;
        }

        protected internal void ShowTaskModelsExecute(object parameter)
        {
            ModelsFilter = (ApprovalStatus)parameter;
        }

        /// <summary>
        /// Must run before each refresh, because OnFilter only increments and would otherwise add
        /// to the previous totals.
        /// </summary>
        protected internal void ClearCounts()
        {
            ApprovedCount = 0;
            PendingApprovalCount = 0;
        }

        /// <summary>
        ///     Returns whether item is accepted or not.
        /// </summary>
        protected internal void OnFilter(object sender, FilterEventArgs e)
        {
            // Any item that is not a RecordingModel throws instead of being hidden.
            if (!(e.Item is RecordingModel item))
            {
                throw new ArgumentException("Item is not of type 'RecordingModel'.");
            }

            // Case-insensitive substring search in name or description; a null field gives a null
            // comparison, which is false. Example: name "Invoice Entry" and search "entry" give
            // index 8, so the item matches.
            var nameWordFound = item.RecordingName?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
            var descriptionWordFound = item.Description?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;

            if (!(nameWordFound || descriptionWordFound))
            {
                e.Accepted = false;
                return;
            }

            // Counting happens before the tab check, so both counts cover search matches in both
            // tabs; other statuses are not counted and are never accepted below.
            switch (item.Status)
            {
                case APPROVED:
                    ApprovedCount++;
                    break;

                case PENDING_APPROVAL:
                    PendingApprovalCount++;
                    break;

                default: break;
            }

            // A matching item is shown only when its status belongs to the current tab.
            switch (ModelsFilter)
            {
                case ApprovalStatus.Approved:
                    e.Accepted = item.Status == APPROVED;
                    break;

                case ApprovalStatus.PendingApproval:
                    e.Accepted = item.Status == PENDING_APPROVAL;
                    break;
                default:
                    throw new ApplicationException($"Unsupported {nameof(ModelsFilter)} value: {ModelsFilter}");
            }
        }

        /// <summary>
        ///     Search Text box filters based on models count of each tab if not empty.
        /// </summary>
        protected internal void SetAvailableStatus()
        {
            // The current tab is kept when it still has matches; otherwise Approved is tried, then
            // PendingApproval. If neither has matches, nothing changes. Switching re-runs the
            // ModelsFilter setter and its refresh.
            switch (ModelsFilter)
            {
                case ApprovalStatus.Approved:
                    if (ApprovedCount > 0)
                    {
                        IsApprovedSelected = true;
                        return;
                    }

                    break;

                case ApprovalStatus.PendingApproval:
                    if (PendingApprovalCount > 0)
                    {
                        IsPendingApprovalSelected = true;
                        return;
                    }

                    break;

                default:
                    throw new ApplicationException($"Unsupported {nameof(ModelsFilter)} value: {ModelsFilter}");
            }

            if (ApprovedCount > 0)
            {
                ModelsFilter = ApprovalStatus.Approved;
                return;
            }

            if (PendingApprovalCount > 0)
            {
                ModelsFilter = ApprovalStatus.PendingApproval;
            }
        }

        /// <summary>
        /// Clears any result and asks the window to close.
        /// </summary>
        private void Cancel()
        {
            Result = null;
            CloseWindow = true;
        }
    }
}
