/*
 * Contract for reading message manifests from workspace settings, scoped containers and project
 * assets, and for saving the workspace manifest.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.MessageManifest.Services
{
    public interface IMessageManifestLoaderService
    {
        MessageManifestModel GetModel();
        MessageManifestModel GetScopedModel(string containerId);
        IEnumerable<MessageManifestModel> GetModelsForAssetItem(string designComponentId);
        IEnumerable<MessageManifestModel> GetModelsFromAssets();
        void Save(MessageManifestModel updatedModel);
    }
}
