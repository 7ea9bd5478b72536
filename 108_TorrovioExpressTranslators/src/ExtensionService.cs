/*
 * Builds and caches the extension instances attached to each component. GetExtensions asks the
 * extension type service which types apply, creates one instance per type with its parameterless
 * constructor, initializes it with the component, and stores the array keyed by component.
 * Initialize must be called to subscribe to runtime status changes. When the runtime stops, the
 * whole cache is dropped, and Dispose unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.DynamicMembers.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.ExpressTranslators
{
    [Service(typeof(IExtensionService), ServiceType.Singleton, SupportedContainers.All)]
    public class ExtensionService : IExtensionService, IStartupInitialization, IDisposable
    {
        private readonly IExtensionTypeService mExtensionTypeService;
        private readonly IRuntimeStatusService mRuntimeStatusService;
        private bool mDisposing;
        /// <summary>
        /// Keyed by component reference; entries live until the runtime reports Stopped.
        /// </summary>
        private readonly ConcurrentDictionary<IComponent, object[]> mExtensionsList = new();

        public ExtensionService(IExtensionTypeService extensionTypeService, IRuntimeStatusService runtimeStatusService) 
        {
            mExtensionTypeService = extensionTypeService;
            mRuntimeStatusService = runtimeStatusService;
        }

        public object[] GetExtensions(IComponent component)
        {
            if (component is null)
                throw new ArgumentNullException(nameof(component));
            //Check cache for previous instance
            if (mExtensionsList.TryGetValue(component, out object[] extensions))
            {
                return extensions;
            }

            // Get Types
            ArrayList extensionList = new ArrayList();
            Type[] extensionTypes = mExtensionTypeService.GetExtensionTypes(component);
            foreach (var type in extensionTypes)
            {
                // Each type needs a public parameterless constructor and must implement
                // IExtension. Otherwise creation or the cast throws, and nothing is cached for the
                // component.
                IExtension extension = (IExtension)Activator.CreateInstance(type);
                extension.Initialize(component);
                extensionList.Add(extension);
            }

            // If another thread cached this component first, TryAdd keeps that array and this
            // caller gets its own uncached instances. On success, the first caller still receives
            // a separate copy of the cached array.
            mExtensionsList.TryAdd(component, extensionList.ToArray());

            return extensionList.ToArray();
        }
        public void Initialize()
        {
            SubscribeToEvents();
        }
        public void Dispose()
        {
            // Keeps a second Dispose from removing the handler again.
            if (mDisposing)
            {
                return;
            }
            mDisposing = true; 
            mRuntimeStatusService.StatusChanged -= RuntimeStatusService_RuntimeStatusChanged;
        }

        private void SubscribeToEvents()
        {
            mRuntimeStatusService.StatusChanged += RuntimeStatusService_RuntimeStatusChanged;
        }
        private void RuntimeStatusService_RuntimeStatusChanged(object sender, EventArgs e)
        {
            if (mRuntimeStatusService.GetStatus() == RuntimeStatus.Stopped)
            {
                mExtensionsList.Clear();
            }
        }

    }
}
