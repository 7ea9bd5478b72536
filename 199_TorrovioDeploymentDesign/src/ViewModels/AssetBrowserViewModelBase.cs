using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using RaltaRix.Server;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Deployment.Design.ViewModels
{
    /// <summary>
    /// The base of a dialog that browses the assets an <see cref="IAssetDownloadService"/> offers for a studio version,
    /// lists the versions of one asset and adds the selected one; the dialog's result is made by the derived class.
    /// </summary>
    /// <typeparam name="TResult">The result the dialog hands back.</typeparam>
    public abstract class AssetBrowserViewModelBase<TResult> : ModelBindableBase, IDialogResultProvider<TResult>, IDialogInitializer
    {
        protected internal readonly IAssetModelHelper mAssetModelHelper;
        protected internal readonly IProcessingIndicator mProcessingIndicator;
        protected internal readonly IAssetDownloadFactory mAssetDownloadFactory;
        protected internal IAssetDownloadService mAssetDownloadService;
        protected internal CollectionViewSource mAssets;
        protected internal CollectionViewSource mAssetVersions;

        private string mHeader;
        private string mSelectedStudioVersion;
        private string mAddText = "Add";
        private bool mIsUpdateMode;
        private bool mCloseWindow;
        private AssetItemModel mSelectedAssetItem;

        /// <summary>
        /// For design time.
        /// </summary>
        protected AssetBrowserViewModelBase()
        {
        }

        protected AssetBrowserViewModelBase(ICommandFactory commandFactory, IAssetModelHelper assetModelHelper, IProcessingIndicator processingIndicator, IAssetDownloadFactory assetDownloadFactory)
        {
            mAssetModelHelper = assetModelHelper;
            mProcessingIndicator = processingIndicator;
            mAssetDownloadFactory = assetDownloadFactory;
            mAssets = new CollectionViewSource { Source = new SortedObservableCollection<AssetItemModel>() };
            mAssetVersions = new CollectionViewSource { Source = new SortedObservableCollection<AssetVersionItemModel>() };
            AddCommand = commandFactory.CreateCommand(AddExecute, AddCanExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public string Header
        {
            get => mHeader;
            set
            {
                mHeader = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// The assets offered for the selected studio version.
        /// </summary>
        public ICollectionView Assets => mAssets.View;

        /// <summary>
        /// The versions of the asset being updated.
        /// </summary>
        public ICollectionView AssetVersions => mAssetVersions.View;

        public IEnumerable<AssetVersionItemModel> AssetVersionsModel => (IEnumerable<AssetVersionItemModel>)mAssetVersions.Source;

        /// <summary>
        /// The studio version the assets are listed for; setting it lists them again.
        /// </summary>
        public string SelectedStudioVersion
        {
            get => mSelectedStudioVersion;
            set
            {
                mSelectedStudioVersion = value;
                RaisePropertyChanged(nameof(SelectedStudioVersion));
                LoadAssets(value);
            }
        }

        public AssetItemModel SelectedAssetItem
        {
            get => mSelectedAssetItem;
            set
            {
                mSelectedAssetItem = value;
                RaisePropertyChanged(nameof(SelectedAssetItem));
            }
        }

        /// <summary>
        /// True when the dialog replaces an asset of the project by another version of it.
        /// </summary>
        public bool IsUpdateMode
        {
            get => mIsUpdateMode;
            set
            {
                mIsUpdateMode = value;
                RaisePropertyChanged(nameof(IsUpdateMode));
            }
        }

        public string AddText
        {
            get => mAddText;
            set
            {
                mAddText = value;
                RaisePropertyChanged(nameof(AddText));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public TResult Result { get; protected set; }

        public ICommand AddCommand { get; }

        public ICommand CancelCommand { get; }

        public abstract void InitializeDialog(object arguments = null);

        /// <summary>
        /// Takes the download service the factory offers now (the server when connected, else the local asset folder).
        /// </summary>
        protected internal void InitializeBrowser()
        {
            mAssetDownloadService = mAssetDownloadFactory.CreateDownloadService();
            Result = CreateEmptyResult();
        }

        /// <summary>
        /// Lists the assets offered for a studio version.
        /// </summary>
        protected internal void LoadAssets(string studioVersion)
        {
            var assets = (SortedObservableCollection<AssetItemModel>)mAssets.Source;
            assets.Clear();
            if (mAssetDownloadService == null || string.IsNullOrWhiteSpace(studioVersion))
            {
                return;
            }

            ClearErrors();
            IEnumerable<PackageAsset> packageAssets;
            string errorMessage;
            bool loaded;
            mProcessingIndicator.Show("Loading assets...");
            try
            {
                loaded = mAssetDownloadService.GetAssets(new[] { studioVersion }, out packageAssets, out errorMessage);
            }
            finally
            {
                mProcessingIndicator.Clear();
            }

            if (!loaded)
            {
                RaiseError(errorMessage);
                return;
            }

            assets.AddRange(packageAssets.Select(mAssetModelHelper.CreateModel));
        }

        /// <summary>
        /// Lists the versions of one asset, to replace the project's version by another.
        /// </summary>
        protected internal void LoadVersionMode(string packageId)
        {
            ClearErrors();
            var versions = (SortedObservableCollection<AssetVersionItemModel>)mAssetVersions.Source;
            versions.Clear();
            IEnumerable<PackageAssetVersion> packageAssetVersions;
            string errorMessage;
            bool loaded;
            mProcessingIndicator.Show("Loading asset versions...");
            try
            {
                loaded = mAssetDownloadService.GetAssetVersions(packageId, out packageAssetVersions, out errorMessage);
            }
            finally
            {
                mProcessingIndicator.Clear();
            }

            if (!loaded)
            {
                RaiseError(errorMessage);
                return;
            }

            versions.AddRange(packageAssetVersions.Select(mAssetModelHelper.CreateVersionModel));
        }

        protected internal abstract void AddExecute(object parameter);

        protected internal virtual bool AddCanExecute(object parameter) => parameter is AssetItemModel;

        /// <summary>
        /// Closes the dialog with an empty result.
        /// </summary>
        protected internal void CancelExecute(object parameter)
        {
            Result = CreateEmptyResult();
            CloseWindow = true;
        }

        protected abstract TResult CreateEmptyResult();
    }
}
