/*
 * Resolves message definitions by code by searching three manifest sources in order: the scoped
 * manifest of the container that holds the running automation, then the project manifest, then the
 * manifests of child runtimes. Each source is parsed from JSON once and kept in a field for the
 * life of this singleton, so manifest edits made after the first lookup are not seen. Scoped
 * manifests are cached per container id. A container with no manifest is cached as a null entry.
 * Access to that cache is guarded by a lock on the dictionary itself.
 */
using Torrovio.Core.Services;
using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Runtime.Core.Services;
using System;
using System.Collections.Generic;
using OS = global::RaltaRix;

namespace Torrovio.Runtime.Core.MessageManifest
{
    /// <summary>
    /// Handles project level Message Manifest 
    /// </summary>
    [Service(typeof(IMessageManifestProvider), ServiceType.Singleton)]
    public class MessageManifestProvider : IMessageManifestProvider
    {
        private readonly IMessageManifestContentService mMessageManifestContentService;
        private readonly ISerializerService mSerializerService;
        private readonly OS.Automation.IExecutionTracker mExecutionTracker;
        private readonly IScopedAutomationHelper mScopedAutomationHelper;
        private readonly IDIProvider mDiProvider;
        /// <summary>
        /// Project manifest cache. It is null until GetProjectManifest first runs and is never
        /// reset afterwards.
        /// </summary>
        private MessageManifest mManifest;
        /// <summary>
        /// Child runtime manifest cache. It is built once, may be empty, and is never rebuilt.
        /// </summary>
        private List<MessageManifest> mChildManifests;
        /// <summary>
        /// Per-container cache and also the lock object. A null value records that the container
        /// has no manifest, so its file is not requested again.
        /// </summary>
        private Dictionary<string, MessageManifest> mScopedManifests = new Dictionary<string, MessageManifest>();

        public MessageManifestProvider(IMessageManifestContentService messageManifestContentService,
                                ISerializerService serializerService,
                                OS.Automation.IExecutionTracker executionTracker,
                                IScopedAutomationHelper scopedAutomationHelper,
                                IDIProvider diProvider)
        {
            mMessageManifestContentService = messageManifestContentService;
            mSerializerService = serializerService;
            mExecutionTracker = executionTracker;
            mScopedAutomationHelper = scopedAutomationHelper;
            mDiProvider = diProvider;
        }

        /// <summary>
        /// Returns only the project manifest's definitions; scoped and child runtime definitions
        /// are not included.
        /// </summary>
        public IEnumerable<MessageDefinition> GetAllMessageDefinitions()
        {
            MessageManifest projectManifest = GetProjectManifest();
            return projectManifest.MessageDefinitions.Values;
        }

        public MessageDefinition GetMessageDefinition(string code)
        {
            // Null and empty codes both raise ArgumentNullException.
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentNullException("code");
            }

            MessageManifest manifest;
            MessageDefinition definition;
            OS.Automation.ExecutionEventArgs eventArgs = mExecutionTracker.GetCurrentExecutionContext();
            // Every link from the execution context down to the automator's id may be null. Any
            // missing link skips the scoped search and goes straight to the project manifest.
            OS.Design.ComponentIdentity currentAutomationOrContainerId = eventArgs?.LocalStack?.Automator?.UniqueId;
            // Only an automation that is scoped yields a containerId. Its manifest is checked
            // first, so a scoped definition overrides a project definition with the same code.
            if (!OS.Design.ComponentIdentity.IsNullOrEmpty(currentAutomationOrContainerId) && mScopedAutomationHelper.IsScoped(currentAutomationOrContainerId.ToString(), out string containerId))
            {
                //First look into the automation containing files.
                manifest = GetScopedManifest(containerId);
                if (manifest != null && manifest.MessageDefinitions.TryGetValue(code, out definition))
                {
                    return definition;
                }
            }
            //Next look into Project manifest
            manifest = GetProjectManifest();
            // Project definitions take precedence over child runtime definitions with the same
            // code.
            if (manifest.MessageDefinitions.TryGetValue(code, out definition))
            {
                return definition;
            }

            //Finally look in child runtime manifests
            foreach (MessageManifest childManifest in GetChildRuntimeManifests())
            {
                // Children are searched in the order ChildRuntimes returns them, and the first
                // match wins.
                if (childManifest.MessageDefinitions.TryGetValue(code, out definition))
                {
                    return definition;
                }
            }

            // Null means no source defines the code.
            return null;
        }

        private MessageManifest GetProjectManifest()
        {
            if (mManifest != null)
            {
                return mManifest;
            }
            string jsonContent = mMessageManifestContentService.GetMessageManifestJson();
            // Missing or empty JSON becomes an empty manifest rather than null. Callers can then
            // read MessageDefinitions without a null check, and the content service is not asked
            // again.
            mManifest = string.IsNullOrEmpty(jsonContent) ? new MessageManifest() : mSerializerService.Deserialize<MessageManifest>(jsonContent);
            return mManifest;
        }

        private List<MessageManifest> GetChildRuntimeManifests()
        {
            if (mChildManifests != null) { return mChildManifests; }
            List<MessageManifest> childManifests = new List<MessageManifest>();
            IRuntime parentRuntime = mDiProvider.TryGetInstance<IRuntime>();
            // Without a parent IRuntime in this provider, an empty list is cached and children are
            // never consulted.
            if (parentRuntime == null) { mChildManifests = childManifests; return childManifests; }

            foreach (IRuntime runtime in parentRuntime.ChildRuntimes)
            {
                // Each child resolves its own content service, so what is read is that child's
                // project-level manifest. Children without one are skipped.
                IMessageManifestContentService contentService = runtime.GetInstance<IMessageManifestContentService>();
                string jsonContent = contentService.GetMessageManifestJson();
                if (!string.IsNullOrEmpty(jsonContent))
                {
                    MessageManifest manifest = mSerializerService.Deserialize<MessageManifest>(jsonContent);
                    childManifests.Add(manifest);
                }
            }

            mChildManifests = childManifests;
            return childManifests;
        }

        private MessageManifest GetScopedManifest(string containerId)
        {
            // The lock covers only cache reads and writes. Loading and parsing happen outside it,
            // so two threads may both load the same container, and the later write replaces the
            // earlier one.
            lock (mScopedManifests)
            {
                if (mScopedManifests.ContainsKey(containerId))
                {
                    return mScopedManifests[containerId];
                }
            }

            string jsonContent = mMessageManifestContentService.GetScopedMessageManifestJson(containerId);
            if (string.IsNullOrEmpty(jsonContent))
            {
                // Caching null means a container without a manifest triggers only one content
                // lookup.
                lock (mScopedManifests) { mScopedManifests[containerId] = null; }
                return null;
            }

            MessageManifest manifest = mSerializerService.Deserialize<MessageManifest>(jsonContent);
            lock (mScopedManifests) { mScopedManifests[containerId] = manifest; }
            return manifest;
        }
    }
}
