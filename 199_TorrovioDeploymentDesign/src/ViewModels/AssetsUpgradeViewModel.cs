using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Workspace;

namespace Torrovio.Deployment.Design.ViewModels
{
    /// <summary>
    /// The assets upgrade dialog (<see cref="UI.Windows.AssetsUpgradeWindow"/>) the assets upgrade monitor shows while a
    /// project opens: it lists the project's assets that cannot be loaded; each is replaced by another version (the
    /// assets window) or removed. Its result tells the project may go on opening: true once no such asset is left.
    /// </summary>
    public class AssetsUpgradeViewModel : ModelBindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IAssetManager mAssetManager;
        private readonly IPackageLoader mPackageLoader;
        private readonly IWorkspaceAssetService mWorkspaceAssetService;
        private bool mCloseWindow;

        public AssetsUpgradeViewModel(ICommandFactory commandFactory, IAssetManager assetManager, IPackageLoader packageLoader, IWorkspaceAssetService workspaceAssetService)
        {
            mAssetManager = assetManager;
            mPackageLoader = packageLoader;
            mWorkspaceAssetService = workspaceAssetService;
            UpdateCommand = commandFactory.CreateCommand(UpdateExecute, parameter => parameter is AssetUpgradeModel);
            RemoveCommand = commandFactory.CreateCommand(RemoveExecute, parameter => parameter is AssetUpgradeModel);
            ContinueCommand = commandFactory.CreateCommand(ContinueExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        /// <summary>
        /// The project's assets that cannot be loaded.
        /// </summary>
        public ObservableCollection<AssetUpgradeModel> Assets { get; } = new ObservableCollection<AssetUpgradeModel>();

        public ICommand UpdateCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand ContinueCommand { get; }

        public ICommand CancelCommand { get; }

        public bool Result { get; private set; }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public void InitializeDialog(object arguments = null)
        {
            Result = false;
            LoadAssets();
        }

        protected internal void LoadAssets()
        {
            Assets.Clear();
            foreach (var path in mAssetManager.GetAllRootAssets().Where(a => !mPackageLoader.IsValidPackage(a)))
            {
                var info = mAssetManager.GetAssetInfo(path);
                Assets.Add(new AssetUpgradeModel { Id = info?.Id, Name = info?.Name ?? Path.GetFileNameWithoutExtension(path), Path = path, Version = info?.Version });
            }
        }

        protected internal void UpdateExecute(object parameter)
        {
            mWorkspaceAssetService.UpdateAsset(((AssetUpgradeModel)parameter).Path);
            LoadAssets();
        }

        protected internal void RemoveExecute(object parameter)
        {
            mWorkspaceAssetService.RemoveAsset(((AssetUpgradeModel)parameter).Path);
            LoadAssets();
        }

        protected internal void ContinueExecute(object parameter)
        {
            Result = Assets.Count == 0;
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            Result = false;
            CloseWindow = true;
        }
    }
}
