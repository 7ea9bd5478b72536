/*
 * Returns the change service that belongs to a global container's designer. Both public overloads
 * get a container id from the global container helper and end in GetDesignerService. That method
 * asks the UI thread to open the designer for the id, activating it if requested. It then fetches
 * the design component for the id and returns the IGlobalContainerChangeService from that
 * component's site. The id overload falls back to the parameterless overload when the helper finds
 * no container for the given component.
 */
using System;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

#pragma warning disable CA1505 // Avoid unmaintainable code

namespace Torrovio.GlobalContainer.Design.Services
{
    /// <inheritdoc />
    [Service(typeof (Torrovio.Design.Services.IGlobalContainerChangeServiceFactory), ServiceType.Shared, Torrovio.RaltaRix.SupportedContainers.Popup)]
    public class GlobalContainerChangeServiceFactory : Torrovio.Design.Services.IGlobalContainerChangeServiceFactory
    {
        /// <summary>
        /// Dependencies are stored as given, with no null checks.
        /// </summary>
        public GlobalContainerChangeServiceFactory(IGlobalContainerHelper globalContainerHelper, IComponentDictionaryService componentDictionaryService, IDesignerIndexService designerIndexService, IUIThreadInvoker uiThreadInvoker)
        {
            this.mGlobalContainerHelper = globalContainerHelper;
            this.mComponentDictionaryService = componentDictionaryService;
            this.mDesignerIndexService = designerIndexService;
            this.mUIThreadInvoker = uiThreadInvoker;
        }

        /// <inheritdoc />
        public Torrovio.Design.Services.IGlobalContainerChangeService CreateGlobalContainerChangeService(bool activate = false)
        {
            var globalContainerId = this.mGlobalContainerHelper.GetGlobalContainerId(true);
            return GetDesignerService(globalContainerId, activate);
        }

        /// <inheritdoc />
        public Torrovio.Design.Services.IGlobalContainerChangeService CreateGlobalContainerChangeService(ComponentIdentity id, bool activate = false)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Maps the given component id to a container id. An empty result sends the call to the
            // parameterless overload, which uses GetGlobalContainerId(true) instead.
            var globalContainerId = this.mGlobalContainerHelper.GetGlobalContainerId(id);
            if (!ComponentIdentity.IsNullOrEmpty(globalContainerId))
            {
                return GetDesignerService(globalContainerId, activate);
            }

            return CreateGlobalContainerChangeService(activate);
        }

        private Torrovio.Design.Services.IGlobalContainerChangeService GetDesignerService(ComponentIdentity id, bool activate)
        {
            // The open request is dispatched through the UI thread invoker before the component
            // and service lookups below, which work on that designer.
            this.mUIThreadInvoker.Invoke(() =>
            {
                this.mDesignerIndexService.OpenDesigner(id.ToString(), activate);
            });

            var component = this.mComponentDictionaryService.GetDesignComponent(id, true);

            // The returned service is whatever the design component's site provides. It is not a
            // new instance built by this factory.
            return component
                .Site
                .GetService<Torrovio.Design.Services.IGlobalContainerChangeService>(true);
        }

        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
    }
}
