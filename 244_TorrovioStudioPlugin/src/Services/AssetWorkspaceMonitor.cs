using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.Plugin.Services
{
	/// <summary>
	/// Monitors asset workspace events, and reports on missing assets.
	/// </summary>
	[Service(typeof(IAssetWorkspaceMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
	[Service(typeof(IAssetReplacementStatusService), ServiceType.Singleton, SupportedContainers.Studio)]
	public class AssetWorkspaceMonitor : IAssetWorkspaceMonitor, IAssetReplacementStatusService, IStartupInitialization, IDisposable
	{
		#region Constants
		/// <summary>The file extension for an asset's e-tag digest file.</summary>
		protected internal const string ASSET_E_TAG_EXTENSION = ".etag";
		/// <summary>The file extension for an asset's md5 digest file.</summary>
		protected internal const string ASSET_MD5_EXTENSION = ".md5";
		#endregion Constants
		#region Member Variables
		private readonly IOriginalServiceProvider mOriginalServiceProvider;
		private readonly IAssetManager mAssetManager;
		private readonly IMessageService mMessageService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private IWorkspaceAssetIndexService mWorkspaceAssetIndexService;
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IAutomationDependencyService mAutomationDependencyService;
		private IDesignerIndexService mDesignerIndexService;
		private readonly IComponentDictionaryService mComponentDictionaryService;
		private IFileService mFileService;
		/// <summary>
		/// Set only after the user confirms a replacement in AssetAdding. AssetRemoving and
		/// AssetAdded act only for a path matching it, ignoring case. It is cleared by AssetAdded,
		/// AssetAddCancelled and Dispose.
		/// </summary>
		private string mReplacingAssetPath = null;
		/// <summary>
		/// Filled in AssetAdding with the old asset's control components that the dictionary
		/// already holds. AssetRemoving consumes it and sets it back to null.
		/// </summary>
		private List<IDesignComponent> mDesignComponentsToRemove;
		#endregion Member Variables
		#region Constructors
		public AssetWorkspaceMonitor(IOriginalServiceProvider originalServiceProvider,
									IWorkspaceAssetIndexService workspaceAssetIndexService,
									IAssetManager assetManager,
									IMessageService messageService,
									IWorkspaceIndexService workspaceIndexService,
									IComponentInfoService componentInfoService,
									IAutomationDependencyService automationDependencyService,
									IDesignerIndexService designerIndexService,
									IComponentDictionaryService componentDictionaryService)
		{
			mOriginalServiceProvider = originalServiceProvider;
			mAssetManager = assetManager;
			mMessageService = messageService;
			mWorkspaceIndexService = workspaceIndexService;
			mWorkspaceAssetIndexService = workspaceAssetIndexService;
			mComponentInfoService = componentInfoService;
			mAutomationDependencyService = automationDependencyService;
			mDesignerIndexService = designerIndexService;
			mComponentDictionaryService = componentDictionaryService;
		}
		#endregion Constructors
		#region Properties
		/// <summary>
		/// Public flag indicating whether the current process is in the middle of cleaning up an asset.  This is used to notify
		/// sources interested in the asset replacement process that the thread may not be available and to temporarily suppress updates.
		/// </summary>
		public bool CleaningUpAsset
		{
			get;
			private set;
		}
		#endregion Properties
		#region Events
		/// <summary>Raised after an asset is replaced.</summary>
		public event AssetReplacedEventHandler AssetReplaced;
		#endregion Events
		#region IStartupInitialization Implementation
		/// <summary>
		/// Initializes this services.
		/// </summary>
		public void Initialize()
		{
			// Handlers are attached here rather than in the constructor. Dispose detaches the same
			// set and then nulls both services, which is why those two fields are not readonly.
			mWorkspaceAssetIndexService.AssetAdding += WorkspaceAssetIndexService_AssetAdding;
			mWorkspaceAssetIndexService.AssetRemoving += WorkspaceAssetIndexService_AssetRemoving;
			mWorkspaceAssetIndexService.AssetRemoved += WorkspaceAssetIndexService_AssetRemoved;
			mWorkspaceAssetIndexService.AssetAdded += WorkspaceAssetIndexService_AssetAdded;
			mWorkspaceAssetIndexService.AssetAddCancelled += WorkspaceAssetIndexService_AssetAddCancelled;

			mDesignerIndexService.DesignerInitialized += DesignerIndexService_DesignerInitialized;
			mDesignerIndexService.ActiveDesignerChanging += DesignerIndexService_ActiveDesignerChanging;
			mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;
		}

		public void Dispose()
		{
			// Clear out cached asset path
			mReplacingAssetPath = null;

			if (mWorkspaceAssetIndexService != null)
			{
				mWorkspaceAssetIndexService.AssetAdding -= WorkspaceAssetIndexService_AssetAdding;
				mWorkspaceAssetIndexService.AssetRemoving -= WorkspaceAssetIndexService_AssetRemoving;
				mWorkspaceAssetIndexService.AssetRemoved -= WorkspaceAssetIndexService_AssetRemoved;
				mWorkspaceAssetIndexService.AssetAdded -= WorkspaceAssetIndexService_AssetAdded;
				mWorkspaceAssetIndexService.AssetAddCancelled -= WorkspaceAssetIndexService_AssetAddCancelled;
				mWorkspaceAssetIndexService = null;
			}

			if (mDesignerIndexService != null)
			{
				mDesignerIndexService.DesignerInitialized -= DesignerIndexService_DesignerInitialized;
				mDesignerIndexService.ActiveDesignerChanging -= DesignerIndexService_ActiveDesignerChanging;
				mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
				mDesignerIndexService = null;
			}
		}
		#endregion IStartupInitialization Implementation

		#region Event Handlers
		/// <summary>
		/// Called when an asset is being added to the project. This is used to check if an asset is being replaced and offers the
		/// user the option to cancel the operation.
		/// </summary>
		/// <param name="sender">Event sender object.</param>
		/// <param name="e">Cancellable asset event args.</param>
		private void WorkspaceAssetIndexService_AssetAdding(object sender, CancellableAssetEventArgs e)
		{
			// Get the asset name from the file path.
			string assetName = GetCoreFileService().GetFileNameWithoutExtension(e.Path);
			// A path without a file name lets the add continue with no prompt and no replacement
			// tracking.
			if (string.IsNullOrWhiteSpace(assetName))
			{
				return;
			}

			// Get the version of the new asset
			Version newVersion = mAssetManager.GetAssetFileVersion(e.Path);
			// Without a readable version the add also continues silently. The version read from
			// e.Path is shown as the existing one, and e.Version as the incoming one.
			if (newVersion == null)
			{
				return;
			}

			// Check if an existing asset with the same name exists in the current project
			IEnumerable<string> assetFiles = mAssetManager.GetAllAssetFiles(e.Path);
			// This is a deferred query. It is enumerated three times below and reruns the filter
			// against GetAllFiles on each pass.
			IEnumerable<FileInformation> childInfos = mWorkspaceIndexService.GetAllFiles()
				.Where(f => assetFiles.Contains(f.Path, StringComparer.OrdinalIgnoreCase));
			string impactMessage;
			GetDependenciesImpactMessage(childInfos, out impactMessage);
			// A declined confirmation cancels the add and returns before any replacement state is
			// recorded.
			e.Cancel = !mMessageService.ShowMessageConfirmation(
					$"'{assetName}' asset version '{newVersion}' already exists.\r\n" +
					$"{impactMessage}\r\n" +
					$"Do you wish to replace it with version '{e.Version}'?");
			if (e.Cancel)
			{
				return;
			}

			// Track that this asset was actually replaced, and not just loaded
			mReplacingAssetPath = e.Path;

			// Notify the asset index that this asset is being replaced.
			mWorkspaceAssetIndexService.NotifyAssetReplacing(e.Path);

			// Close any design containers associated with the old DLL
			childInfos
				.Where(f => !string.IsNullOrEmpty(f.Id))
				.Select(f => f.Id)
				.ForEach(id => mDesignerIndexService.CloseDesigner(id, true));

			// Cache the designer controls that are being replaced
			mDesignComponentsToRemove = new List<IDesignComponent>();
			// Only control entries found in the component dictionary are cached. Other file types
			// and unknown ids are skipped.
			childInfos.ForEach(info =>
			{
				if (info.Type != DesignerType.Control)
				{
					return;
				}
				// Get the design component via the cached service
				if (!mComponentDictionaryService.TryGet(new ComponentIdentity(info.Id), out IDesignComponent designComp))
				{
					return;
				}
				// Cache for later
				mDesignComponentsToRemove.Add(designComp);
			});
		}

		private void WorkspaceAssetIndexService_AssetRemoving(object sender, AssetEventArgs e)
		{
			// Removals outside a confirmed replacement are ignored. mReplacingAssetPath is left
			// set here so AssetAdded can still match the same path.
			if (!e.Path.Equals(mReplacingAssetPath, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			// The finally block resets CleaningUpAsset and drops the cached list even if a removal
			// throws, so the flag never stays raised.
			try
			{
				// Set flag so others can be notified and either wait or suspend their operations
				CleaningUpAsset = true;
				// Remove the cached designer controls being replaced
				mDesignComponentsToRemove
					.ForEach(designComp => mComponentDictionaryService.RemoveDesignComponent(designComp));
			}
			finally
			{
				// Clean up cached designer controls
				mDesignComponentsToRemove = null;

				// No longer cleaning up
				CleaningUpAsset = false;
			}
		}

		/// <summary>
		/// Called when an asset has been added to the project. This is used to raise an event so that it can be handled by services
		/// that rely on the successful add of an asset.
		/// </summary>
		/// <param name="sender">Event sender object.</param>
		/// <param name="e">Asset event args.</param>
		private void WorkspaceAssetIndexService_AssetAdded(object sender, AssetEventArgs e)
		{
			// Clearing the path before raising AssetReplaced means the event fires once per
			// confirmed replacement.
			if (!e.Path.Equals(mReplacingAssetPath, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// Raise event now that asset is replaced
			mReplacingAssetPath = null;
			AssetReplaced?.Invoke(this, new AssetReplacedEventArgs(e.Path));
		}

		private void WorkspaceAssetIndexService_AssetAddCancelled(object sender, EventArgs e)
		{
			// A cancelled add discards the pending replacement so later removals of that path are
			// not treated as part of it.
			mReplacingAssetPath = null;
		}

		/// <summary>
		/// Called after the asset was removed from the index. Removes the asset file and its helper files from disk.
		/// </summary>
		/// <param name="sender">Event sender object.</param>
		/// <param name="e">Asset event args.</param>
		private void WorkspaceAssetIndexService_AssetRemoved(object sender, AssetEventArgs e)
		{
			// We need to make sure to remove the dependent asset files associated with this design.
			// We do this by removing both the actual asset file and any helper files (e-tag, md5).
			if (GetCoreFileService().FileExists(e.Path))
			{
				GetCoreFileService().DeleteFile(e.Path);
			}

			// Helper files are named by appending the extension to the full asset path, e.g.
			// "Lib.dll" gives "Lib.dll.etag" and "Lib.dll.md5". Each file is deleted only if
			// present, and this runs for every removal, not only replacements.
			var assetETagFilePath = e.Path + ASSET_E_TAG_EXTENSION;
			if (GetCoreFileService().FileExists(assetETagFilePath))
			{
				GetCoreFileService().DeleteFile(assetETagFilePath);
			}

			var assetFilePath = e.Path + ASSET_MD5_EXTENSION;
			if (GetCoreFileService().FileExists(assetFilePath))
			{
				GetCoreFileService().DeleteFile(assetFilePath);
			}
		}

		/// <summary>Returns an instance of the core file service.</summary>
		private IFileService GetCoreFileService()
		{
			// Manual DI injection required due to type conflict with core and toolbox file service. At this
			// point, the container should have been initialized so injection is available.
			return mFileService = mFileService ?? mOriginalServiceProvider.GetInstance<IFileService>();
		}

		/// <summary>Builds the afffected automations message for the given file informations</summary>
		/// <param name="childInfos">File infos of affected children.</param>
		/// <param name="message">Affected automations message.</param>
		private void GetDependenciesImpactMessage(IEnumerable<FileInformation> childInfos, out string message)
		{
			// The message stays empty when no outside dependencies are found, so the prompt only
			// gains a blank line.
			message = string.Empty;

			List<ComponentIdentity> dependencies = new List<ComponentIdentity>();
			foreach (FileInformation info in childInfos)
			{
				if (info != null && info.Type == DesignerType.Control)
				{
					// Get all dependencies of the control that lie outside the replaced asset
					dependencies.AddRange(
						mAutomationDependencyService.GetDependencies(new ComponentIdentity(info.Id))
							.Where(dependency => childInfos.All(c => new ComponentIdentity(c.Id) != dependency) &&
												!dependencies.Contains(dependency)));
				}
			}

			if (dependencies.Any())
			{
				// Compose message with components being caught in the replace asset process
				message += $"\r\nUpdating it may break the following automations:\r\n\r\n";
				// Adds one name per line. With dependencies named A and B the text ends
				// "...automations:\r\n\r\nA\r\nB\r\n".
				message = dependencies.Aggregate(message, (current, dependency) => current + string.Format("{0}\r\n", mComponentInfoService.GetName(dependency)));
			}
		}

		/// <summary>
		/// Fixes the designer to include assembly name in the designer title for components in asset
		/// </summary>
		private void DesignerIndexService_DesignerInitialized(object sender, FileInformationEventArgs e)
		{
			// Only control designers whose file is an asset item get a prefixed title.
			if (e.FileInfo == null ||
				e.FileInfo.Type != DesignerType.Control ||
				!mAssetManager.IsAssetItem(e.FileInfo.Path))
			{
				return;
			}

			string directoryName = Path.GetDirectoryName(e.FileInfo.Path);
			string containerPath = mAssetManager.GetContainerItemPath(e.FileInfo.Path);
			// No rename happens when there is no container, or when the file sits directly in the
			// container's own directory.
			if (string.IsNullOrEmpty(containerPath) ||
				directoryName.Equals(containerPath, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// The title is the container file name without its extension plus the component name,
			// e.g. container "Lib.pkg" and component "Button" give "Lib.Button".
			string displayName = Path.GetFileNameWithoutExtension(
				containerPath) + "." + mComponentInfoService.GetName(new ComponentIdentity(e.FileInfo.Id));
			mDesignerIndexService.UpdateDesigner(e.FileInfo, displayName);
		}

		private void DesignerIndexService_ActiveDesignerChanging(object sender, DesignerChangedFileInformationEventArgs e)
		{
			if (e.OldFileInfo == null ||
				e.OldFileInfo.Type != DesignerType.Control ||
				!mAssetManager.IsAssetItem(e.OldFileInfo.Path))
			{
				return;
			}

			// The dictionary entry for the outgoing asset control is removed here.
			// ActiveDesignerChanged then re-adds the instance held by that designer's container.
			mComponentDictionaryService.RemoveDesignComponent(new ComponentIdentity(e.OldFileInfo.Id));
		}

		private void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
		{
			if (e.OldFileInfo == null ||
				e.OldFileInfo.Type != DesignerType.Control ||
				!mAssetManager.IsAssetItem(e.OldFileInfo.Path))
			{
				return;
			}

			var designComponent = e.OldFileInfo.DesignerContainer?.GetService<IDesignComponent>(false);
			if(designComponent != null)
			{
				// The entry is re-added only when the old designer's container still supplies a
				// design component.
				mComponentDictionaryService.AddDesignComponent(designComponent, true);
			}
		}
		#endregion Event Handlers
	}
}
