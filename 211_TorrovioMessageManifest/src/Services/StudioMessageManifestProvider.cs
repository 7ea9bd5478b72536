/*
 * Resolves message definitions by code for code running in Studio, choosing where to look from the
 * component currently executing. Code executing inside an asset item searches only the manifests
 * that apply to that item, in the loader's precedence order. Everything else searches the
 * workspace manifest first and then each top-level asset manifest. The first match wins, and no
 * match gives null.
 */
using Torrovio.Core;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;

namespace Torrovio.MessageManifest.Services
{
    public class StudioMessageManifestProvider : IMessageManifestProvider
    {
        private readonly IMessageManifestLoaderService mMessageManifestLoader;
        private readonly IRuntimeService mRuntimeService;
        private readonly IAssetManager mAssetManager;

        public StudioMessageManifestProvider(IMessageManifestLoaderService messageManifestLoader, IRuntimeService runtimeService, IAssetManager assetManager)
        {
            mMessageManifestLoader = messageManifestLoader;
            mRuntimeService = runtimeService;
            mAssetManager = assetManager;
        }

        /// <summary>
        /// Lists only the workspace manifest's definitions, leaving out asset and scoped manifests.
        /// </summary>
        public IEnumerable<MessageDefinition> GetAllMessageDefinitions()
        {
            var model = mMessageManifestLoader.GetModel();
            return model.MessageDefinitions.Values;
        }

        public MessageDefinition GetMessageDefinition(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new System.ArgumentNullException(nameof(code));
            }

            var container = mRuntimeService.RuntimeContainer;
            // Each step tolerates a missing runtime container, tracker or context, which leaves
            // componentId null and falls through to the workspace search.
            var executionContext = container?.GetService<global::RaltaRix.Automation.IExecutionTracker>(false)?.GetCurrentExecutionContext();
            var componentId = executionContext?.LocalStack?.Automator?.UniqueId;

            // Inside an asset item, the search stops at that item's manifests and returns null on
            // a miss, without the separate workspace search below.
            if(!global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(componentId) && mAssetManager.IsAssetItem(componentId))
            {
                foreach (var modelInAssets in mMessageManifestLoader.GetModelsForAssetItem(componentId.ToString()))
                {
                    if(modelInAssets != null && modelInAssets.MessageDefinitions.TryGetValue(code, out var messageDefinitionFromAsset))
                    {
                        return messageDefinitionFromAsset;
                    }
                }

                return null;
            }

            var manifestModel = mMessageManifestLoader.GetModel();

            if (manifestModel.MessageDefinitions.TryGetValue(code, out var messageDefinition))
            {
                return messageDefinition;
            }

            // A workspace definition shadows any asset definition with the same code.
            foreach (var modelInAssets in mMessageManifestLoader.GetModelsFromAssets())
            {
                if (modelInAssets != null && modelInAssets.MessageDefinitions.TryGetValue(code, out var messageDefinitionFromAsset))
                {
                    return messageDefinitionFromAsset;
                }
            }

            return null;
        }
    }
}
