using System;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Tells when assets of the workspace are added, replaced or removed. An add can be cancelled by a listener
    /// of <see cref="AssetAdding"/>.
    /// </summary>
    public interface IWorkspaceAssetIndexService
    {
        event EventHandler<CancellableAssetEventArgs> AssetAdding;

        event EventHandler<AssetEventArgs> AssetAdded;

        event EventHandler AssetAddCancelled;

        event EventHandler<AssetEventArgs> AssetReplacing;

        event EventHandler<AssetEventArgs> AssetRemoving;

        event EventHandler<AssetEventArgs> AssetRemoved;

        event EventHandler<AssetEventArgs> AssetRegistrationReady;

        /// <summary>
        /// Tells that the asset at the path is about to be added in the given version; false when a listener cancelled it.
        /// </summary>
        bool NotifyAssetAdding(string path, Version version);

        void NotifyAssetReplacing(string path);

        void NotifyAssetRemoving(string path);

        void NotifyAssetRemoved(string path);
    }
}
