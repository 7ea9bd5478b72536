using System.ComponentModel;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// A design component child view model whose items are filtered by a search text: the view of the items
    /// (<see cref="InitializeSearchView"/>) is refreshed, so its filter runs again, whenever the search text changes.
    /// </summary>
    public abstract class DesignComponentSearchableChildViewModel : DesignComponentChildViewModel
    {
        private string mSearchText;
        private int mFilteredItemsCount;

        protected DesignComponentSearchableChildViewModel()
        { }

        protected DesignComponentSearchableChildViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        { }

        /// <summary>
        /// The text the items are searched for.
        /// </summary>
        public virtual string SearchText
        {
            get => mSearchText;
            set
            {
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
                RefreshSearchView();
            }
        }

        /// <summary>
        /// How many items the last search matched.
        /// </summary>
        public int FilteredItemsCount
        {
            get => mFilteredItemsCount;
            private set => SetProperty(ref mFilteredItemsCount, value);
        }

        /// <summary>
        /// The view of the items that the search filters.
        /// </summary>
        protected ICollectionView SearchView { get; private set; }

        public override void Dispose()
        {
            SearchView = null;
            base.Dispose();
        }

        protected override void Initialize()
        {
            SearchView = InitializeSearchView();
            base.Initialize();
        }

        /// <summary>
        /// Gives the view of the items that the search filters.
        /// </summary>
        protected abstract ICollectionView InitializeSearchView();

        /// <summary>
        /// Whether the items are filtered again for the current search text.
        /// </summary>
        protected virtual bool ShouldRefreshSearchView()
        {
            return true;
        }

        /// <summary>
        /// Counts an item the filter found to match the search text.
        /// </summary>
        protected void UpdateFilterMatch(object item)
        {
            if (item != null)
            {
                FilteredItemsCount++;
            }
        }

        private void RefreshSearchView()
        {
            if (SearchView == null || !ShouldRefreshSearchView())
            {
                return;
            }

            FilteredItemsCount = 0;
            SearchView.Refresh();
        }
    }
}
