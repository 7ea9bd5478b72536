/*
 * Builds a fresh dependency-injection container for one runtime, fills it with the studio's shared
 * services and that runtime's own services, and returns it ready for use. Each call creates its
 * own logger, then takes one of three paths: a context runtime loads remote services, a packaged
 * child runtime takes its execution and start-my-day services from its parent, and a plain
 * workspace runtime shares the studio's project content. Whether a parent runtime is given decides
 * how the child-runtime manager is supplied and whether the container is recorded in the runtime
 * container dictionary. Registrations must all precede the loader pass and ResolveDependencies at
 * the end.
 */
using System;
using System.ComponentModel.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Contexts;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Shared;
using RaltaRix;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Automation;
using RaltaRix.Services;
using RaltaRix.Updater;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Registered as one shared instance in the design and studio containers, so every runtime
    /// container built here draws on the same set of studio services held in the fields below.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IStudioRuntimeContainerFactory), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class StudioRuntimeContainerFactory : IStudioRuntimeContainerFactory
    {
        /// <summary>
        /// Studio-side services captured once at construction; most are handed to each new runtime
        /// container as-is, so all runtimes share these instances.
        /// </summary>
        private readonly IDIContainer mStudioContainer;
        private readonly IRuntimeService mRuntimeService;
        private readonly IDIContainerFactory mContainerFactory;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IContainerLoader mContainerLoader;
        private readonly IMessageService mMessageService;
        private readonly IProjectContentService mProjectContentService;
        private readonly IRuntimePackageFactory mRuntimePackageFactory;
        private readonly IScopedMemberService mScopedMemberService;
        private readonly IAgileDesktopController mAgileDesktopController;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly Torrovio.RaltaRix.Services.IRecordingPlaceholderResolver mRecordingPlaceholderResolver;
        private readonly IPlaceholderMemberService mPlaceholderMemberService;
        private readonly IRemoteServiceLoader mRemoteServiceLoader;
        private readonly IProjectSettingsService mProjectSettingsService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IDriverEventServiceEx mDriverEventServiceEx;
        private readonly IRuntimeContainerDictionary mRuntimeContainerDictionary;
        private readonly ITestStatusService mTestStatusService;
        private readonly IRuntimeStatusService mRuntimeStatusService;
        private readonly IAssistedSignOnDesignComponentResolver mAsoDesignComponentResolver;
        private readonly IScriptAssemblyProvider mScriptAssemblyProvider;
        private readonly IClonedInstanceBroker mClonedInstanceBroker;
        private readonly IInMemoryAssemblyRegistrationService mInMemoryAssemblyRegistrationService;
        private readonly IDisabledAssemblyService mDisabledAssemblyService;
        private readonly IReplayService mReplayService;
        private readonly IAIRegistrationService mAIRegistrationService;
        private readonly IChildRuntimeManager mChildRuntimeManager;
        private readonly Torrovio.RaltaRix.Services.IPlaybackStatusService mPlaybackStatusService;
        #region ctor

        public StudioRuntimeContainerFactory(IDIContainer studioContainer, IRuntimeService runtimeService, IDIContainerFactory containerFactory,
            IWorkspaceIndexService workspaceIndexService, IContainerLoader containerLoader, IMessageService messageService,
            IProjectContentService projectContentService, IRemoteServiceLoader remoteServiceLoader,
            IProjectSettingsService projectSettingsService, IProcessingIndicator processingIndicator, IDriverEventServiceEx driverEventServiceEx, IRuntimeContainerDictionary runtimeContainerDictionary,
            ITestStatusService testStatusService, IRuntimeStatusService runtimeStatusService, IAssistedSignOnDesignComponentResolver asoDesignComponentResolver, IScriptAssemblyProvider scriptAssemblyProvider,
            IClonedInstanceBroker clonedInstanceBroker, IInMemoryAssemblyRegistrationService inMemoryAssemblyRegistrationService, IDisabledAssemblyService disabledAssemblyService, IReplayService replayService, IAIRegistrationService aIRegistrationService, IChildRuntimeManager childRuntimeManager,
           IRuntimePackageFactory runtimePackageFactory, IScopedMemberService scopedMemberService, Torrovio.RaltaRix.Services.IPlaybackStatusService playbackStatusService, IAgileDesktopController agileDesktopController, IDesignerIndexService designerIndexService, Torrovio.RaltaRix.Services.IRecordingPlaceholderResolver recordingPlaceholderResolver, IPlaceholderMemberService placeholderMemberService)
        {
            this.mStudioContainer = studioContainer;
            this.mRuntimeService = runtimeService;
            this.mContainerFactory = containerFactory;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mContainerLoader = containerLoader;
            this.mMessageService = messageService;
            this.mProjectContentService = projectContentService;
            this.mRemoteServiceLoader = remoteServiceLoader;
            this.mProjectSettingsService = projectSettingsService;
            this.mProcessingIndicator = processingIndicator;
            this.mDriverEventServiceEx = driverEventServiceEx;
            this.mRuntimeContainerDictionary = runtimeContainerDictionary;
            this.mTestStatusService = testStatusService;
            this.mRuntimeStatusService = runtimeStatusService;
            this.mAsoDesignComponentResolver = asoDesignComponentResolver;
            this.mScriptAssemblyProvider = scriptAssemblyProvider;
            this.mClonedInstanceBroker = clonedInstanceBroker;
            this.mInMemoryAssemblyRegistrationService = inMemoryAssemblyRegistrationService;
            this.mDisabledAssemblyService = disabledAssemblyService;
            this.mReplayService = replayService;
            this.mAIRegistrationService = aIRegistrationService;
            this.mChildRuntimeManager = childRuntimeManager;
            this.mRuntimePackageFactory = runtimePackageFactory;
            this.mScopedMemberService = scopedMemberService;
            this.mPlaybackStatusService = playbackStatusService;
            this.mAgileDesktopController = agileDesktopController;
            this.mDesignerIndexService = designerIndexService;
            this.mRecordingPlaceholderResolver = recordingPlaceholderResolver;
            this.mPlaceholderMemberService = placeholderMemberService;
        }
        #endregion

        /// <summary>
        /// The container is built in a fixed order: logging and core services, then path-specific
        /// services, then the shared studio services, then the child-runtime manager, then
        /// remoting, messaging, dialogs and AI registrations, then the loader pass, and last
        /// dependency resolution. startupIdResolver may be null only when isContext is true.
        /// </summary>
        public IDIContainer CreateContainer(string contextId, IStartupIdResolver startupIdResolver,
            bool isContext, IRuntime parentRuntime = null, IRuntimePackage runtimePackage = null)
        {
            // A new runtime logger is created on every call; the logger service it hands back
            // through the out parameter is registered next to it so both resolve to this call's
            // pair.
            var groupLog = mStudioContainer.GetInstance<ILoggerFactory>();
            var logger = groupLog.CreateLog("RuntimeLog", "TorrovioRuntimeConfig.xml", "Runtime", true, "TorrovioRobotRuntime", false, out var loggerService);
            // Wraps a new System.ComponentModel.Design.ServiceContainer, so the runtime container
            // starts empty and does not inherit the studio's registrations.
            var container = mContainerFactory.CreateContainer(new ServiceContainer());
            container.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
            container.RegisterCoreServices();
            container.AddSingleton<ILogger>(() => logger);
            container.AddSingleton<ILoggerService>(() => loggerService);
            // Services loader
            if (isContext)
            {
                // Context runtimes get remote services instead of project settings, a startup id
                // resolver, the package factory or the runtime status service; none of the
                // else-branch registrations are made for them.
                mRemoteServiceLoader.LoadRemoteServices(container);
            }
            else
            {
                if (startupIdResolver == null)
                    throw new ArgumentNullException(nameof(startupIdResolver));

                // Project settings are initialized on every non-context creation, before the
                // settings service is shared with the new container.
                mProjectSettingsService.Initialize();

                // A runtime package marks a child runtime built from a package; this branch reads
                // from parentRuntime, so a package is expected to come together with a parent
                // runtime.
                if (runtimePackage != null)
                {
                    container.AddSingleton(() => runtimePackage);     
                    // Project content for a packaged runtime comes from
                    // RuntimeProjectContentService, built by the container, instead of the
                    // studio's project content service used in the else branch.
                    container.AddSingleton<IProjectContentService, RuntimeProjectContentService>(); 	
                    // The execution tracker and both start-my-day services are fetched from the
                    // parent now and wrapped in factories, so the child resolves the parent's
                    // instances rather than new ones.
                    IExecutionTracker anExecutionTracker = parentRuntime.GetInstance<IExecutionTracker>();
                    container.AddSingleton<IExecutionTracker>(() => { return anExecutionTracker; });
                    IStartMyDayService aStartMyDayRecordingService = parentRuntime.GetInstance<IStartMyDayService>();
                    container.AddSingleton<IStartMyDayService>(() => {return aStartMyDayRecordingService; });
                    IStartMyDayControlService aStartMyDayControlService = parentRuntime.GetInstance<IStartMyDayControlService>();
                    container.AddSingleton<IStartMyDayControlService>(() => {return aStartMyDayControlService; });
                    container.AddSingleton<IResourceHelper, ResourceHelper>();
                }
                else
                {
                    container.AddSingleton(() => mProjectContentService);
                    // the components of the workspace's automations, as the studio's own provider finds them
                    container.AddSingleton(() => mStudioContainer.GetInstance<IAlternativeDesignComponentProvider>());
                }

                container.AddSingleton(() => mRuntimePackageFactory);
                container.AddSingleton(() => mProjectSettingsService);
                container.AddSingleton(() => startupIdResolver);
                container.AddSingleton(() => mRuntimeStatusService);
            }

            container.AddSingleton(() => mWorkspaceIndexService);

            // The runtime service is registered under three interfaces by casting; each cast
            // assumes the runtime service implements that interface, and an InvalidCastException
            // follows when the factory runs if it does not.
            container.AddSingleton<IWindowManagementService>(() => (IWindowManagementService)mRuntimeService);
            container.AddSingleton<IUIThreadInvoker>(() => (IUIThreadInvoker)mRuntimeService);
            container.AddSingleton<IRuntimeTerminationService>(() => (IRuntimeTerminationService)mRuntimeService);

            container.AddSingleton(() => mProcessingIndicator);
            container.AddSingleton(() => mDriverEventServiceEx);
            container.AddSingleton(() => mTestStatusService);
            container.AddSingleton(() => mAsoDesignComponentResolver);
            container.AddSingleton(() => mScriptAssemblyProvider);
            // The cloned-instance broker is registered under the automation runtime's alternative
            // broker interface, not under IClonedInstanceBroker.
            container.AddSingleton(() => (global::RaltaRix.Automation.Runtime.IAlternativeClonedInstanceBroker)mClonedInstanceBroker);
            container.AddSingleton(() => mInMemoryAssemblyRegistrationService);
            container.AddSingleton(() => mDisabledAssemblyService);
            container.AddSingleton(() => mReplayService);
            container.AddSingleton(() => mAIRegistrationService);
            container.AddSingleton(() => mAgileDesktopController);
            container.AddSingleton(() => mDesignerIndexService);
            container.AddSingleton(() => mPlaceholderMemberService);
            container.AddSingleton(() => mRecordingPlaceholderResolver);


            // A null parent means a top-level runtime: it receives the studio's own child-runtime
            // manager and scoped member service. A child runtime gets no scoped member service
            // from this method.
            if (parentRuntime == null)
            {
                container.AddSingleton(() => 
                {
                    // The manager is initialized with the studio's child package provider each
                    // time this factory runs.
                    mChildRuntimeManager.Initialize(mStudioContainer.GetInstance<IChildPackageProvider>());
                    return mChildRuntimeManager;
                });

                container.AddSingleton<IScopedMemberService>(() => mScopedMemberService);
            }
            else
            {
                container.AddSingleton(() =>
                {
                    // A child runtime takes its manager from the studio container but initializes
                    // it with the package provider resolved from the new container, which this
                    // lambda captures.
                    IChildRuntimeManager retVal = mStudioContainer.GetInstance<IChildRuntimeManager>();
                    retVal.Initialize(container.GetInstance<IChildPackageProvider>());
                    return retVal;
                });
            }

            container.AddSingleton(() => mPlaybackStatusService);

            // The remoting registration service is resolved from the new container itself and
            // given that container, so it can act on the registrations made up to this point.
            var remotingRegistrationService = container.GetInstance<IRemotingRegistrationService>();
            remotingRegistrationService.RegisterServices(container);

            // Only the type of the studio's message service is reused; the container is given that
            // implementation type for both message interfaces instead of the studio's instance.
            var messageServiceType = mMessageService.GetType();
            container.AddSingleton(typeof(IMessageService), messageServiceType);
            container.AddSingleton(typeof(ILegacyMessageService), messageServiceType);

            // Screen helper and dialog services are transient, so each resolution gets a new
            // instance.
            container.AddTransient<IScreenHelperService, ScreenHelperService>();
            container.AddTransient<IDialogService, Torrovio.Core.UI.Services.DialogService>();

            // This resolves the AI registration service registered above under
            // IAIRegistrationService, which then adds its services to the same container.
            var registerAiService = container.GetInstance<IAIRegistrationService>();
            registerAiService.RegisterServices(container);

            // The loader adds services marked for runtime containers only after every explicit
            // registration, taking the studio container as a further argument.
            mContainerLoader.LoadContainerServices(container, Torrovio.RaltaRix.SupportedContainers.Runtime, mStudioContainer);

            // Dependencies are resolved only once all registrations, including the loader's, are
            // in place.
            container.ResolveDependencies();

            if (parentRuntime == null)
            {
                // Only top-level runtime containers are recorded under their context id; child
                // containers are returned without being added.
                mRuntimeContainerDictionary.Add(container, contextId);
            }

            return container;
        }
    }
}
