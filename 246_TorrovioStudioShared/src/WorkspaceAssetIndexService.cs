using System;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Passes on what is told about the workspace's assets to the listeners of its events: an add that a listener
    /// cancels is followed by <see cref="AssetAddCancelled"/>.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceAssetIndexService))]
    public class WorkspaceAssetIndexService : IWorkspaceAssetIndexService
    {
        public event EventHandler<CancellableAssetEventArgs> AssetAdding;
        public event EventHandler<AssetEventArgs> AssetAdded;
        public event EventHandler AssetAddCancelled;
        public event EventHandler<AssetEventArgs> AssetReplacing;
        public event EventHandler<AssetEventArgs> AssetRemoving;
        public event EventHandler<AssetEventArgs> AssetRemoved;
        public event EventHandler<AssetEventArgs> AssetRegistrationReady;

        public bool NotifyAssetAdding(string path, Version version)
        {
            var args = new CancellableAssetEventArgs(path, version?.ToString());
            AssetAdding?.Invoke(this, args);
            if (args.Cancel)
            {
                AssetAddCancelled?.Invoke(this, EventArgs.Empty);
                return false;
            }

            return true;
        }

        public void NotifyAssetReplacing(string path)
        {
            AssetReplacing?.Invoke(this, new AssetEventArgs(path));
        }

        public void NotifyAssetRemoving(string path)
        {
            AssetRemoving?.Invoke(this, new AssetEventArgs(path));
        }

        public void NotifyAssetRemoved(string path)
        {
            AssetRemoved?.Invoke(this, new AssetEventArgs(path));
        }
    }
}
