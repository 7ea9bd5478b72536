/*
 * Keeps dependency usages current by passing designer and component events, together with the
 * current automator, to the dependency maintenance service. Initialize attaches the loader,
 * designer index and dictionary handlers. The add and change handlers are attached only by the
 * first loader initialization. Dispose detaches every handler, and only on its first call. All
 * handlers share mAutomator, which is set by loader initialization and by active-designer changes;
 * the add, change and designer-open handling does nothing while it is null.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.Core.ComponentServices;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Service responsible for maintaining global dependencies between components.
	/// </summary>
	[Service(typeof(IComponentDependencyManagementService), ServiceType.Singleton, SupportedContainers.Designer)]
	public class ComponentDependencyManagementService : IComponentDependencyManagementService, IStartupInitialization
	{
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IComponentDictionaryService mComponentDictionaryService;
		private readonly IDependencyMaintenanceService mDependencyMaintenanceService;
		private readonly IDesignComponentLoader mDesignComponentLoader;
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IGlobalComponentChangeService mGlobalComponentChangeService;
		/// <summary>
		/// Set by the first loader initialization so that the add and change handlers are attached
		/// only once.
		/// </summary>
		private bool mInitialized;
		/// <summary>
		/// Makes Dispose detach handlers only on its first call; later calls return at once.
		/// </summary>
		private bool mDisposing;
		/// <summary>
		/// Automator handed to the maintenance service; null when the active designer is not an
		/// automation designer or its automator could not be found.
		/// </summary>
		private IAutomator mAutomator;

		public ComponentDependencyManagementService(IComponentInfoService componentInfoService,
			IComponentDictionaryService componentDictionaryService,
			IDependencyMaintenanceService dependencyMaintenanceService,
			IDesignComponentLoader designComponentLoader,
			IDesignerIndexService designerIndexService,
			IGlobalComponentChangeService globalComponentChangeService)
		{
			mComponentInfoService = componentInfoService;
			mComponentDictionaryService = componentDictionaryService;
			mDependencyMaintenanceService = dependencyMaintenanceService;
			mDesignComponentLoader = designComponentLoader;
			mDesignerIndexService = designerIndexService;
			mGlobalComponentChangeService = globalComponentChangeService;
		}

		/// <summary>
		/// Must run before the loader raises Initialized, because ComponentAdded and
		/// ComponentChanged are attached only from that handler.
		/// </summary>
		public void Initialize()
		{
			mDesignComponentLoader.Initialized += DesignComponentLoader_Initialized;
			mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;
			mDesignerIndexService.DesignerOpened += DesignerIndexService_DesignerOpened;
			mComponentDictionaryService.ComponentRemoving += OnComponentRemoving;
		}

		public void Dispose()
		{
			if (mDisposing)
			{
				return;
			}
			mDisposing = true;

			mDesignComponentLoader.Initialized -= DesignComponentLoader_Initialized;
			mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
			mDesignerIndexService.DesignerOpened -= DesignerIndexService_DesignerOpened;
			mComponentDictionaryService.ComponentRemoving -= OnComponentRemoving;
			mGlobalComponentChangeService.ComponentAdded -= OnComponentAdded;
			mGlobalComponentChangeService.ComponentChanged -= OnComponentChanged;
		}

		protected internal void DesignComponentLoader_Initialized(object sender, DesignComponentEventArgs e)
		{
			// A design component that is not an automator leaves the current automator unchanged,
			// but it still triggers the one-time attachment below.
			IAutomator automator = e.DesignComponent as IAutomator;
			if (automator != null)
			{
				mAutomator = automator;
			}

			if (mInitialized)
			{
				return;
			}

			mGlobalComponentChangeService.ComponentAdded += OnComponentAdded;
			mGlobalComponentChangeService.ComponentChanged += OnComponentChanged;
			mInitialized = true;
		}

		protected internal void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
		{
			// Switching to a missing or non-automation designer clears the automator, which
			// suspends the add, change and open handling until an automator is known again.
			if (e.NewFileInfo == null || e.NewFileInfo.Type != DesignerType.Automation)
			{
				mAutomator = null;
				return;
			}

			IAutomator automator;
			// The automator is looked up under the designer file's Id; if the dictionary has no
			// automator for that identity, the automator is cleared as well.
			if (!mComponentDictionaryService.TryGet(new ComponentIdentity(e.NewFileInfo.Id), out automator))
			{
				mAutomator = null;
				return;
			}

			mAutomator = automator;
		}

		protected internal void DesignerIndexService_DesignerOpened(object sender, FileInformationEventArgs e)
		{
			// Works on the automator chosen by the active-designer or loader handlers, not on one
			// looked up from the opened file's Id.
			if (mAutomator == null || e.FileInfo == null || e.FileInfo.Type != DesignerType.Automation)
			{
				return;
			}

			// If dependencies haven't been maintained, for example, UsageContext wasn't set during a build/build all
			// because Visual Studio was closed before a build was made, then check and update the dependency usages.
			mDependencyMaintenanceService.UpdateAllDependencyUsages(mAutomator);
		}

		protected internal void OnComponentAdded(object sender, ComponentEventArgs e)
		{
			if (!(e.Component is IConnectableHost hasId))
			{
				return;
			}

			// Only connectable hosts reach this point, and ShouldUpdateDependency decides whether
			// this host's usage is recorded against the current automator.
			if (mAutomator != null && mDependencyMaintenanceService.ShouldUpdateDependency(hasId))
			{
				mDependencyMaintenanceService.UpdateNewComponentDependencyUsage(hasId.InstanceUniqueId, mAutomator);
			}
		}

		/// <summary>
		/// If this is an OS Automation that is being removed, we need to remove dependency usages that are pointing 
		/// to the users automation we are removing.
		/// </summary>
		protected internal void OnComponentRemoving(object sender, ComponentDictionaryEventArgs e)
		{
			// Connectable hosts and design components are skipped; removing any other component
			// refreshes the open automation usages for the ParentId of its unique id.
			if (e.Component is IConnectableHost || e.Component is IDesignComponent)
			{
				return;
			}

			ComponentIdentity uniqueId = mComponentInfoService.GetUniqueId(e.Component);
			mDependencyMaintenanceService.UpdateOpenAutomationDependencyUsages(uniqueId.ParentId);
		}

		protected internal void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			PropertyDescriptor propertyDescriptor = e.Member as PropertyDescriptor;
			if (propertyDescriptor == null)
			{
				return;
			}

			// Only InstanceUniqueId changes are handled, with an ordinal, case-sensitive
			// comparison; changes to other properties, or changes whose Member is not a property
			// descriptor, are ignored.
			if (string.Equals(propertyDescriptor.Name, "InstanceUniqueId"))
			{
				if (!(e.Component is IConnectableHost connectableHost))
				{
					return;
				}
				if (mAutomator != null && mDependencyMaintenanceService.ShouldUpdateDependency(connectableHost))
				{
					// For not yet supported scenarios like paste, update all Component's dependencies
					mDependencyMaintenanceService.UpdateNewComponentDependencyUsage(connectableHost.InstanceUniqueId, mAutomator);
				}
				return;
			}
		}
	}
}
