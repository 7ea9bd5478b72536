/*
 * Shows saved Buddy question and answer history in a view grouped by Date and filtered by a search
 * box. LoadedExecute wraps the history manager's Responses in a DisposableCollectionView with
 * OnFilter as its predicate. Setting SearchText resets the match counters and refreshes the view,
 * which runs OnFilter over every item. The count gathered there decides whether NoRecordText shows
 * the no-records message. Items expand only when their answer matches.
 */
using Torrovio.AI.Design.Models;
using Torrovio.AI.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace Torrovio.AI.Design.ViewModels
{
    [Service(typeof(BuddyHistoryViewModel), ServiceType.NonSingleton, SupportedContainers.WebStudio)]
    public class BuddyHistoryViewModel : ModelBindableBase
    {
        protected internal const string DISCLAIMER_MESSAGE = "This content was created by a Generative AI tool. You must carefully review this content for accuracy.";
        protected internal const string NORECORDS_MESSAGE = "No records found";
        protected internal const string NOHISTORY_MESSAGE = "No history";
        private string mSearchText = string.Empty;
        private string mNoRecordText = string.Empty;
        private BuddyResponseDataModel mFoundTypeItem = null;
        /// <summary>
        /// Number of items that matched during the latest refresh. SearchText resets it to zero and
        /// FilterItems adds one per match.
        /// </summary>
        public int mFoundTypeItemsCount = 0;

        public string DisclaimerMessage { get; } = DISCLAIMER_MESSAGE;

        public string NoHistory { get; } = NOHISTORY_MESSAGE;

        /// <summary>
        /// Fills HistoryData with two fixed sample items and no filter or grouping; services and
        /// commands stay null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BuddyHistoryViewModel()
        {
            var _date = new System.DateTime(2024, 5, 6);

            var item1 = new BuddyResponseDataModel()
            {
                Timestamp = _date.AddHours(14), // 2:00 PM
                Question = @"How do I compare 2 dates?",
                Answer = "You can compare two dates using the Compare method in the Dates category of Torrovio Robotic Automation. The Compare method compares two instances of DateTime and returns whether the first instance is earlier than, the same as, or later than the second instance. It takes two DateTime parameters as input: date1 and date2."
            };

            var item2 = new BuddyResponseDataModel()
            {
                Timestamp = _date.AddHours(5).AddMinutes(30), // 5:30 AM
                Question = @"What Toolbox method makes a decision based on whether a string starts with a value?",
                Answer = "The Toolbox method that makes a decision based on whether a string starts with a value is the StartsWith method. This method is available for string types and is used to compare whether a string starts with a specified value."
            };

            List<BuddyResponseDataModel> sample = new List<BuddyResponseDataModel>()
            {
                item1,
                item2,
            };

            this.HistoryData = new DisposableCollectionView(sample);
        }

        public BuddyHistoryViewModel(IBuddyHistoryManagerService buddyHistoryManagerService, IProcessService processService
            , ICommandFactory commandFactory)
        {
            mBuddyHistoryManagerService = buddyHistoryManagerService;
            mProcessService = processService;
            this.OpenReferenceCommand = commandFactory.CreateCommand(OpenReferenceExecute);
            this.LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
        }

        public string NoRecordText
        {
            get => this.mNoRecordText;

            set
            {
                this.mNoRecordText = value;
                this.RaisePropertyChanged();
            }
        }

        public ICollectionView HistoryData { get; private set; }

        /// <summary>
        /// The steps run in order: counters reset, then Refresh reruns the filter, then
        /// NoRecordText reads the new count. For example, searching "xyz" with no matches leaves
        /// the count at 0 and shows "No records found"; an empty search always gives empty text.
        /// Before LoadedExecute, HistoryData is null and only the text is updated.
        /// </summary>
        public string SearchText
        {
            get => this.mSearchText;

            set
            {
                this.mSearchText = value;
                this.RaisePropertyChanged();
                this.mFoundTypeItemsCount = 0;
                this.mFoundTypeItem = null;
                HistoryData?.Refresh();
                this.NoRecordText = this.mFoundTypeItemsCount == 0 && !string.IsNullOrEmpty(this.mSearchText) ? NORECORDS_MESSAGE : string.Empty;
            }
        }

        /// <summary>
        /// Whitespace-only search text counts as no filter.
        /// </summary>
        public bool CanFilterItems { get => !string.IsNullOrWhiteSpace(SearchText); }

        public System.Windows.Input.ICommand LoadedCommand { get; }
        public System.Windows.Input.ICommand OpenReferenceCommand { get; private set; }

        #region Private Methods

        /// <summary>
        /// A null parameter throws; otherwise its ToString result is passed to the process service
        /// to start.
        /// </summary>
        protected internal void OpenReferenceExecute(object parameter)
        {
            if (parameter == null)
                throw new System.ArgumentNullException(nameof(parameter));

            mProcessService.StartProcess(parameter.ToString());
        }

        /// <summary>
        /// Throws ArgumentException for anything that is not a BuddyResponseDataModel. With no
        /// filter, every item is made visible and collapsed and then accepted.
        /// </summary>
        protected internal bool OnFilter(object argument)
        {
            if (!(argument is BuddyResponseDataModel item))
                throw new System.ArgumentException("Item is not of type 'BuddyResponseDataModel'.");

            if (!CanFilterItems)
            {
                ShowItems(item, false);
                return true;
            }

            return FilterItems(item);
        }

        /// <summary>
        /// A null item is ignored. Otherwise the item is marked visible and its expansion is set
        /// from expandItem.
        /// </summary>
        protected internal void ShowItems(BuddyResponseDataModel item, bool expandItem)
        {
            if (item == null)
                return;

            item.IsVisible = true;
            item.IsExpanded = expandItem;
        }

        /// <summary>
        /// Builds a new view over Responses each time it runs, so the filter and the Date grouping
        /// are set up again. HistoryData has a private setter that does not raise a change, so the
        /// change is raised by name here.
        /// </summary>
        protected internal void LoadedExecute(object parameter)
        {
            var view = new DisposableCollectionView(mBuddyHistoryManagerService.Model.Responses);
            view.Filter = OnFilter;
            this.HistoryData = view;
            HistoryData.GroupDescriptions?.Add(new PropertyGroupDescription("Date"));
            this.RaisePropertyChanged("HistoryData");

        }

        private readonly IProcessService mProcessService;

        /// <summary>
        /// Matches when SearchText occurs anywhere in Question or Answer, ignoring case; a null
        /// field counts as no match. For example, "compare" found only in the question shows the
        /// item collapsed, and found in the answer shows it expanded. Items that do not match are
        /// hidden and rejected.
        /// </summary>
        private bool FilterItems(BuddyResponseDataModel item)
        {
            var searchItemQuestion = item.Question == null || item.Question.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) < 0 ? false : true;
            var searchItemAnswer = item.Answer == null || item.Answer.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) < 0 ? false : true;
            if (searchItemQuestion || searchItemAnswer)
            {
                this.mFoundTypeItemsCount++;
                this.mFoundTypeItem = item;
                this.ShowItems(item, searchItemAnswer);
                return true;
            }
            item.IsVisible = false;
            return false;
        }

        private IBuddyHistoryManagerService mBuddyHistoryManagerService;

        #endregion
    }
}
