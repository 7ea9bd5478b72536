/*
 * Prepares the adapters a design component depends on and later undoes that preparation.
 * StartDependencies walks the dependencies and ensures interrogation for each adapter that is not
 * a project asset. It records in a token which adapters had to be opened and started and which
 * were only started. FinalizeDependencies takes the token back and, on the UI thread, stops
 * interrogation of the started adapters and closes designers for the opened ones. The token
 * carries all state between the two calls; the starter itself keeps none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IDependencyStarter), ServiceType.Singleton, SupportedContainers.DesignRunActiveLink)]
    public class DependencyStarter : IDependencyStarter
    {
        private readonly IDesignComponentDependenciesService mDependencyService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IGlobalInterrogationController mInterrogationController;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IAssetManager mAssetManager;

        public DependencyStarter(IDesignComponentDependenciesService dependencyService, IComponentInfoService componentInfoService, IGlobalInterrogationController interrogationController, IDesignerIndexService designerIndexService, IUIThreadInvoker uiThreadInvoker, IAssetManager assetManager)
        {
            mDependencyService = dependencyService;
            mComponentInfoService = componentInfoService;
            mInterrogationController = interrogationController;
            mDesignerIndexService = designerIndexService;
            mUiThreadInvoker = uiThreadInvoker;
            mAssetManager = assetManager;
        }

        public DependencyStartupToken StartDependencies(IDesignComponent designComp)
        {
            if (designComp is null)
            {
                throw new ArgumentNullException(nameof(designComp));
            }
            #pragma warning disable CS0612
            List<ComponentIdentity> startedIds = new List<ComponentIdentity>();
            List<ComponentIdentity> openedIds = new List<ComponentIdentity>();
            IEnumerable<string> dependencies = mDependencyService.GetDependencies(designComp);
            foreach (string id in dependencies)
            {
                ComponentIdentity cid = new ComponentIdentity(id);
                // Only adapters are handled, and adapters that are project asset items are
                // skipped.
                if (mComponentInfoService.IsDesignComponentKind(cid, DesignComponentKind.Adapter) && !mAssetManager.IsProjectAssetItem(cid))
                {
                InterrogationStartType result =
     mInterrogationController.EnsureInterrogating(cid, false, out var dummyContext);
                    // Results other than OpenedAndStarted and Started, including StartedAndFailed,
                    // go in neither list, so finalizing leaves those adapters untouched.
                    switch (result)
                    {
                        case InterrogationStartType.OpenedAndStarted:
                            openedIds.Add(cid);
                            break;
                        case InterrogationStartType.Started:
                            #pragma warning disable CS0612
                            startedIds.Add(cid);
                            break;
                        case InterrogationStartType.StartedAndFailed:
                            break;
                    }
                }
            }
            #pragma warning restore CS0612
            return new DependencyStartupToken(openedIds, startedIds);
        }

        public void FinalizeDependencies(DependencyStartupToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            // The cleanup runs on the UI thread, where designers are closed.
            mUiThreadInvoker.Invoke(() => InternalFinalizeDependencies(token));
        }

        /// <summary>
        /// Stops components (Started) and closes components (Opened). Only components who's component type is Adapter are affected.
        /// </summary>
		protected internal void InternalFinalizeDependencies(DependencyStartupToken token)
        {
            // Started ids have their interrogation stopped. Opened ids are handled only by closing
            // their designer, with no separate stop call.
            foreach (ComponentIdentity id in token.StartedIds)
            {
                mInterrogationController.StopInterrogation(id);
            }
            foreach (ComponentIdentity id in token.OpenedIds)
            {
                string strId = id.ToString();
                // The designer may already be closed; only an open one is closed.
                if (mDesignerIndexService.IsDesignerOpen(strId))
                {
                    mDesignerIndexService.CloseDesigner(strId);
                }
            }
        }
    }
    /// <summary>
    /// Record of one StartDependencies call. Null lists become empty ones, so finalizing can
    /// iterate without null checks.
    /// </summary>
    public class DependencyStartupToken
    {
        public IEnumerable<ComponentIdentity> OpenedIds { get; }
        public IEnumerable<ComponentIdentity> StartedIds { get; }

        public DependencyStartupToken(IEnumerable<ComponentIdentity> openedIds, IEnumerable<ComponentIdentity> startedIds)
        {
            OpenedIds = openedIds ?? new List<ComponentIdentity>();
            StartedIds = startedIds ?? new List<ComponentIdentity>();
        }
    }
}
