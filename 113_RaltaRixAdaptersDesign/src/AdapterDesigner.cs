/*
 * Designs an adapter component by checking in Initialize that it is an IAdapter and that required
 * services exist, then registering designer-side services in the adapter's own service container
 * and subscribing to host, selection, component-change and designer-index events. When the host
 * finishes loading, the designer selects the adapter and hooks interrogation events, which refresh
 * the selection and save Xray checksums. Opening the designer validates checksums, and saving it
 * saves them. Start and stop calls set the interrogation service's Recording flag and run the
 * service on a background task. Renaming the adapter renames its workspace folder and updates
 * FriendlyName when it matched the old name, and Dispose detaches the handlers that Initialize and
 * load completion attached.
 */
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Adapters.Design.Xray;
using RaltaRix.Adapters.Xray;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Design;



namespace RaltaRix.Adapters.Design
{
    /// <summary>
	/// Provides the designer features for an Adapter.
	/// </summary>
    [ToolboxItemFilter("RaltaRix.Adapters.Adapter", ToolboxItemFilterType.Require)]
    public abstract class AdapterDesigner : RootComponentDesigner, IRootDesignerCommands, IAdapterInterrogationService, IPostUndoTransaction, IUndoTransactionService, ICustomCommandInvoker
    {
        // Defines the parameters of the command to execute
        private enum ShellCommands : uint
        {
            Delete = 17, // SHELLIDM_DELETE
        }

        /// <summary>
        /// Tells Interrogate whether to start or stop the interrogation service.
        /// </summary>
        private enum InterrogationStatus
        {
            Stop,
            Start
        }

        #region Fields
        /// <summary>
        /// Created lazily by the Options getter and kept for the designer's lifetime; outer keys
        /// name the requesting service.
        /// </summary>
        private Dictionary<string, IDictionary<string, object>> mOptions;
        /// <summary>
        /// Set at the very start of Initialize; ServiceContainer and the lazily built
        /// TargetDesignerContainer read it, so they can only be used after Initialize.
        /// </summary>
        private IAdapter mAdapter;
        private ITargetDesignerContainer mTargetDesignerContainer;
        private IMatchRuleConfigurationService mMatchRuleConfigurationService;
        private DesignerVerbCollection mVerbs;
        private IDesignerEventService mDesignerEventService;
        private ISelectionService mSelectionService;
        private IComponentChangeService mComponentChangeService;
        /// <summary>
        /// True only while this designer's host is the active designer; both selection handlers
        /// return early otherwise, so selection changes in other open designers are ignored.
        /// </summary>
        private bool mProcessSelection;
        /// <summary>
        /// Assigned in Host_LoadComplete, not Initialize, so StartRecording and StartInterrogation
        /// dereference it only after the host has finished loading.
        /// </summary>
        private IInterrogationService mInterrogationService;
        private IDesignerIndexBridge mDesignerIndexBridge;
        private IProjectXrayContentBridgeService mProjectXrayContentBridgeService;
        private IXrayTabInfoProvider mXrayTabInfoProvider;
        /// <summary>
        /// Used by the rename handler to map the adapter's unique id to its workspace path and to
        /// rename its folder.
        /// </summary>
        private IWorkspaceIndexBridge mWorkspaceIndexBridge;
        private IMatchRuleDebuggerService mMatchRuleDebuggerService;
        /// <summary>
        /// Optional, because Initialize does not require it from the site; most uses go through
        /// null-conditional calls.
        /// </summary>
        private IExtendedUIService mExtendedUIService;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the path of the project containing this target.
        /// </summary>
        /// <value>The project path, or null if the project could not be resolved.</value>
        public string ProjectPath
        {
            get
            {
                // Returns null instead of throwing when the host offers no project information
                // bridge.
                var projectInformationService = GetService(typeof(IProjectInformationBridge)) as IProjectInformationBridge;
                if (projectInformationService == null)
                {
                    return null;
                }

                // Strips the project file name and keeps its folder; for a project at
                // C:\Work\App\App.proj this yields C:\Work\App before AddPathSlash is applied.
                var path = Path.GetDirectoryName(projectInformationService.ProjectPath);
                path = PathEx.AddPathSlash(path);

                return path;
            }
        }

        /// <summary>
        /// The dictionary of options keyed on the service thay may request them.
        /// </summary>
        protected virtual IDictionary<string, IDictionary<string, object>> Options
        {
            get
            {
                if (mOptions == null)
                {
                    // Built on first access and never replaced, so entries added by any caller
                    // persist.
                    mOptions = new Dictionary<string, IDictionary<string, object>>();
                }

                return mOptions;
            }
        }

        /// <summary>
        /// Gets the <see cref="IServiceContainer"/> used to add services.
        /// </summary>
        /// <value>The service container.</value>
        protected virtual IServiceContainer ServiceContainer
        {
            get
            {
                // Reads mAdapter without a check, so this throws if used before Initialize has set
                // the adapter.
                return mAdapter.ServiceContainer;
            }
        }

        /// <summary>
        /// Gets the <see cref="ITargetDesignerContainer"/> service.
        /// </summary>
        /// <value>The target containers.</value>
        /// <remarks>
        /// <para>Clients should use this service to add their container designers.</para>
        /// <para><seealso cref="AddService"/></para>
        /// </remarks>
        protected virtual ITargetDesignerContainer TargetDesignerContainer
        {
            get
            {
                if (mTargetDesignerContainer == null)
                {
                    // One instance is created and shared; Initialize registers this same object
                    // under two service types.
                    mTargetDesignerContainer = new TargetDesignerContainer(mAdapter, ServiceContainer);
                }

                return mTargetDesignerContainer;
            }
        }

        /// <summary>
        /// Gets the <see cref="IMatchRuleConfigurationService"/> used to create teachpoints.
        /// </summary>
        /// <value>
        /// The <see cref="IMatchRuleConfigurationService"/> used to create teachpoints.
        /// </value>
        protected virtual IMatchRuleConfigurationService MatchRuleConfigurationService
        {
            get
            {
                if (mMatchRuleConfigurationService == null)
                {
                    // A default implementation is created on first use unless a subclass overrides
                    // the property.
                    mMatchRuleConfigurationService = new MatchRuleConfigurationService();
                }

                return mMatchRuleConfigurationService;
            }
        }

        /// <summary>
        /// Gets the remote service provider for xry tab info.
        /// </summary>
        /// <value>
        /// The remote service provider for xry tab info.
        /// </value>
        public virtual IXrayTabInfoProvider XrayTabInfoProvider
        {
            get
            {
                if (mXrayTabInfoProvider == null)
                {
                    // Default provider is created once on first access; subclasses may override
                    // the property to supply another.
                    mXrayTabInfoProvider = new DefaultXrayTabInfoProvider();
                }

                return mXrayTabInfoProvider;
            }
        }
        #endregion

        /// <summary>
		/// Disposes of the resources (other than memory) used by
		/// the <see cref="T:System.ComponentModel.Component" />.
		/// </summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and
		/// unmanaged resources; <see langword="false" /> to release only
		/// unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the managed path detaches handlers, so the services no longer hold references
			// to this designer or call into it after disposal.
			if (disposing)
			{
				if (mDesignerIndexBridge != null)
				{
					mDesignerIndexBridge.DesignerOpened -= DesignerEventsBridge_DesignerOpened;
					mDesignerIndexBridge.DesignerSaved -= DesignerEventsBridge_DesignerSaved;
					mDesignerIndexBridge = null;
				}
				if (mDesignerEventService != null)
				{
					mDesignerEventService.ActiveDesignerChanged -= DesignerEventService_ActiveDesignerChanged;
					mDesignerEventService = null;
				}

				if (mSelectionService != null)
				{
					mSelectionService.SelectionChanged -= SelectionService_SelectionChanged;
					mSelectionService = null;
				}

				if (mComponentChangeService != null)
				{
					mComponentChangeService.ComponentChanged -= ComponentChangeService_ComponentChanged;
				}
				if (mInterrogationService != null)
                {
					mInterrogationService.InterrogationStarting -= InterrogationService_InterrogationStarting;
					mInterrogationService.InterrogationStarted -= InterrogationService_InterrogationStarted;
					mInterrogationService.InterrogationStopped -= InterrogationService_InterrogationStopped;
					mInterrogationService = null;
				}
			}

			base.Dispose(disposing);
		}


		/// <summary>
		/// Gets the supported technologies of this adapter.
		/// </summary>
		/// <value>The supported <see cref="ViewTechnology"/>.</value>
		public virtual ViewTechnology[] SupportedTechnologies
        {
            get
            {
                // A new single-element array is returned on every call.
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }

        /// <summary>
        /// This method (re)initializes the component and is called when the 
        /// component is reloaded.
        /// </summary>
        /// <exception cref="NotSupportedException"><paramref name="component "/> is not an <see cref="IAdapter"/>.</exception>
        /// <exception cref="ServiceNotAvailableException">A required service is missing</exception>
        /// <param name="component">The component being designed.</param>
        public override void Initialize(IComponent component)
        {
            // The type check runs before base.Initialize, so an unsupported component is rejected
            // before any base designer setup happens.
            mAdapter = component as IAdapter;
            if (mAdapter == null)
            {
                throw new NotSupportedException("The AdapterDesigner can only support classes that implement IAdapter.");
            }

            // It is customary to first invoke base.Initialize().
            base.Initialize(component);

            // Next, a designer should check that it has a valid reference to its component object by verifying that the component is of a certain type or implements a certain interface.
            // Designers should verify that they can acquire one or more call-back services that are needed to work with the component object.
            foreach (var serviceType in mServiceTypes)
            {
                // Every type in mServiceTypes, which holds only IExtendedUIService, must resolve;
                // otherwise initialization stops with ServiceNotAvailableException before any
                // service is registered.
                var service = GetService(serviceType);
                if (service == null)
                {
                    throw new ServiceNotAvailableException(serviceType);
                }
            }

            // It is also customary for a designer object to listen for any design-time events in which it is interested.
            // In this event we actually want to listen to the Load_Complete event so that we know when the designer has been fully reloaded.
            base.DesignerHost.LoadComplete += Host_LoadComplete;

            // Add Designer Services; since now we know the component is valid and we should clean these up if the designer is removed from memory.
            AddService(typeof(ITargetDesignerContainer), TargetDesignerContainer);
            AddService(typeof(ITargetContainer), TargetDesignerContainer); // keep ITargetContainer for compatibility with V5
            // These registrations go into the adapter's container through AddService, which throws
            // InvalidOperationException if an instance is already registered for the type.
            AddService(typeof(IMatchRuleConfigurationService), MatchRuleConfigurationService);
            // The designer itself serves undo transactions and raises UndoCompleted from
            // OnUndoTransaction.
            AddService(typeof(IUndoTransactionService), this);

            // Active-designer changes toggle mProcessSelection, which gates all selection
            // handling.
            mDesignerEventService = base.Component.Site.GetService<IDesignerEventService>(true);
            mDesignerEventService.ActiveDesignerChanged += DesignerEventService_ActiveDesignerChanged;

            // The selection service comes from the designer host rather than the component site,
            // and its absence is fatal.
            mSelectionService = base.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
            if (mSelectionService == null)
            {
                throw new ServiceNotAvailableException(typeof(ISelectionService));
            }

            mSelectionService.SelectionChanged += SelectionService_SelectionChanged;

            mComponentChangeService = base.Component.Site.GetService<IComponentChangeService>(true);
            mComponentChangeService.ComponentChanged += ComponentChangeService_ComponentChanged;

            // Designer-open events trigger checksum validation and hook adapter events; save
            // events trigger checksum saving.
            mDesignerIndexBridge = base.Component.Site.GetService<IDesignerIndexBridge>(true);

            mDesignerIndexBridge.DesignerOpened += DesignerEventsBridge_DesignerOpened;
            mDesignerIndexBridge.DesignerSaved += DesignerEventsBridge_DesignerSaved;
            mWorkspaceIndexBridge = base.Component.Site.GetService<IWorkspaceIndexBridge>(true);

            // An existing bridge on the site is reused; only when none is found is one created and
            // registered in the adapter's container.
            mProjectXrayContentBridgeService = base.Component.Site.GetService(typeof(IProjectXrayContentBridgeService)) as IProjectXrayContentBridgeService;
            if (mProjectXrayContentBridgeService == null)
            {
                mProjectXrayContentBridgeService = new ProjectXrayContentBridgeService(base.Component.Site);
                AddService(typeof(IProjectXrayContentBridgeService), mProjectXrayContentBridgeService);
            }

            AddService(typeof(IAdapterInterrogationService), this);
            // A new debugger service is created per designer and bound to this adapter.
            mMatchRuleDebuggerService = new MatchRuleDebuggerService();
            mMatchRuleDebuggerService.Initialize(mAdapter);

            // May stay null; most later uses are null-conditional.
            mExtendedUIService = base.Component.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
        }

        /// <summary>
        /// Provides the <see cref="DesignerVerb"/>s for the associated component.
        /// </summary>
        /// <value>The <see cref="DesignerVerbCollection"/> containing the supported <see cref="DesignerVerb"/>s.</value>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // Verbs are built once; anything AddVerbs would produce later is not picked up.
                if (mVerbs == null)
                {
                    mVerbs = new DesignerVerbCollection();

                    var verbs = new List<DesignerVerb>();
                    AddVerbs(verbs);
                    verbs.Sort(CompareVerb);
                    mVerbs.AddRange(verbs.ToArray());
                }

                return mVerbs;
            }
        }

        /// <summary>
        /// Orders verbs by text, placing null verbs or verbs with null text first; two such entries
        /// compare equal. For example, "&amp;Open" and "Close" compare as "Open" against "Close",
        /// so Close sorts first.
        /// </summary>
        private static int CompareVerb(DesignerVerb x, DesignerVerb y)
        {
            if (x == null || x.Text == null)
            {
                if (y == null || y.Text == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null || y.Text == null)
                {
                    return 1;
                }
                else
                {
                    // Only leading ampersands are removed, so a mnemonic marker inside the text,
                    // as in "Sa&ve", still takes part in the comparison.
                    var xText = x.Text.TrimStart(new char[] { '&' });
                    var yText = y.Text.TrimStart(new char[] { '&' });
                    return xText.CompareTo(yText);
                }
            }
        }

        /// <summary>
        /// Allows a designer to add designer verbs to the <see cref="Verbs"/> property by adding them to the given list.
        /// </summary>
        /// <param name="verbs">The list of designer verbs.</param>
        protected virtual void AddVerbs(IList<DesignerVerb> verbs)
        {
        }

        /// <summary>
        /// Requests a service relative to the adapter's ServiceContainer.
        /// </summary>
        /// <param name="serviceType">The type of service to add. This method only supports adding one service instance at a time. You cannot pass a container of services.</param>
        /// <param name="serviceInstance">The instance of the service.</param>
        /// <exception cref="ArgumentException"><paramref name="serviceType"/> is null. -or- <paramref name="serviceInstance"/> does not support <typeparamref name="serviceType"/></exception>
        /// <exception cref="InvalidOperationException"><paramref name="serviceInstance"/> has already been added for <paramref name="serviceType"/>.</exception>
        /// <exception cref="NotSupportedException">This service container instance does not support replacement of existing services -or- this service container instance is not the top level container in the chain.</exception>
        protected virtual void AddService(Type serviceType, object serviceInstance)
        {
            // Services are registered with the adapter's container, not the designer host, so they
            // are resolved relative to the adapter.
            ServiceContainer.AddService(serviceType, serviceInstance);
        }

        /// <summary>
        /// Requests removal of any items that would be re-added every time the designer is opened.
        /// </summary>
        /// <param name="serviceType">The type of service to remove.</param>
        /// <exception cref="ArgumentNullException"><paramref name="serviceType"/> is null.</exception>
        protected virtual void RemoveService(Type serviceType)
        {
            ServiceContainer.RemoveService(serviceType);
        }

        private void RefreshSelection()
        {
            // Interrogation events that call this may arrive off the UI thread, because
            // Interrogate runs the service on Task.Run; Invoke re-enters this method synchronously
            // on the control's thread.
            if (SafeInvokeHelper.InvokeControl.InvokeRequired)
            {
                SafeInvokeHelper.InvokeControl.Invoke(new MethodInvoker(RefreshSelection));
            }
            else
            {
                // The guards match SelectionService_SelectionChanged: act only when this designer
                // is active and the primary selection is sited in a host whose root is this
                // adapter and an IDesignComponent.
                if (!mProcessSelection)
                {
                    return;
                }

                if (mSelectionService == null)
                {
                    return;
                }

                var primary = mSelectionService.PrimarySelection as IComponent;
                if (primary == null || primary.Site == null)
                {
                    return;
                }

                var host = primary.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host == null || !(host.RootComponent is IDesignComponent))
                {
                    return;
                }

                var root = host.RootComponent as IAdapter;
                if (root == null || root != mAdapter)
                {
                    return;
                }

                // Clearing first makes the next call a real change, so the same component is
                // selected again after interrogation starts or stops.
                mSelectionService.SetSelectedComponents(new object[0]);
                mSelectionService.SetSelectedComponents(new object[] { primary });
            }
        }

        /// <summary>
        /// The availability check runs synchronously on the caller's thread, and the start or stop
        /// call runs on a thread-pool task. The outer catch therefore covers only the synchronous
        /// part; task failures reach the user through ShowError.
        /// </summary>
        private void Interrogate(InterrogationStatus command)
        {
            if (mAdapter == null)
            {
                throw new ApplicationException("No adapter available to interrogate.");
            }

            try
            {
                // Adapters that do not implement IInterrogationAvailability are never blocked
                // here.
                var canInterrogate = mAdapter as IInterrogationAvailability;
                if (canInterrogate != null)
                {
                    string violations;
                    if (!canInterrogate.CanInterrogate(out violations))
                    {
                        // A violations text of "Port closed" produces the caption "Cannot
                        // interrogate. Port closed"; with no UI service, it is only traced.
                        var caption = $"Cannot interrogate. {violations}";
                        if (mExtendedUIService != null)
                        {
                            mExtendedUIService.ShowMessage(caption, "Interrogation");
                        }
                        else
                        {
                            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, mAdapter as IComponent, caption);
                        }

                        return;
                    }
                }

                if (command == InterrogationStatus.Start)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            // The first argument is the inverse of Recording: StartRecording sets
                            // Recording to true and so passes false, while StartInterrogation
                            // passes true.
                            mInterrogationService.StartInterrogation(!mInterrogationService.Recording, true);
                        }
                        catch (Exception ex)
                        {
                            mExtendedUIService?.ShowError(ex, "An exception was caught while starting interrogation:");
                        }
                    });
                }
                else
                {
                    Task.Run(() =>
                    {
                        try
                        { 
                            // Stopping is the same call whether recording or interrogating.
                            mInterrogationService.StopInterrogation();
                        }
                        catch (Exception ex)
                        {
                            mExtendedUIService?.ShowError(ex, "An exception was caught while stopping interrogation:");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionErrorDialog("Interrogation Error", ex);
            }
        }

        /// <summary>
        /// Combines the message, stack trace, inner message and inner stack trace into one text,
        /// using "(none)" when there is no inner exception or no inner trace; nothing is shown when
        /// mExtendedUIService is null.
        /// </summary>
        private void ExceptionErrorDialog(string dialogTitle, Exception ex)
        {
            string innerMessage = "(none)";
            string innerStackTrace = "(none)";
            if (ex.InnerException != null)
            {
                innerMessage = ex.InnerException.Message;
                if (ex.InnerException.StackTrace != null)
                {
                    innerStackTrace = ex.InnerException.StackTrace;
                }
            }

            mExtendedUIService?.ShowException(dialogTitle, $"{ex.Message}\n\nStack Trace:\n{ex.StackTrace}\n\nInner Exception Message: {innerMessage}\n\nInner Exception Stack Trace:\n{innerStackTrace}");
        }

        /// <summary>
        /// Defaults to true; it gates checksum saving on both designer save and interrogation stop.
        /// </summary>
        public bool ShouldSaveXrayChecksums { get; set; } = true;

        private void DesignerEventsBridge_DesignerSaved(object sender, System.ComponentModel.Design.DesignerEventArgs e)
        {
            // The index bridge reports saves for every designer, so only this host's saves are
            // handled.
            if (e.Designer != base.DesignerHost)
            {
                return;
            }

            if (ShouldSaveXrayChecksums)
            {
                XrayChecksumManager.SaveXrayFileChecksums(mProjectXrayContentBridgeService, mAdapter, mAdapter.Name);
            }
        }

        /// <summary>
        /// Checked in Initialize; each listed service must be available from the designer.
        /// </summary>
        private readonly Type[] mServiceTypes = new Type[] { typeof(IExtendedUIService) };

        private void Host_LoadComplete(object sender, EventArgs e)
        {
            IDesignerHost host = sender as IDesignerHost;
            // The handler removes itself, so the interrogation subscriptions below are attached
            // once per Initialize.
            host.LoadComplete -= Host_LoadComplete;

            if (mSelectionService != null)
            {
                // clear everything else
                mSelectionService.SetSelectedComponents(new object[] { mAdapter }, SelectionTypes.Replace);
            }
            // The interrogation service is resolved only after load; if it is missing, the
            // exception is thrown from inside this event handler.
            mInterrogationService = Component.Site.GetService(typeof(IInterrogationService)) as IInterrogationService;
            if (mInterrogationService == null)
            {
                throw new ServiceNotAvailableException(typeof(IInterrogationService));
            }
            mInterrogationService.InterrogationStarting += InterrogationService_InterrogationStarting;
            mInterrogationService.InterrogationStarted += InterrogationService_InterrogationStarted;
            mInterrogationService.InterrogationStopped += InterrogationService_InterrogationStopped;
        }

        private void DesignerEventsBridge_DesignerOpened(object sender, System.ComponentModel.Design.DesignerEventArgs e)
        {
            if (e.Designer != base.DesignerHost)
            {
                return;
            }

            // One-shot: the handler detaches on the first open of this host, so the adapter event
            // subscriptions below are never doubled.
            mDesignerIndexBridge.DesignerOpened -= DesignerEventsBridge_DesignerOpened;
            var startMyDayAdapted = mAdapter as IStartMyDayAdapter;
            if (startMyDayAdapted != null)
            {
                startMyDayAdapted.StartMyDayChanged += MAdapter_StartMyDayChanged;
            }

            // Checksums are validated on open only when Xray vision is enabled; turning it on
            // later is handled by MAdapter_EnableXrayVisionChanged.
            if (mAdapter.EnableXrayVision)
            {
                XrayChecksumManager.ValidateChecksums(mProjectXrayContentBridgeService, mAdapter, mAdapter.Name);
            }
            mAdapter.EnableXrayVisionChanged += MAdapter_EnableXrayVisionChanged;
        }

        private void MAdapter_EnableXrayVisionChanged(object sender, EventArgs e)
        {
            if (mAdapter.EnableXrayVision)
            {
                XrayChecksumManager.ValidateChecksums(mProjectXrayContentBridgeService, mAdapter, mAdapter.Name);
            }

            // Update contained targets that are dependent of the Xray flag
            foreach (var item in HierarchyHelper.GetChildren(DesignerHost.RootComponent))
            {
                // Only factories marked XrayEnabledDependent clear their files-to-inject cache, so
                // their content reflects the new flag while other factories keep their caches.
                var factory = item as ITargetFactory;
                if (factory != null)
                {
                    if (factory.XrayEnabledDependent)
                    {
                        factory.ClearFilesToInjectCache();
                    }
                }
            }
        }

        private void MAdapter_StartMyDayChanged(object sender, StartMyDayChangedEventArgs e)
        {
            // The hint appears only at design time and only when StartMyDay moves away from None,
            // not on later changes between other options.
            if (!ComponentSite.InDesignMode(mAdapter))
            {
                return;
            }

            if (e.OldValue != StartOptions.None)
            {
                return;
            }

            mExtendedUIService.ShowMessage("To use the OrganizeDesktop, GetApplicationPositionAndSize, OrganizeApplication, or SetApplicationPositionAndSize methods, be sure to select all eligible interrogated controls that are required to locate the application in the StartMyDayControls property.");
        }

        private void InterrogationService_InterrogationStarting(object sender, CancelEventArgs e)
        {
            // The missing-files warning runs only when the Xray tab is disabled; the handler can
            // set Cancel but never clears a cancel set by another handler.
            if (!mAdapter.EnableXrayVisionTab)
            {
                XrayChecksumManager.ShowInterrogationMissingXrayFilesWarning(mProjectXrayContentBridgeService, mAdapter, mAdapter?.Site, out var toCancel);

                if (toCancel)
                {
                    e.Cancel = toCancel;
                }
            }
        }

        private void DesignerEventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
        {
            // Any other designer, or no designer, becoming active turns selection processing off.
            if (e.NewDesigner != null && e.NewDesigner == DesignerHost)
            {
                mProcessSelection = true;
            }
            else
            {
                mProcessSelection = false;
            }
        }

        private void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            if (!mProcessSelection)
            {
                return;
            }

            if (mSelectionService == null)
            {
                return;
            }

            var primary = mSelectionService.PrimarySelection as IComponent;
            if (primary == null || primary.Site == null)
            {
                return;
            }

            var host = primary.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null || !(host.RootComponent is IDesignComponent))
            {
                return;
            }

            var root = host.RootComponent as IAdapter;
            if (root == null || root != mAdapter)
            {
                return;
            }

            if (mSelectionService.PrimarySelection != primary)
            {
                mSelectionService.SetSelectedComponents(new object[] { primary });
            }
        }

        private void ComponentChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            // Compared by reference, so changes to child components are ignored.
            if ((e.Component) != mAdapter)
            {
                return;
            }

            if (e.Member == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(e.Member.Name))
            {
                return;
            }

            // Only a change to the member named exactly "Name", compared case-sensitively, is
            // handled.
            if (!e.Member.Name.Equals("Name"))
            {
                return;
            }

            if (mAdapter == null)
            {
                throw new ApplicationException("AdapterDesigner is not associated with an Adapter.");
            }

            // The workspace path is looked up by unique id, and the destination is a sibling
            // folder named after the new value. For srcPath C:\W\Adapters\Old\Old.x, srcDir is
            // C:\W\Adapters\Old and destDir is C:\W\Adapters\NewName.
            ComponentIdentity id = ExtendedProperty.GetUniqueId((IComponent)e.Component);

            var srcPath = mWorkspaceIndexBridge.GetPath(id.ToString());
            var srcDir = Path.GetDirectoryName(srcPath);

            var destDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(srcPath)), e.NewValue.ToString());

            mWorkspaceIndexBridge.RenameFile(srcDir, destDir);

            string oldValue;
            if (e.OldValue == null)
            {
                oldValue = String.Empty;
            }
            else
            {
                oldValue = e.OldValue as string;
                if (oldValue == null)
                {
                    throw new ApplicationException("Adapter.Name was previously set to a non-string. oldValue: " + e.OldValue?.ToString());
                }
            }

            // FriendlyName follows Name only while it still equals the old name; a null old value
            // counts as empty. Renaming "A" to "B" changes FriendlyName "A" to "B" but leaves "My
            // A" unchanged.
            if (!mAdapter.FriendlyName.Equals(oldValue))
            {
                return;
            }

            string newValue;
            if (e.NewValue == null)
            {
                newValue = String.Empty;
            }
            else
            {
                newValue = e.NewValue as string;
                if (newValue == null)
                {
                    throw new ApplicationException("Adapter.Name cannot be set to a non-string. newValue: " + e.NewValue?.ToString());
                }
            }

            mAdapter.FriendlyName = newValue;
        }

        private void InterrogationService_InterrogationStarted(object sender, EventArgs e)
        {
            RefreshSelection();
        }

        private void InterrogationService_InterrogationStopped(object sender, EventArgs e)
        {
            // The selection refresh runs before checksums are saved, and saving is skipped when
            // ShouldSaveXrayChecksums is false.
            RefreshSelection();

            if (ShouldSaveXrayChecksums)
            {
                XrayChecksumManager.SaveXrayFileChecksums(mProjectXrayContentBridgeService, mAdapter, mAdapter.Name);
            }
        }

        #region IRootDesignerCommands Members

        /// <summary>
        /// Only the shell delete command is claimed; every other id returns false.
        /// </summary>
        public bool SupportsCommand(uint commandId)
        {
            if (commandId == (uint)ShellCommands.Delete)
            {
                return true;
            }

            return false;
        }

        public void ExecuteCommand(uint commandId)
        {
            if (commandId == (uint)ShellCommands.Delete)
            {
                // this code is here to implement a deletion-protection in the designer if the
                // user is "reverting" the designer selection to make it available to the root
                // designer for managing. If the user selects a different target for deletion,
                // we will allow that action to proceed normally.
                IComponent selectedComponent = mSelectionService.PrimarySelection as IComponent;
                if (selectedComponent != null)
                {
                    // Nothing happens when the root itself is selected or when the selected
                    // component's designer is not a ControlDesigner.
                    if (selectedComponent != DesignerHost.RootComponent)
                    {
                        ControlDesigner controlDesigner = DesignerHost.GetDesigner(selectedComponent) as ControlDesigner;
                        if (controlDesigner != null)
                        {
                            controlDesigner.InvokeDestroyControl();
                        }
                    }
                }
            }
        }

        #endregion

        #region IAdapterInterrogationService Members

        public void StartRecording()
        {
            // Recording must be set before Interrogate, because the background task reads it to
            // choose StartInterrogation's first argument.
            mInterrogationService.Recording = true;
            Interrogate(InterrogationStatus.Start);
        }

        public void StopRecording()
        {
            // Stopping recording and stopping interrogation follow the same path; Recording is
            // left as it was.
            Interrogate(InterrogationStatus.Stop);
        }

        public void StartInterrogation()
        {
            mInterrogationService.Recording = false;
            Interrogate(InterrogationStatus.Start);
        }

        public void StopInterrogation()
        {
            Interrogate(InterrogationStatus.Stop);
        }

        #endregion

        #region IPostUndoTransaction Members

        public event UndoTransactionEventHandler UndoCompleted;

        public void OnUndoTransaction(object sender, object obj, MemberDescriptor member, UndoType? undoType, IEnumerable<UndoInfo> transaction, IServiceProvider serviceProvider)
        {
            // Only the object, member, undo type and transaction are forwarded; the sender and
            // serviceProvider arguments are not passed on.
            if (UndoCompleted != null)
                UndoCompleted(this, new UndoTransactionEventArgs(obj, member, undoType, transaction));

        }

        #endregion

        #region ICustomCommandInvoker Members

        /// <summary>
        /// Delete is claimed only when the primary selection is an ITargetFactory that reports
        /// IsCreated, so InvokeCommand can refuse it.
        /// </summary>
        public bool HandlesCommand(CustomCommandType command)
        {
            if (command == CustomCommandType.Delete)
            {
                ITargetFactory target = mSelectionService.PrimarySelection as ITargetFactory;
                if (target != null && target.IsCreated)
                    return true;
            }
            return false;
        }

        public bool IsCommandSupported(CustomCommandType command)
        {
            if (command == CustomCommandType.Delete)
            {
                ITargetFactory target = mSelectionService.PrimarySelection as ITargetFactory;
                if (target != null && target.IsCreated)
                    return true;

                return true;
            }
            return true;
        }

        /// <summary>
        /// No deletion happens here; for a created factory the user is only told to stop
        /// interrogation first.
        /// </summary>
        public void InvokeCommand(CustomCommandType command)
        {
            if (command == CustomCommandType.Delete)
            {
                ITargetFactory target = mSelectionService.PrimarySelection as ITargetFactory;
                if (target != null && target.IsCreated)
                {
                    mExtendedUIService?.ShowMessage("Factories cannot be deleted during interrogation. Please stop interrogation in order to delete factory.", "Cannot Delete Factory");
                }
            }
        }

        #endregion
    }
}
