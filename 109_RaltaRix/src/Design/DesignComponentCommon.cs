using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Torrovio.Core.Shared;
using Torrovio.Interop;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Security;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Runtime;
using Torrovio.Interop.Services;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#region RaltaRix.Design.DesignComponentCommon

namespace RaltaRix.Design
{
	/// <summary>
	/// Per-owner helper behind a design component. It keeps each child component's identity, scope
	/// and sensitivity, registers itself as the owner's extender and service hub, runs the Start
	/// and Stop lifecycle, and gathers errors raised while saved components are loaded. Almost
	/// everything goes through the owner's site, so an unsited owner gets only the fallbacks.
	/// </summary>
	public class DesignComponentCommon : IExtenderProvider, IExtenderProviderService, IExtenderListService, IServiceContainer, IServiceProvider, ITargetEnvironmentService
	{
        const string ERROR_LOAD_ASSEMBLY_FMT ="Could not load '{0}' assembly.";
        const string ERROR_LOAD_TYPE_FMT     ="Could not load type '{0}'.";
        const string ASSEMBLY_RUNTIME_CORE   = "RaltaRix.Runtime.Core";
        const string ASSEMBLY_AUTOMATION     = "RaltaRix.Automation";
        const string TYPE_RUNTIME_COMPONENT_INDEX_SERVICE = "RaltaRix.Runtime.RuntimeComponentIndexService";

        const string TYPE_ICLONED_INSTANCE_BROKER = "RaltaRix.Automation.IClonedInstanceBroker";
        const string TYPE_RUNTIME_CLONED_INSTANCE_BROKER = "RaltaRix.Runtime.ClonedInstanceBroker";

        const string ERROR_TYPE_EXCEPTION = "Exception";
        const string ERROR_TYPE_INVALID_ID = "Invalid ID";
        const string ERROR_TYPE_INVALID_TYPE = "Invalid Type";
        const string ERROR_TYPE_INVALID_MEMBER = "Invalid Member";

        #region Protected Members
        protected IDesignerHost mDesignerHost;
        protected System.ComponentModel.Design.IComponentChangeService mCompChangeService;
        protected RaltaRix.Serialization.IComponentInfo mComponentInfo;
        protected IDesignComponent mOwnerComponent;
        protected string mName;
        protected ConnectableScope mScope;
        protected bool mSensitive;
		protected bool mBeforeStartCalled;
		protected SafeDictionary<ComponentIdentity, ConnectableScope> mScopeFromComp;

        protected Dictionary<IComponent, ComponentIdentity> mIdFromComp;
        protected Dictionary<IComponent, bool> mSensitiveFromComp;
        Dictionary<ComponentIdentity, List<ComponentError>> mComponentErrors;

        protected IReferenceService mReferenceService;
        protected ITypeResolutionService mTypeResolutionService;
        private IDesignComponentResources mDesignComponentResources;

        private bool mIsRunning;
        private bool mIsStarted;
        protected string mFullPath;
        protected string mFileName;
        protected string mRelativePath;
        private string mCodeDomData;
        private bool mNameProvidersAdd;
        private bool mDisposed;
        #endregion

        #region Public members
        protected string mContext = "_defaultContext";
        protected NameValueCollection mComponentReferences;
        protected bool mCatchComponentResolutionErrors = true;
        #endregion

        protected bool mStartOnProjectStart = true;
        protected ArrayList mExtenderProviders;
        private ArrayList mExtenderProviderTypes;

        System.Threading.ReaderWriterLock mCompIdLock;
        private object mLockObject = new object ();

        #region Ctor / Dispose

        public DesignComponentCommon(IDesignComponent owner)
        {
            mOwnerComponent = owner;

            mScopeFromComp = new SafeDictionary<ComponentIdentity, ConnectableScope>(10);
            mIdFromComp = new Dictionary<IComponent, ComponentIdentity>(10);
            mSensitiveFromComp = new Dictionary<IComponent, bool>(10);
            mComponentErrors = new Dictionary<ComponentIdentity, List<ComponentError>>();
            mCompIdLock = new System.Threading.ReaderWriterLock();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    // Teardown runs under a lock and only once. mDisposed is set even when
                    // disposing is false.
                    lock (mLockObject)
                    {
                        // Unsubscribe from events.
                        if (mCompChangeService != null)
                        {
                            mCompChangeService.ComponentAdding -= new ComponentEventHandler(mCompChangeService_ComponentAdding);
                            mCompChangeService.ComponentAdded -= new ComponentEventHandler(mCompChangeService_ComponentAdded);
                            mCompChangeService = null;
                        }
                        // Clean up resources.
                        if (mReferenceService != null)
                        {
                            if (mReferenceService is IDisposable)
                            {
                                ((IDisposable)mReferenceService).Dispose();
                                mReferenceService = null;
                            }
                        }
                        if (mDesignComponentResources != null)
                        {
                            mDesignComponentResources.Dispose();
                            mDesignComponentResources = null;
                        }

                        if (mNameProvidersAdd)
                        {
                            mNameProvidersAdd = false;
                            if (mOwnerComponent?.Site != null)
                            {
                                ExtenderProviderHelper.RemoveNameProviders(mOwnerComponent.Site);
                            }
                        }

                        // The services are removed before mOwnerComponent is cleared, because
                        // ServiceContainer is reached through the owner's site. The same holds for
                        // the name providers above.
                        if (this.ServiceContainer != null)
                        {
                            this.ServiceContainer.RemoveService(typeof(RaltaRix.Services.ITargetEnvironmentService));
                            this.ServiceContainer.RemoveService(typeof(Torrovio.Interop.Services.IScoutRemotingService));
                        }

                        mOwnerComponent = null;
                        mScopeFromComp = null;
                        mIdFromComp = null;
                        mTypeResolutionService = null;
                        mExtenderProviders = null;
                        mExtenderProviderTypes = null;
                        mComponentInfo = null;
                        // After this the error methods and the scope and id maps cannot be used.
                        mComponentErrors.Clear();
                        mComponentErrors = null;
                    }
                }

                mDisposed = true;
            }
        }
        #endregion

        #region Public Properties
		/// <summary>
		/// Retrieves the service from the 'correct' container.  
		/// If the enclosing object is sited, we return the container service.
		/// If the enclosing object is not sited, we return null.
		/// 
		/// This ensures we are only retrieving the reference to one single container.
		/// </summary>
		public IServiceContainer ServiceContainer
		{
			get
			{
				// The owner is read once into a local so the null check and the site read see the
				// same reference.
				var ownerComp = mOwnerComponent;
				if (ownerComp == null)
				{
					return null;
				}

				var ownerSite = ownerComp.Site;
				if (ownerSite == null)
				{
					return null;
				}

				return ownerSite.GetService<IServiceContainer>(false);
			}
		}
        #endregion

        #region IComponentChangeService implementation
        private void mCompChangeService_ComponentAdding(object sender, ComponentEventArgs e)
        {
            // While the designer is loading, ids come from the saved data, so none is generated
            // here.
            if (!mDesignerHost.Loading)
            {
                SetId(e.Component, ComponentIdentity.Generate(e.Component));
            }
        }

        private void mCompChangeService_ComponentAdded(object sender, ComponentEventArgs e)
        {
            if (e.Component == null) return;
            // Any component still without an id after it is added gets one through the root
            // component. That path uses ForceSetId, which bypasses the paste and host checks in
            // SetId.
            ComponentIdentity id = ExtendedProperty.GetId(e.Component);
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                // The added component must be sited.
                IDesignerHost host = (IDesignerHost)e.Component.Site.GetService<IDesignerHost>(true);
                IDesignComponent owner = (IDesignComponent)host.RootComponent;
                owner.ForceSetId(e.Component, ComponentIdentity.Generate(e.Component));
            }
        }
        #endregion

        #region Public properties
        private bool ValidateRequiredAssemblies()
        {
            List<string> missingAssemblies = new List<string>();

            // get required assembles and attempt to Load them
            foreach (RequiredAssemblyAttribute reqAsm in mOwnerComponent.GetType().GetCustomAttributes(typeof(RequiredAssemblyAttribute), true))
            {
                try
                {
                    // AssemblyName is passed to LoadFrom, which treats it as a file path.
                    System.Reflection.Assembly.LoadFrom(reqAsm.AssemblyName);
                }
                catch (Exception err)
                {
                    missingAssemblies.Add(reqAsm.AssemblyName);
                    Diagnostic.PublishException(err);
                }
            }

            // With no RequiredAssemblyAttribute on the owner, validation passes.
            if (missingAssemblies.Count == 0)
            {
                return true;
            }

            // missing assemblies
            string msg = string.Format("Could not start Design Component: '{0}'. \r\n", mOwnerComponent.Site.Name);
            msg += "The following assemblies could not be loaded: \r\n\r\n";
            foreach (string missingAsm in missingAssemblies)
            {
                msg += string.Format("{0}\r\n\r\n", missingAsm);
            }

            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return false;
        }

#region Settings Properties
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public RaltaRix.Serialization.IComponentInfo ComponentInfo
        {
            get { return mComponentInfo; }
            set { mComponentInfo = value; }
        }

        [Browsable(false)]
        public bool StartOnProjectStart
        {
            get { return mStartOnProjectStart; }
            set { mStartOnProjectStart = value; }
        }

        public bool CatchComponentResolutionErrors
        {
            get { return mCatchComponentResolutionErrors; }
            set { mCatchComponentResolutionErrors = value; }
        }
#endregion

#region Other public properties
        public string Name
        {
            get
            {
                // When the owner is unsited, the value last assigned through the setter is
                // returned.
                if (mOwnerComponent.Site != null)
                {
                    return mOwnerComponent.Site.Name;
                }
                else
                {
                    return mName;
                }
            }
            set
            {
                if (mOwnerComponent.Site != null)
                {
                    mOwnerComponent.Site.Name = value;
                }
                // Always cached, so the name survives the owner losing its site.
                mName = value;
            }
        }

        public string FullName
        {
            get
            {
                // Outside design mode the owner's own Name is used. In design mode the site name
                // is used, which needs a sited owner.
                if (!mOwnerComponent.InDesign)
                {
                    return mOwnerComponent.Name;
                }
                else
                {
                    return mOwnerComponent.Site.Name;
                }
            }
        }

        public ComponentIdentity Id
        {
            get
            {
                // Get the unique ComponentId.  If we don't have one, then generate a new unique ID and set it.
                ComponentIdentity id = GetId(mOwnerComponent);
                // A missing owner id is generated and stored on first read.
                if (ComponentIdentity.IsNullOrEmpty(id))
                {
                    id = ComponentIdentity.Generate(mOwnerComponent);
                    SetId(mOwnerComponent, id);
                }
                // The value is read back instead of returning the generated one. At design time
                // SetId can be a no-op (no host, or pasting), and the result then stays empty.
                return GetId(mOwnerComponent);
            }
            set
            {
                ForceSetId(mOwnerComponent, value);
            }
        }

        public ComponentIdentity UniqueId
        {
            get
            {
                ComponentIdentity rootId = Id;
                // Turns a null Id into ComponentIdentity.Empty, so callers never get null.
                if (rootId == null)
                {
                    return ComponentIdentity.Empty;
                }

                return rootId;
            }
        }

        public string Context
        {
            get { return mContext; }
            set { mContext = value; }
        }

        public ConnectableScope Scope
        {
            get { return mScope; }
            set { mScope = value; }
        }

        public bool Sensitive
        {
            get { return mSensitive; }
            set { mSensitive = value; }
        }

        public bool InDesign
        {
            get
            {
                if (mOwnerComponent == null || mOwnerComponent.Site == null)
                {
                    return false;
                }
                else
                {
                    return mOwnerComponent.Site.DesignMode;
                }
            }
        }

        public bool DesignTime
        {
            get
            {
                if (InDesign)
                {
                    return true;
                }

                return false;
            }
        }

        public IAssemblyReferences AssemblyReferences 
        {
            get 
            {
                // Without ComponentInfo, a new empty collection is returned on every read, so
                // nothing added to it is kept. The same applies to the three properties below.
                if (mComponentInfo == null)
                {
                    return new AssemblyReferenceCollection(ServiceContainer);
                }

                return mComponentInfo.AssemblyReferences;
            }
        }

        public IDynamicAssemblyReferences DynamicAssemblyReferences
        {
            get
            {
                if (mComponentInfo == null)
                {
                    return new DynamicAssemblyReferenceCollection(ServiceContainer);
                }

                return mComponentInfo.DynamicAssemblyReferences;
            }
        }

        public IFileReferences FileReferences
        {
            get
            {
                if (mComponentInfo == null)
                {
                    return new FileReferenceCollection();
                }

                return mComponentInfo.FileReferences;
            }
        }

        public IFileReferences BuildReferences
        {
            get
            {
                if (mComponentInfo == null)
                {
                    return new FileReferenceCollection();
                }

                return mComponentInfo.BuildReferences;
            }
        }

        public string CodeDomData
        {
            get { return mCodeDomData; }
            set
            {
                // Incoming data is decompressed before it is stored. Null and empty are stored as
                // given.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Compressor.DecompressFromXmlString(value);
                }
                mCodeDomData = value;
            }
        }

#endregion
#endregion

        #region Public methods

#region IDesignComponentCommon members
        /// <summary>
        /// Called by the owner (parent) component of this common class.  When the owner is sited, this registers
        /// the extender services, name providers, references and required services; otherwise an empty component
        /// info is created.
        /// </summary>
        public void Initialize()
        {
            // Without a site nothing is registered, and only an empty ComponentInfo is created.
            if (mOwnerComponent != null && mOwnerComponent.Site != null)
            {
                mReferenceService = new ReferenceService(mOwnerComponent.Site.Container);
                // The existing registrations are removed first, because
                // ServiceContainer.AddService throws when a service type is already present. This
                // instance then replaces any earlier provider.
                ServiceContainer.RemoveService(typeof(IExtenderProviderService));
                ServiceContainer.RemoveService(typeof(IExtenderListService));
                ServiceContainer.AddService(typeof(IExtenderProviderService), this);
                ServiceContainer.AddService(typeof(IExtenderListService), this);

                // get the extender provider service, this is/should always be present.
                IExtenderProviderService expService = mOwnerComponent.Site.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
                // The site is queried again after the registration above, and the owner itself is
                // registered as the extender provider.
                if (expService == null)
                {
                    throw new ServiceNotAvailableException(typeof(IExtenderProviderService));
                }
                else
                {
                    // Inform extender provider service to invoke this instance to CanExtend() on all the other components
                    // and 'extend' the ones that return true.
                    expService.AddExtenderProvider(mOwnerComponent);
                }

                ExtenderProviderHelper.AddNameProviders(mOwnerComponent.Site);
                mNameProvidersAdd = true;

                // A ComponentInfo that was set before Initialize is kept. The new one is built
                // only when none exists.
                if (mComponentInfo == null)
                {
                    AssemblyReferenceCollection asmReferences = new AssemblyReferenceCollection(mOwnerComponent.Site);
                    DynamicAssemblyReferenceCollection dynAsmReferences = new DynamicAssemblyReferenceCollection(mOwnerComponent.Site);
                    FileReferenceCollection fileReferences = new FileReferenceCollection(mOwnerComponent.Site);
                    FileReferenceCollection buildReferences = new FileReferenceCollection(mOwnerComponent.Site);
                    mComponentInfo = new ComponentInfo(asmReferences, dynAsmReferences, fileReferences, buildReferences, mOwnerComponent.Site);
                    mComponentInfo.Component = mOwnerComponent;
                }

                // add required services
                mTypeResolutionService = mOwnerComponent.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                // A type resolution service is required on a sited owner.
                if (mTypeResolutionService == null)
                {
                    throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
                }

                // --- begin Runtime load hack --- //

                // This invocation allows a 'hook' for populating the reference service from design time at runtime.
                this.InitializeRuntimeReferences();
                // --- end Runtime load hack --- //
            }
            else
            {
                mComponentInfo = new ComponentInfo();
            }

            // cache design-time services
            if (DesignTime && mOwnerComponent != null && mOwnerComponent.Site != null)
            {
                // The designer host is cached only at design time. Code that uses mDesignerHost
                // must therefore check DesignTime first.
                mDesignerHost = mOwnerComponent.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (mDesignerHost == null)
                {
                    throw new ServiceNotAvailableException(typeof(IDesignerHost));
                }
            }
        }

        /// <summary>
        /// Hook for populating design time reference references into the runtime.
        /// This method simply pre-loads the component RuntimeReference attribute
        /// assemblies.  Since we don't profess to resolve references
        /// for the runtime environment, this is more of a hack.
        /// </summary>
        public void InitializeRuntimeReferences()
        {
            // this should only be invoked outside of design mode
            if (EnvironmentProperties.DesignEnvironment)
            {
                // Runtime only. Build mode and unsited owners are skipped as well.
                return;
            }

            if (this.mOwnerComponent == null || this.mOwnerComponent.Site == null || ComponentSite.InBuildMode(this.mOwnerComponent))
                return;

            // check the type resolution service (should typically be in place by now, but we want to gracefully
            // return if we haven't yet gotten one)
            if (this.mTypeResolutionService == null)
            {
                this.mTypeResolutionService = this.mOwnerComponent.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                if (this.mTypeResolutionService == null)
                {
                    return;
                }
            }

            object[] attrs = this.mOwnerComponent.GetType().GetCustomAttributes(typeof(RaltaRix.Runtime.RuntimeReferenceAttribute), true);
            if (attrs == null || attrs.Length == 0)
            {
                return;
            }

            // iterate through each runtime attr and resolve
            foreach (RaltaRix.Runtime.RuntimeReferenceAttribute t in attrs)
            {
                AssemblyName assemblyName = new AssemblyName(t.Reference);
                // Preloading uses GetAssembly with throwOnError false. An assembly that cannot be
                // found is only traced and never stops the start.
                Assembly assembly = this.mTypeResolutionService.GetAssembly(assemblyName, false);
                if (assembly == null)
                {
                    // failed to resolve
                    Diagnostic.TraceError(TraceCategory.RUNTIME, string.Format("Failed to pre-load '{0}' design component reference: {1}", this.mOwnerComponent.Site.Name, t.Reference));
                }
            }
        }

        /// <summary>
        /// Giving a component a chance to do some startup
        /// </summary>
        public virtual void BeforeStart()
        {
            // call any methods to do prep work before entering a Start state
            mBeforeStartCalled = true;
        }

        /// <summary>
        /// Needs a sited owner, because ServiceContainer is null otherwise. Returns true at once
        /// when already running, so services and BeforeStart are not prepared twice.
        /// </summary>
        public bool Start()
        {
			if (IsRunning)
			    return true;

            // Every required assembly is checked before any service is added. On failure, one
            // message box lists all of them and the start fails.
            if (!ValidateRequiredAssemblies())
            {
                return false;
            }

            // ensure an invoker has been started
            if (SafeInvokeHelper.InvokeControl == null)
            {
                // start the invoke control via SafeInvokeHelper
                SafeInvokeHelper.CreateInvokeControl(false);
            }

            // ensure necessary services
            if (mTypeResolutionService == null)
            {
                // Each service is added only when the container lacks it, so instances already
                // registered by the host take precedence.
                mTypeResolutionService = ServiceContainer.GetService<ITypeResolutionService>(false);
                if (mTypeResolutionService == null)
                {
                    mTypeResolutionService = new TypeResolutionService(ServiceContainer);
                    ServiceContainer.AddService(typeof(ITypeResolutionService), mTypeResolutionService);
                    // One TypeResolutionService instance is registered under both resolution
                    // interfaces.
                    ServiceContainer.AddService(typeof(IExtendedTypeResolutionService), mTypeResolutionService);
                }
            }
            
            if (ServiceContainer.GetService<ITargetEnvironmentService>(false) == null)
            {
                ServiceContainer.AddService(typeof(ITargetEnvironmentService), this);
            }

            if (ServiceContainer.GetService<IScoutRemotingService>(false) == null)
            {
                ServiceContainer.AddService(typeof(IScoutRemotingService), ScoutRemotingService.Instance);
            }

            if (ServiceContainer.GetService<IPersistenceService>(false) == null)
            {
                ServiceContainer.AddService(typeof(IPersistenceService), new PersistenceService());
            }

            if (ServiceContainer.GetService<IDesignComponentReparentingService>(false) == null)
            {
                ServiceContainer.AddService(typeof(IDesignComponentReparentingService), new DesignComponentReparentingService(ServiceContainer));
            }

            // No designtime UI service has been registered
            if (ServiceContainer.GetService<IUIService>(false) == null)
            {
                object uiService = CreateUIService();
                // The fallback UIService also serves as INotificationService, but only when no UI
                // service was present and no notification service exists.
                ServiceContainer.AddService(typeof(IUIService), uiService);
                
                if (ServiceContainer.GetService<INotificationService>(false) == null)
                {
                    ServiceContainer.AddService(typeof(INotificationService), uiService);
                }
            }

            // Validate that BeforeStart has been Called; otherwise call it automagically before performing start.
            if (!mBeforeStartCalled)
            {
                // Ensure that comonent's BeforeStart is called to ready any needed assets
                mOwnerComponent.BeforeStart();

            }
            
            // call generic OnPerformStart find the right component and throw its perform
            bool result = OnPerformStart();

            // if successful set running == true, raise Started, and return true
            if (result)
            {
                // Running is set and Started is raised only when no PerformStart handler
                // cancelled.
                mIsRunning = true;
                if (Started != null)
                {
                    Started(mOwnerComponent, EventArgs.Empty);
                }
            }

            return result;
        }

        // Create a UIService in non-Design time mode: a method of its own, as its class names WPF's Window (Mono compiles Start without it)
        private static object CreateUIService() => new UIService(false);

        /// <summary>
        /// With no PerformStart handlers, the start succeeds and IsStarted stays false. IsStarted
        /// becomes true only when handlers exist. Handlers receive this common object as sender,
        /// whereas the other lifecycle events receive the owner.
        /// </summary>
        public virtual bool OnPerformStart()
        {
            CancelEventArgs args = new CancelEventArgs(false);
            if (PerformStart != null)
            {
                mIsStarted = true;
                PerformStart(this, args);
            }

            return (!args.Cancel);
        }

        /// <summary>
        /// Does not consult QueryStop.
        /// </summary>
        public virtual void Stop()
        {
            mIsRunning = false;
            mIsStarted = false;
            if (Stopped != null)
            {
                Stopped(mOwnerComponent, EventArgs.Empty);
            }
			// Cleared after Stopped is raised, so the next Start calls the owner's BeforeStart
			// again.
			mBeforeStartCalled = false;
        }

		public virtual void AfterStop()
        {

        }
        
        /// <summary>
        /// Any Starting handler that sets Cancel vetoes the start. With no handlers, the start is
        /// always allowed.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool QueryStart()
        {
            
            CancelEventArgs args = new CancelEventArgs(false);
            if (Starting != null)
            {
                Starting(mOwnerComponent, args);
            }

            return (!args.Cancel);
                }

        /// <summary>
        /// Same veto rule as QueryStart, for Stopping handlers.
        /// </summary>
        public virtual bool QueryStop()
        {
            CancelEventArgs args = new CancelEventArgs(false);
            if (Stopping != null)
            {
                Stopping(mOwnerComponent, args);
            }

            return (!args.Cancel);
        }

        public virtual void Terminate()
        {
            if (Terminated != null)
            {
                Terminated(mOwnerComponent, EventArgs.Empty);
            }
        }

        /// <summary>
        /// IsRunning returns true when the component is started and running.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsRunning
        {
            get { return mIsRunning; }
        }

        /// <summary>
        /// IsStarted returns true when the component is in start method
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsStarted
        {
            get { return mIsStarted; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsSuspended
        {
            get { return false; }
        }

        private bool mIsStartStoppable = true;

        public virtual bool IsStartStoppable
        {
            get { return mIsStartStoppable; }
            set { mIsStartStoppable = value; }
        }

        /// <summary>
        /// Get's component resources from designer resource service
        /// Called by implementing class
        /// </summary>
        public IDesignComponentResources GetResources(string name, bool createIfMissing)
        {
            // The first resources found are cached. Later calls return them regardless of name or
            // createIfMissing. An unsited owner or a missing bridge service gives null, and
            // nothing is cached.
            if (mOwnerComponent != null && mOwnerComponent.Site != null)
            {
                if (mDesignComponentResources != null)
                {
                    return mDesignComponentResources;
                }

                IResourceFactoryBridgeService resFactoryBridge = (IResourceFactoryBridgeService)mOwnerComponent.Site.GetService(typeof(IResourceFactoryBridgeService));

                if (resFactoryBridge != null)
                {
                    mDesignComponentResources = resFactoryBridge.GetResources(mOwnerComponent, name, createIfMissing);
                    return mDesignComponentResources;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns trueif the design component component is configred to start at runtime.  Components implement
        /// their own logic and override as needed.
        /// </summary>
        public bool ShouldStartAtRuntime()
        {
            return StartOnProjectStart;
        }
#endregion
#region Events
        public event CancelEventHandler Starting;

        public event CancelEventHandler PerformStart;

        public event EventHandler Started;

        public event CancelEventHandler Stopping;

        public event EventHandler Stopped;

        public event EventHandler Terminated;
#endregion
#region IReferenceService methods
        /// <summary>
        /// Given a referenc eobject, this methed returns the corresponding IComponent; otherwise null.
        /// In this base implementation, we simply delegate to our internal IReference service.
        /// </summary>
        public virtual IComponent GetComponent(object reference)
        {
            return mReferenceService.GetComponent(reference);
        }

        /// <summary>
        /// Given a reference object, returns the it's name if a reference to the object exists.... 
        /// In this base implementation we simply delegate to the internal reference service.  
        /// </summary>
        public virtual string GetName(object reference)
        {
            return mReferenceService.GetName(reference);
        }

        /// <summary>
        /// Given the name of a component, returns the object from the reference service; othewrise null. 
        /// In this base implementation we simply delegate to the internal reference service.  
        /// </summary>
        public virtual object GetReference(string name)
        {
            return mReferenceService.GetReference(name);
        }

        /// <summary>
        /// Returns an array of objects that are currently being tracked by the underlying reference service.
        /// </summary>
        public virtual object[] GetReferences()
        {
            return mReferenceService.GetReferences();
        }

        /// <summary>
        /// Returns an array of objects in the underlying reference service with a Type equal to or 
        /// inherited from the specified baseType.  
        /// </summary>
        public virtual object[] GetReferences(Type baseType)
        {
            return mReferenceService.GetReferences(baseType);
        }
#endregion
#region IExtenderProvider members
        /// <summary>
        /// Required by any class that desires to 'extend' sited components.  The IExtendedProviderService
        /// is asked to invoke this instances CanExtend(object) method for all components in the shared container.
        /// Therefore, any component that implements IExtender must have CanExtend return true or else it 
        /// does not get 'extended.'
        /// </summary>
        public bool CanExtend(object o)
        {
            // Design components are never extended. Every other IComponent is.
            IDesignComponent comp = o as IDesignComponent;
            if (comp != null)
            {
                return false;
            }

            if (o is IComponent)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
#endregion
#region IDesignComponent members
		/// <summary>
		/// Implementation of GetContext from IDesignComponent 
		/// - returns context as a string
		/// </summary>	
        public string GetContext(IComponent c)
        {
            // The same context is returned for every component.
            return mContext;
        }

        /// <summary>
        /// A read-only ScopeAttribute always decides. Otherwise the scope recorded under the unique
        /// id is returned. Anything unrecorded, unidentified, or asked for after disposal is
        /// Global.
        /// </summary>
        public ConnectableScope GetScope(IComponent c)
        {
            // get component to retrieve scope for, throw error if invalid
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // check for readonly attribute on component
            ScopeAttribute scopeAttr = HierarchyHelper.GetSingleAttribute(c.GetType(), typeof(ScopeAttribute), true) as ScopeAttribute;
            if (scopeAttr != null)
            {
                if (scopeAttr.IsReadOnly)
                {
                    return scopeAttr.DefaultScope;
                }
            }

            // The map is null after Dispose.
            if (mScopeFromComp == null)
            {
				return ConnectableScope.Global;
            }

            ComponentIdentity id = GetUniqueId(c);

            if (ComponentIdentity.IsNullOrEmpty(id))
            {
               return ConnectableScope.Global;
            }

			if (!mScopeFromComp.ContainsKey(id))
			{
				return ConnectableScope.Global;
			}

            return mScopeFromComp[id];
        }

        public void SetScope(IComponent c, ConnectableScope newScope)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // check for readonly attribute on component: if scope is readonly, make sure this component is
            // allowed that scope
            ScopeAttribute scopeAttr = c.GetType().GetCustomAttribute<ScopeAttribute>();
            // A read-only scope is never stored. The call is accepted only if the owner allows the
            // attribute's default scope, and throws ApplicationException otherwise.
            if (scopeAttr != null)
            {
                if (scopeAttr.IsReadOnly)
                {
                    if (mOwnerComponent.AllowScope(scopeAttr.DefaultScope))
                    {
                        return;
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Component {0} cannot be added as {1} scope.", c.Site.Name, scopeAttr.DefaultScope));
                    }
                }
            }

            // get unique id of the component we're setting scope for...if invalid, return
            ComponentIdentity id = GetUniqueId(c);
            // Components without a unique id keep the default Global scope.
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                return;
            }

			// if we already have the comp.  in the list, remove it and readd with new scope
			// CAVEAT: we do not raise events on component changes here, we want the Restore Scope to work silenty
			if (mScopeFromComp.ContainsKey(id))
			{
				// Setting the same scope again changes nothing.
				ConnectableScope currScope = mScopeFromComp[id];
				if (currScope == newScope)
				{
					return;
				}

				mScopeFromComp.Remove(id);
			}

			// add the new scope
			mScopeFromComp[id] = newScope;
        }

        public string GetFullName(IComponent c)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            if (c.Site == null)
            {
                throw new ArgumentException(string.Format("Component is not sited: {0}", c));
            }

            // Our own full name
            string cFullName = FullName;

            // If we are the passed in component, we can just use our own FullName
            if (!mOwnerComponent.Equals(c))
            {
                // Otherwise we need to append the child name to ours.
                cFullName += "." + HierarchyHelper.GetDisplayName(c);
            }

            // The owner gives its own FullName. A child gives "Owner.Child", using the child's
            // display name.
            return cFullName;
        }

        public ComponentIdentity GetId(IComponent c)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }
            
			mCompIdLock.AcquireReaderLock(-1);
            try
            {
                // A component with no stored id yields ComponentIdentity.Empty rather than an
                // exception.
                if (!mIdFromComp.ContainsKey(c))
                {
                    return ComponentIdentity.Empty;
                }

                return mIdFromComp[c];
            }
            finally
            {
                mCompIdLock.ReleaseReaderLock();
            }
        }
        
        /// <summary>
        /// Quickly force sets the id, without guarding it.  This should anly be used when activating undo/redo since removing/resetting Id's 
        /// </summary>
        public void ForceSetId(IComponent c, ComponentIdentity id)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }
            
			// ReaderWriterLock lets the thread holding the writer lock take the reader or writer
			// lock again. GetUniqueId below relies on this, because it reaches GetId, and possibly
			// SetId, through the Id property.
			mCompIdLock.AcquireWriterLock(-1);
            try
            {
                // An empty or null id removes the component's entry. If the component had no
                // entry, nothing happens and no change is announced.
                if (ComponentIdentity.IsNullOrEmpty(id))
                {
                    if (mIdFromComp.ContainsKey(c))
                    {
                        mIdFromComp.Remove(c);
                        return;
                    }
                }
                else
                {
                    // make sure to remove any components originally tracking this ID from a different component
                    List<IComponent> oldComps = null;
                    // Matches are collected first and removed afterwards, because removing keys
                    // from a Dictionary while enumerating it throws InvalidOperationException.
                    // After this, an id belongs to at most one component.
                    foreach (IComponent comp in mIdFromComp.Keys)
                    {
                        ComponentIdentity storedId = mIdFromComp[comp];
                        if (storedId == id)
                        {
                            if (oldComps == null)
                            {
                                oldComps = new List<IComponent>(2);
                            }
                            oldComps.Add(comp);
                        }
                    }

                    if (oldComps != null)
                    {
                        foreach (IComponent comp in oldComps)
                        {
                            mIdFromComp.Remove(comp);
                        }
                    }

                    // set the id
					ComponentIdentity prevId = mIdFromComp.ContainsKey(c) ? this.GetUniqueId(c) : null;
                    // prevId is taken only when the component already had an id. A first
                    // assignment therefore raises no change notification.
                    mIdFromComp[c] = id;
                    ComponentIdentity newId = this.GetUniqueId(c);

                    // During a design-time undo, the component index service is told about the new
                    // id as well, so the index follows the restored identity.
                    if (this.DesignTime && !mDesignerHost.Loading && UndoMonitor.UndoInProgress(mDesignerHost))
                    {
                        IComponentIndexService indexService = mDesignerHost.GetService<IComponentIndexService>(true);
                        indexService.ForceSetId(c);
                    }


					// force notify of the id change so wires are embossed at design time...
					if (prevId != null)
					{
						// The change is reported on the unique-id extended property with the old
						// and new unique ids, such as "A\B" to "A\C". OnComponentChanging must
						// come before OnComponentChanged.
						PropertyDescriptor pi = TypeDescriptor.GetProperties(c)[ExtendedProperty.UniqueId];
						mCompChangeService?.OnComponentChanging(c, pi);
						mCompChangeService?.OnComponentChanged(c, pi, prevId, newId);						
					}
                }
            }
            finally
            {
                mCompIdLock.ReleaseWriterLock();
            }
        }
        
        /// <summary>
        /// Unlike ForceSetId, this never clears the id from other components that already carry it.
        /// At design time it is also filtered by the undo and paste checks below.
        /// </summary>
        public void SetId(IComponent c, ComponentIdentity id)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // when in design time, do not continue to allow ID's to be set when we're deserializing since this will
            // cause duplicates
            if (this.DesignTime)
            {
                // At design time, no id is stored without a designer host. The caller's id is
                // dropped silently.
                if (mDesignerHost == null)
                {
                    // hack: for surface docking, it appears that the designer is nulled out, so we can typically no-op this invocation
                    return;
                }

                // hack for undo
                if (UndoMonitor.UndoInProgress(mDesignerHost))
                {
                    // Undo goes through ForceSetId, so it also removes duplicates and raises the
                    // change notification.
                    ForceSetId(c, id);
                    return;
                }

                IExtendedRootDesigner ownerDesigner = mDesignerHost.GetDesigner(mDesignerHost.RootComponent) as IExtendedRootDesigner;
                if (ownerDesigner != null)
                {
                    // While a paste is deserializing, incoming ids are ignored so pasted copies
                    // don't take ids that already exist.
                    if (ownerDesigner.PasteDeserializing == true)
                    {
                        return;
                    }
                }
                else
                {
                    // prevent changing IDs while pasting
                    IDesignerHelper helper = mDesignerHost.GetService(typeof(IDesignerHelper)) as IDesignerHelper;
                    // This paste check runs only when the root designer is not an
                    // IExtendedRootDesigner.
                    if (helper != null)
                    {
                        if (helper.Pasting)
                        {
                            return;
                        }
                    }
                }
            }

            // Outside design time, none of the guards above apply and the id is always stored.
            mCompIdLock.AcquireWriterLock(-1);
            try
            {
                if (mIdFromComp.ContainsKey(c))
                {
                    mIdFromComp.Remove(c);
                }

                mIdFromComp[c] = id;
            }
            finally
            {
                mCompIdLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Builds the id used as the key for scopes and errors. For an owner with id "A" and a
        /// child with id "B", the result is "A\B". The owner itself gives just "A". A child with no
        /// id gets the empty identity's text appended.
        /// </summary>
        public ComponentIdentity GetUniqueId(IComponent c)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // Reading UniqueId can generate and store an id for the owner as a side effect.
            ComponentIdentity myId = UniqueId;

            // start the id with our own id
            string id = myId.ToString();

            // append the component id if it is not our own id
            if (!mOwnerComponent.Equals(c))
            {
                id += @"\" + GetId(c);
            }

            return new ComponentIdentity(id);
        }

		/// <summary>
		/// Inherently sensitive controls are always sensitive. Other components are sensitive only
		/// if SetSensitive stored true for them, and unknown components are not.
		/// </summary>
		public bool GetSensitive(IComponent component)
		{
			// check component to get sensitivity for
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}

			// if the component is sensitive for some other reason
			Torrovio.RaltaRix.ISensitiveControl sensitiveComponent = component as Torrovio.RaltaRix.ISensitiveControl;
			if (sensitiveComponent != null)
			{
				if (sensitiveComponent.InherentlySensitive)
				{
					return true;
				}
			}

			// component is sensitive for this reason
			return mSensitiveFromComp.ContainsKey(component) && mSensitiveFromComp[component];         
		}

        public void SetSensitive(IComponent component, bool sensitive)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");

            }

            
			// if the component is already sensitive for some other reason, 
			// it has to stay that way
			Torrovio.RaltaRix.ISensitiveControl sensitiveComponent = component as Torrovio.RaltaRix.ISensitiveControl;
			// A value set here is ignored for inherently sensitive controls, so they can never be
			// made non-sensitive.
			if (sensitiveComponent != null)
			{
				if (sensitiveComponent.InherentlySensitive)
				{
					return;
				}
			}

			mSensitiveFromComp[component] = sensitive;
        }

#endregion
        /// <summary>
        /// This function returns a component reference for a component that is in the same container as
        /// the object implementing this interface.  This function returns null if no reference exists.
        /// This function is used to resolve contract connections when loading the wire file.
        /// </summary>
        /// <param name="componentName"></param>
        public IComponent GetComponentReference(string componentName)
        {
            // get the container for the component and return.  at present we do not maintain a look up map.
            if (componentName.Equals(mOwnerComponent.Name))
            {
                // Returns null when no component in the container has that name.
                return mOwnerComponent;
            }
            else
            {
                return mOwnerComponent.Site.Container.Components[componentName];
            }
        }


        public void AddComponentReference(string propertyName, string componentName)
        {
            if (mComponentReferences == null)
            {
                mComponentReferences = new NameValueCollection();
            }

            mComponentReferences.Add(propertyName, componentName);
        }

        /// <summary>
        /// OnDeserialization is called for each sited component
        /// </summary>
        public virtual void OnDeserialization(object sender)
        {
            // temp list to store the ID's that could not be resolved
            ArrayList cannotResolveIds = new ArrayList(10);
            // The first exception per type name is kept, so a type that fails in several
            // components is reported once.
            Dictionary<string, Exception> cannotResolveMembers = new Dictionary<string, Exception>();
            Dictionary<Exception, IComponent> exceptionToComponentMap = new Dictionary<Exception, IComponent>();

            // loop each component calling its deserialization callback
            if (mOwnerComponent != null && mOwnerComponent.Site != null)
            {
                foreach (IComponent comp in mOwnerComponent.Site.Container.Components)
                {
                    // The owner is skipped. Only its sibling components in the container get the
                    // callback.
                    if (comp != mOwnerComponent)
                    {
                        // ensure implements
                        IDeserializationCallback callback = comp as IDeserializationCallback;
                        if (callback != null)
                        {
                            try
                            {
                                // issue callback
                                callback.OnDeserialization(mOwnerComponent.Site);
                            }
                                // any known catches here first
                            catch (CannotResolveComponentIdException notFoundEx)
                            {
                                // When CatchComponentResolutionErrors is false, resolution errors
                                // propagate at once and stop the loop.
                                if (!mCatchComponentResolutionErrors)
                                {
                                    throw;
                                }

                                // Each unresolved id is recorded once, however many components
                                // report it.
                                if (!cannotResolveIds.Contains(notFoundEx.ComponentId))
                                {
                                    cannotResolveIds.Add(notFoundEx.ComponentId);
                                }

                                // log diagnostic
                                Diagnostic.TraceError(TraceCategory.SERIALIZATION, "DesignComp: " + mOwnerComponent.Site.Name + ".  Error calling DesignComp.OnDeserialization().");
                                Diagnostic.PublishException(notFoundEx);

                                // Remove the component from the runtime environment
                                mOwnerComponent.Site.Container.Remove(callback as IComponent);
                            }
                            catch (CannotResolveMemberException memberEx)
                            {
                                if (!mCatchComponentResolutionErrors)
                                {
                                    throw;
                                }

                                // A member error without a type name is only logged. It is not
                                // listed and does not mark the loader dirty.
                                if (!string.IsNullOrEmpty(memberEx.TypeName) && !cannotResolveMembers.ContainsKey(memberEx.TypeName))
                                {
                                    cannotResolveMembers[memberEx.TypeName] = memberEx;
                                    exceptionToComponentMap[memberEx] = comp;
                                }

                                // log diagnostic
                                Diagnostic.TraceError(TraceCategory.SERIALIZATION, "Problem deserializing component.");
                                Diagnostic.PublishException(memberEx);                                
                            }
                            catch (Exception ex)
                            {
                                // Any other exception is recorded against the component before the
                                // runtime rethrow, so it stays in the error list either way.
                                Diagnostic.PublishException(ex);
                                this.AddComponentError(comp, ex.Message, ERROR_TYPE_EXCEPTION);


                                // the error is swallowed at design time so the pattern can still be loaded
                                if (!DesignTime)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
            }

            // if we unable to resolve ID's, show the messagebox.
            if (cannotResolveIds.Count > 0)
            {
                // only show for owner components
                if ((InDesign) || (!DesignTime))
                {
                    string message = string.Format("Unable to resolve some component instances for '{0}' component.  They may have been removed from another design component.\r\n\r\nProblem IDs:\r\n", Name);
                    
                    // Ids are listed one per line with no trailing newline. Each id is also
                    // recorded as an Invalid ID error.
                    for(int i = 0; i < cannotResolveIds.Count; i++)
                    {
                        message += cannotResolveIds[i].ToString();
                        if (i < cannotResolveIds.Count-1)
                        {
                            message += Environment.NewLine;
                        }

						ComponentIdentity id = (ComponentIdentity)cannotResolveIds[i];
                        this.AddComponentError(id, "Unable to resolve component instance for '" + id.ToString() + "\'", ERROR_TYPE_INVALID_ID);
                       
                    }

                    // Always raise the exception lets the Project_GetComponent method deal with it
                    // and load the place holder
                    if (!DesignTime)
                    {
                        // The errors are recorded before this throw, so they are still available
                        // after a failed runtime load.
                        throw new ApplicationException(message);
                    }

                    // At design time the load continues but the document is marked dirty. A
                    // missing designer loader is an error here.
                    IDesignerLoader loader = (IDesignerLoader)mOwnerComponent.Site.GetService(typeof(IDesignerLoader));
                    if (loader == null)
                    {
                        throw new ServiceNotAvailableException(typeof(IDesignerLoader));
                    }

                    // force the dirty flag on the loader and mark a warning
                    loader.ForceDirtyFlag(true);
                }
            }

            if (cannotResolveMembers.Keys.Count > 0)
            {
                // only show for owner components
                if ((InDesign) || (!DesignTime))
                {
                    string message = string.Format("Unable to resolve some members in '{0}' design component.  One or more types may have been modified.",
                                                   Name);
                    
                    message = message + Environment.NewLine + Environment.NewLine;

                    // One line and one error entry per member prototype. A null Type means the
                    // type itself could not be resolved. Otherwise the named member is missing
                    // from it.
                    foreach (CannotResolveMemberException ex in cannotResolveMembers.Values)
                    {
                        foreach (MemberPrototype mp in ex.MemberPrototypes)
                        {
                            string problemMessage;
                            string errorType;
                            if (ex.Type != null)
                            {
                                problemMessage = $"Type: {ex.Type.FullName} does not have a matching {mp.MemberType.ToString()} named {mp.MemberName}";
                                errorType = ERROR_TYPE_INVALID_MEMBER;
                            }
                            else
                            {
                                problemMessage = "Could not resolve type: " + ex.TypeName;
                                errorType = ERROR_TYPE_INVALID_TYPE;
                            }

                            message = message + problemMessage + Environment.NewLine;
                            // Every kept exception has a component entry, because both maps are
                            // filled together.
                            AddComponentError(exceptionToComponentMap[ex], problemMessage, errorType);
                        }
                    }

                    // Always raise the exception lets the Project_GetComponent method deal with it
                    // and load the place holder
                    if (!DesignTime)
                    {
                       throw new ApplicationException(message);
                    }
                    else
                    {
                    // Unlike the unresolved-id case, a missing loader here is tolerated.
                    IDesignerLoader loader = (IDesignerLoader)mOwnerComponent.Site.GetService(typeof(IDesignerLoader));
                    if (loader != null)
                    {
                        // force the dirty flag on the loader and mark a warning
                        loader.ForceDirtyFlag(true);
                    }
                }
                }
            }
        }

        public virtual void OnDeserializationComplete(object sender)
        {
            // loop each component calling its post deserialization callback
            IEnumerator compsEnum = mOwnerComponent.Site.Container.Components.GetEnumerator();
            while (compsEnum.MoveNext())
            {
                IComponent comp = compsEnum.Current as IComponent;
                if (comp != null)
                {
                    if (comp != mOwnerComponent)
                    {
                        IPostDeserialization callback = comp as IPostDeserialization;
                        if (callback != null)
                        {
                            try
                            {
                                // issue callback
                                callback.OnDeserializationComplete(mOwnerComponent.Site);

                                // Dynamic members are completed only when the component's own
                                // callback succeeded, and only for components that implement
                                // IPostDeserialization.
                                if (comp is IDynamicMemberProvider)
                                {
                                    (((IDynamicMemberProvider)comp).DynamicMembers).OnDeserializationComplete(mOwnerComponent.Site);
                                }
                            }
                            catch (Exception ex)
                            {
                                // log diagnostic
                                Diagnostic.PublishException(ex);
                                // Failures are recorded and never rethrown, at design time or at
                                // runtime.
                                AddComponentError(comp, ex.Message, ERROR_TYPE_EXCEPTION);
                            }
                        }
                    }
                }
            }
        }

        public virtual void OnInitializationComplete(object sender)
        {
            // loop each component calling its post initialization callback
            IEnumerator compsEnum = mOwnerComponent.Site.Container.Components.GetEnumerator();
            while (compsEnum.MoveNext())
            {
                IComponent comp = compsEnum.Current as IComponent;
                if (comp != null)
                {
                    if (comp != mOwnerComponent)
                    {
                        try
                        {
                            IPostInitialization callback = comp as IPostInitialization;
                            if (callback != null)
                            {
                                // issue callback
                                callback.OnInitializationComplete(mOwnerComponent);
                            }
                        }
                        catch (Exception ex)
                        {
                            // log diagnostic
                            Diagnostic.PublishException(ex);
                            AddComponentError(comp, ex.Message, ERROR_TYPE_EXCEPTION);


                            // Same rule as OnDeserialization: rethrown at runtime, swallowed at
                            // design time once recorded.
                            if (!DesignTime)
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            // use comp changes
            if (DesignTime)
            {
                // Change events are subscribed only after every component has been initialized.
                // Dispose detaches them.
                mCompChangeService = mOwnerComponent.Site.GetService<IComponentChangeService>(false);
                if (mCompChangeService != null)
                {
                    mCompChangeService.ComponentAdding += new ComponentEventHandler(mCompChangeService_ComponentAdding);
                    mCompChangeService.ComponentAdded += new ComponentEventHandler(mCompChangeService_ComponentAdded);
                }
            }
        }

        /// <summary>
        /// OnPostDeserialize
        /// </summary>
        public virtual void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            if (mOwnerComponent == null)
            {
                throw new ArgumentException("Owner component reference is not set.");
            }

            if (mOwnerComponent.Site != null && !mOwnerComponent.Site.DesignMode)
            {
                string xmlStr = mComponentInfo.CodeDomData;
                
                // see if we have codedom and decompress it if so
                if (!string.IsNullOrEmpty(xmlStr))
                {
                    xmlStr = Compressor.DecompressFromXmlString(xmlStr);
                }
            }
        }
#endregion
#region IExtenderProviderService members
        /// <summary>
        /// A provider already present is ignored. Its type is recorded alongside it in the same
        /// order.
        /// </summary>
        public virtual void AddExtenderProvider(IExtenderProvider provider)
        {
            if (mExtenderProviders == null)
            {
                mExtenderProviders = new ArrayList(10);
                mExtenderProviderTypes = new ArrayList(10);
            }

            if (!mExtenderProviders.Contains(provider))
            {
                mExtenderProviders.Add(provider);
                mExtenderProviderTypes.Add(provider.GetType());
            }
        }

        public virtual void RemoveExtenderProvider(IExtenderProvider provider)
        {
            if (mExtenderProviders != null)
            {
                mExtenderProviders.Remove(provider);
            }
        }

        public IExtenderProvider[] GetExtenderProviders()
        {
            if (mExtenderProviders == null)
            {
                // Always returns an array, empty when no provider was ever added.
                return new IExtenderProvider[0];
            }
            else
            {
                return (IExtenderProvider[])mExtenderProviders.ToArray(typeof(IExtenderProvider));
            }
        }
#endregion
#region Component error collecting
        /// <summary>
        /// Adds component error for the designer at runtime, keyed by the component's unique ID.
        /// </summary>
        public void AddComponentError(IComponent component, string errorMessage, string errorType)
        {
            // Message and type must not be blank. The error is filed under the component's unique
            // id, as in "A\B".
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                throw new ArgumentNullException("errorMessage");
            }

            if (string.IsNullOrWhiteSpace(errorType))
            {
                throw new ArgumentNullException("errorType");
            }

            ComponentIdentity uniqueId = this.GetUniqueId(component);
            AddComponentError(uniqueId, errorMessage, errorType);
        }

        /// <summary>
        /// Adds a component error at runtime given the component's unique ID along with the error messag.
        /// </summary>
        public void AddComponentError(ComponentIdentity uniqueId, string errorMessage, string errorType)
        {
			// Errors are grouped by unique id. Identical errors are kept as separate entries.
			if (string.IsNullOrWhiteSpace(errorMessage))
			{
				throw new ArgumentNullException("errorMessage");
			}

			if (string.IsNullOrWhiteSpace(errorType))
			{
				throw new ArgumentNullException("errorType");
			}

			ComponentError err = new ComponentError() { UniqueId = uniqueId, ErrorMessage = errorMessage, ErrorType = errorType };

            if (mComponentErrors.ContainsKey(uniqueId))
            {
                // add the component error
                mComponentErrors[uniqueId].Add(err);
            }
            else
            {
                mComponentErrors[uniqueId] = new List<ComponentError>() { err };
            }            
        }

        public ComponentError[] GetComponentErrors()
        {
            // Flattens all groups into one array. A new array is returned on each call.
            return mComponentErrors.Values.SelectMany(errors => errors).ToArray();
        }

        public void ClearComponentErrors()
        {
            mComponentErrors.Clear();
        }

        public void RemoveComponentErrors(ComponentIdentity uniqueId)
        {
            // An empty or null id is rejected rather than treated as "remove nothing".
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException("uniqueId");
            }

            mComponentErrors.Remove(uniqueId);
        }
        #endregion

        #region IServiceProvider methods

        public object GetService(Type serviceType)
        {
            // Unlike the usual IServiceProvider contract, this never returns null. A missing
            // service throws ServiceNotAvailableException.
            object val = this.ServiceContainer.GetService(serviceType);
            if (val != null) return val;

            // throw a standardized exception
            throw new ServiceNotAvailableException(serviceType);
        }

#endregion
#region IServiceContainer methods
        public void AddService(Type serviceType, object serviceInstance)
        {
            this.ServiceContainer.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            this.ServiceContainer.AddService(serviceType, serviceInstance, true);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            this.ServiceContainer.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            this.ServiceContainer.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            this.ServiceContainer.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            this.ServiceContainer.RemoveService(serviceType, promote);
        }
#endregion

        /// <summary>
        /// Never reassigned in this class, so GetTargetEnvironment always returns Driver.
        /// </summary>
        TargetEnvironment mTargetEnvironment = TargetEnvironment.Driver;

        public TargetEnvironment GetTargetEnvironment()
        {
            return mTargetEnvironment;
        }

        public IDesignComponent GetDesignComponent()
        {
            return mOwnerComponent;
        }
    }
}
#endregion
