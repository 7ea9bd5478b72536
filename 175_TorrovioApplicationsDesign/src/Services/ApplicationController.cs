/*
 * Adapts an adapter's IInterrogationService to the IApplicationController and
 * IInterrogationController interfaces. Initialize must be called first: it stores the adapter and
 * registers this instance as the adapter's IInterrogationController, and every other method
 * dereferences that adapter. Each call resolves the interrogation service from the adapter's
 * service container afresh instead of caching it, then forwards arguments and results unchanged.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IApplicationController), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class ApplicationController : IApplicationController, IInterrogationController
    {
        #region Private Members ..........................

        /// <summary>
        /// Set only by Initialize; null before then, so any other member called earlier fails on
        /// the null adapter.
        /// </summary>
        private IAdapter mAdapter;

        #endregion

        #region IApplicationController Members ............

        public void Initialize(IAdapter adapter)
        {
            this.mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));

            // Update Services to the UWA IAdapter to avoid the old driver code being used
            adapter.ServiceContainer.AddService<IInterrogationController>(this, false);
        }

        public bool StartInterrogation(bool showForm, bool showErrors)
        {
            // Looked up on every call, so a service replaced in the container after Initialize is
            // picked up by the next call.
            var interrogationService = this.mAdapter.ServiceContainer.GetService<IInterrogationService>(true);
            var started = interrogationService.StartInterrogation(showForm, showErrors);
            return started;
        }

        public void StopInterrogation()
        {
            var interrogationService = this.mAdapter.ServiceContainer.GetService<IInterrogationService>(true);
            interrogationService.StopInterrogation();
        }

        public bool FormCreated()
        {
            var interrogationService = this.mAdapter.ServiceContainer.GetService<IInterrogationService>(true);
            var result = interrogationService.FormCreated;
            return result;
        }

        #endregion

        #region IInterrogationController Members

        /// <summary>
        /// The out values are whatever the interrogation service sets; a null args is rejected here
        /// before any lookup.
        /// </summary>
        public bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var interrogationService = this.mAdapter.ServiceContainer.GetService<IInterrogationService>(true);
            var result = interrogationService.TryGetOrCreateControl(args, out compId, out compNewlyCreated);
            return result;
        }

        public void FlashHighlightControl(ComponentIdentity compId) // NOSONAR
        {
            // IsNullOrEmpty covers both a null identity and an empty one, and both are reported as
            // ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }

            var interrogationService = this.mAdapter.ServiceContainer.GetService<IInterrogationService>(true);
            interrogationService.FlashHighlightControl(compId);
        }

        #endregion
    }
}
