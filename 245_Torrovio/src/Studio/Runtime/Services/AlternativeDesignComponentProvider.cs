/*
 * Supplies runtime components for adapter design components while a test is running, starting
 * interrogation of each adapter on demand. Contains answers whether an id maps to a workspace file
 * that is not a project asset. TryGet filters by test status and component kind, and by running
 * state when the run config says applications are not started. It records each adapter once in
 * mAdapterInfos, subscribes to its Stopped event, and ensures interrogation before looking the
 * component up in the component dictionary. An adapter marked stopped, by its event or by a failed
 * start, skips interrogation from then on. Dispose unhooks every handler and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Services;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using Torrovio.Runtime.Core;
using Torrovio.RaltaRix.Design;
using Torrovio.Runtime.Core.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IAlternativeDesignComponentProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class AlternativeDesignComponentProvider : IAlternativeDesignComponentProvider
    {
        /// <summary>
        /// One entry per adapter unique id. Entries are added only in TryGet and removed only by
        /// Dispose, and Adapter_Stopped relies on there being exactly one match.
        /// </summary>
        private readonly List<AdapterInfo> mAdapterInfos = new List<AdapterInfo>();
        /// <summary>
        /// Makes Dispose run its cleanup once; later calls return at once.
        /// </summary>
        private bool mDisposing;

        private readonly IComponentDictionaryService mCompDictionaryService;
        private readonly IGlobalInterrogationController mInterrogationStarter;
        private readonly IComponentInfoService mCompInfoService;
        private readonly IRuntimeService mRuntimeService;
        private readonly ITestStatusService mTestStatusService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAssetManager mAssetManager;

        public AlternativeDesignComponentProvider(IComponentDictionaryService compDictionaryService, IGlobalInterrogationController interrogationStarter, IComponentInfoService compInfoService, IRuntimeService runtimeService, ITestStatusService testStatusService, IWorkspaceIndexService workspaceIndexService, IAssetManager assetManager)
        {
            mCompDictionaryService = compDictionaryService;
            mInterrogationStarter = interrogationStarter;
            mCompInfoService = compInfoService;
            mRuntimeService = runtimeService;
            mTestStatusService = testStatusService;
            mWorkspaceIndexService = workspaceIndexService;
            mAssetManager = assetManager;
        }

        public bool Contains(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            // The lookup uses the id's string form. An id with no indexed file is not contained.
            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(designCompId.ToString());

            if (fileInfo is null)
            {
                return false;
            }

            // Workspace files that are project asset items are excluded, so only non-asset files
            // count.
            return !mAssetManager.IsProjectAssetItem(fileInfo.Path);
        }

        public bool TryGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException(nameof(uniqueId));
            }

            comp = null;

            // Outside a test run nothing is supplied and comp stays null.
            if (mTestStatusService.GetStatus() == TestStatus.NotTesting)
            {
                return false;
            }

            IDesignComponent designComponent = mCompInfoService.GetDesignComponent(uniqueId);
            if (!mCompInfoService.IsDesignComponentKind(designComponent, DesignComponentKind.Adapter))
            {
                return false;
            }

            IDIContainer runtimeContainer = mRuntimeService.RuntimeContainer;
            if (runtimeContainer == null)
            {
                throw new ApplicationException("Runtime container cannot be null.");
            }

            // A missing service or configuration skips the start-applications checks below
            // entirely.
            TestRunConfig config = runtimeContainer.GetService<ITestRunConfigService>(false)?.Configuration;
            // When applications are not started for this run, only a running adapter instance can
            // be supplied. Type info and non-running adapters return false.
            if (config != null && !config.StartApplications)
            {
                if (mCompInfoService.IsTypeInfo(designComponent))
                {
                    return false;
                }
                if (!designComponent.IsRunning)
                {
                    return false;
                }
            }

            // The cache key and the interrogation use the id derived from the design component.
            // The dictionary lookup below still uses the caller's uniqueId.
            ComponentIdentity designCompId = mCompInfoService.GetUniqueId(designComponent);

            // SingleOrDefault would throw on duplicates; the add branch below keeps one entry per
            // id.
            AdapterInfo info = mAdapterInfos.SingleOrDefault(i => i.Adapter.UniqueId == designCompId);
            if (info == null)
            {
                info = new AdapterInfo
                {
                    Adapter = designComponent
                };
                mAdapterInfos.Add(info);
                designComponent.Stopped += Adapter_Stopped;
            }

            // Interrogation is attempted only while the adapter is not marked stopped. A
            // StartedAndFailed result marks it stopped and fails this call, so later calls go
            // straight to the dictionary lookup.
            if (!info.Stopped && mInterrogationStarter.EnsureInterrogating(designCompId, false, out var dummyContext) == InterrogationStartType.StartedAndFailed)
            {
                info.Stopped = true;
                return false;
            }

            return mCompDictionaryService.TryGet(uniqueId, out comp);
        }

        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            mDisposing = true;

            // Handlers are detached before the list is cleared, so adapters stopping later no
            // longer reach Adapter_Stopped.
            mAdapterInfos.ForEach(i => i.Adapter.Stopped -= Adapter_Stopped);

            mAdapterInfos.Clear();
        }

        private void Adapter_Stopped(object sender, EventArgs e)
        {
            IDesignComponent comp = (IDesignComponent)sender;
            // Single throws if the sender has no entry here, which holds for any adapter
            // registered through TryGet until Dispose.
            AdapterInfo info = mAdapterInfos.Single(i => i.Adapter.UniqueId == comp.UniqueId);
            info.Stopped = true;
        }

        private class AdapterInfo
        {
            public IDesignComponent Adapter { get; set; }

            public bool Stopped { get; set; }
        }
    }
}
