/*
 * Locates message manifests for Studio from three places: the workspace-wide manifest kept in
 * workspace settings, manifests stored as deployment files beside scoped containers, and manifests
 * inside project assets. It also serves them as raw JSON for the content-service contract. Lookups
 * for a component return models in precedence order, with the scoped container first, then the
 * owning asset, then assets one directory below it, and callers that take the first match rely on
 * that order. Missing files, paths or settings yield null, empty text or an empty list; only empty
 * ids throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Design.Models;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.MessageManifest;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Exports;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.MessageManifest.Services
{    
    [Service(typeof(IMessageManifestLoaderService), RaltaRix.ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(IMessageManifestContentService), RaltaRix.ServiceType.Singleton, SupportedContainers.Studio)]
    public class MessageManifestLoaderService : IMessageManifestContentService, IMessageManifestLoaderService
    {
         private readonly ISerializerService mSerializerService;
         private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
         private readonly IProjectContentService mProjectContentService;
         private readonly IAssetManager mAssetManager;
         private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
         /// <summary>
         /// Workspace settings key under which the workspace manifest is read and saved.
         /// </summary>
         private const string MESSAGE_MANIFEST = "MessageManifest";
          
         public MessageManifestLoaderService(ISerializerService serializerService, IWorkspaceSettingsService workspaceSettingsService, IProjectContentService projectContentService, IAssetManager assetManager, IStudioScopedAutomationHelper scopedAutomationHelper)
         {
             mSerializerService = serializerService;
             mWorkspaceSettingsService = workspaceSettingsService;
             mProjectContentService = projectContentService;
             mAssetManager = assetManager;
             mScopedAutomationHelper = scopedAutomationHelper;
          }

        /// <summary>
        /// Returns an empty string, not null, when no manifest setting exists or when it reads back
        /// as null. Otherwise the setting is re-serialized to JSON.
        /// </summary>
        public string GetMessageManifestJson()
        {
            if (!mWorkspaceSettingsService.HasSetting(MESSAGE_MANIFEST))
            {
                return string.Empty;
            }

            var serializedModel = mWorkspaceSettingsService.GetSettingValue<MessageManifestModel>(MESSAGE_MANIFEST);

            if (serializedModel == null)
            {
                return string.Empty;
            }

            return mSerializerService.Serialize(serializedModel);
        }

        /// <summary>
        /// The manifest file is looked up in the directory holding the container's own file. An
        /// unknown container id, a path without a directory or a missing manifest file gives null.
        /// </summary>
        public string GetScopedMessageManifestJson(string containerId)
        {
            if (string.IsNullOrEmpty(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }

            if (!mProjectContentService.TryGetPathById(containerId, out var path))
            {
                return null;
            }

            var containerDir = Path.GetDirectoryName(path);

            if (string.IsNullOrEmpty(containerDir))
            {
                return null;
            }

            var messageManifestFile = Path.Combine(containerDir, MessageManifestConsts.DEPLOYMENT_FILE_NAME);
            
            if (!mProjectContentService.TryGetContent(messageManifestFile, out string messageManifestJson))
            {
                return null;
            }

            return messageManifestJson;
        }

        public MessageManifestModel GetModel()
        {
            // Passes a fresh empty manifest as the fallback for when the workspace has no manifest
            // setting.
            return mWorkspaceSettingsService.GetSettingValue(MESSAGE_MANIFEST, new MessageManifestModel());
        }

        public IEnumerable<MessageManifestModel> GetModelsFromAssets()
        {
            var messageDefinitionModels = new List<MessageManifestModel>();
            
            foreach(var assetFile in mAssetManager.GetAllAssets())
            {
                // Only top-level project assets count: non-project and nested assets are skipped,
                // and assets without a manifest file add nothing.
                if (!mAssetManager.IsProjectAsset(assetFile, out _, out var isNested) || isNested)
                {
                    continue;
                }

                var messageManifestModel = GetModelFromAsset(assetFile);

                if(messageManifestModel != null)
                {
                    messageDefinitionModels.Add(messageManifestModel);
                }
            }

            return messageDefinitionModels;
        }

        public MessageManifestModel GetScopedModel(string containerId)
        {
            if (string.IsNullOrEmpty(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }

            var messageManifestJson = GetScopedMessageManifestJson(containerId);

            if (string.IsNullOrEmpty(messageManifestJson))
            {
                return null;
            }

            return mSerializerService.Deserialize<MessageManifestModel>(messageManifestJson);
        }

        public IEnumerable<MessageManifestModel> GetModelsForAssetItem(string designComponentId)
        {
            if (string.IsNullOrEmpty(designComponentId))
            {
                throw new ArgumentNullException(nameof(designComponentId));
            }

            var models = new List<MessageManifestModel>();

            // A scoped container's manifest comes first, so it takes precedence over asset and
            // workspace manifests for callers that stop at the first match.
            if (mScopedAutomationHelper.IsScoped(designComponentId, out var container))
            {
                var scopedModel = GetScopedModel(container);
                if (scopedModel != null)
                {
                    models.Add(scopedModel);
                }
            }

            if (!mProjectContentService.TryGetPathById(designComponentId, out var path))
            {
                return models;
            }

            // A component outside any asset sees the workspace manifest followed by every
            // top-level asset manifest.
            if (!mAssetManager.IsNestedAssetItem(path) && !mAssetManager.IsProjectAssetItem(path))
            {
                models.Add(GetModel());
                models.AddRange(GetModelsFromAssets());
                return models;
            }

            var assetFile = mAssetManager.GetAssetFile(path);

            if (string.IsNullOrEmpty(assetFile))
            {
                return models;
            }

            // The owning asset's manifest is added before those of its child assets.
            var model = GetModelFromAsset(assetFile);
            if(model != null)
            {
                models.Add(model);
            }

            var currentAssetDirectory = mAssetManager.GetAssetDirectory(assetFile);
            
            mAssetManager.GetAllAssets().Where(assetFile => mAssetManager.IsProjectAsset(assetFile)).ForEach(assetFile =>
            {
                var assetDirectory = mAssetManager.GetAssetDirectory(assetFile);

                // Keeps assets whose directory lies exactly one level below the current asset's.
                // For current A\B, asset A\B\C leaves \C, one separator, and is included. A\B\C\D
                // leaves two separators and A\BX leaves none, so both are excluded, as is the
                // current asset itself with its empty remainder.
                if (assetDirectory.StartsWith(currentAssetDirectory))
                {
                    var directoryDepth = assetDirectory.Substring(currentAssetDirectory.Length)
                        .Count(c => c == Path.DirectorySeparatorChar);
                    if (directoryDepth == 1)
                    {
                        model = GetModelFromAsset(assetFile);
                        if (model != null)
                        {
                            models.Add(model);
                        }
                    }
                }
            }, false);

            return models;
        }

        public void Save(MessageManifestModel updatedModel)
        {
            if (updatedModel == null)
            {
                throw new ArgumentNullException(nameof(updatedModel));
            }
            
            // The value is set and the workspace settings are then saved, so the change is
            // persisted immediately.
            mWorkspaceSettingsService.SetSettingValue(MESSAGE_MANIFEST, updatedModel);
            mWorkspaceSettingsService.Save();
        }

        /// <summary>
        /// Uses the first of the asset's files whose name ends with the deployment file name and
        /// deserializes it. If there is no such file or its content cannot be read, the result is
        /// null.
        /// </summary>
        private MessageManifestModel GetModelFromAsset(string assetFile)
        {
            var file = mAssetManager.GetAllAssetFiles(assetFile).FirstOrDefault(file => file.EndsWith(MessageManifestConsts.DEPLOYMENT_FILE_NAME));
            if (!string.IsNullOrEmpty(file) && mProjectContentService.TryGetContent(file, out string content))
            {
                return mSerializerService.Deserialize<MessageManifestModel>(content);
            }

            return null;
        }
    }
}
