/*
 * Keeps the list of open designer tabs, identified by file path, and tracks which one is active.
 * It drives opening, closing, saving and dirty checks through the workspace index, a tabs service
 * and the message service. Most state changes are reported twice: once to each IDesignerEvents
 * subscriber, each call wrapped by the safe invoker, and once through a matching .NET event.
 * Opening has two phases: Open adds the path and raises the opening notifications, and the view
 * later calls NotifyOpened, which stores its data in the index. Id-based methods look the Id up in
 * the index and then call the path-based methods. Workspace callbacks close every designer when
 * the workspace closes and rewrite stored paths when items are renamed.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Marked for singleton registration, so the designer list and active-designer fields below are
	/// one shared state for every caller.
	/// </summary>
	[Registration(RegistrationType.Singleton)]
	public class DesignerService : IDesignerService, IDesignerIndexService, IWorkspaceEvents
	{
		#region Fields

		private readonly ILogger mLogger;
		private readonly IDIProvider mDIProvider;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IWorkspaceService mWorkspaceService;

		private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;
		private readonly IContentSerializer mContentSerializer;
		private readonly IMessageService mMessageService;
		private readonly IUIThreadInvoker mUIThreadInvoker;
		private readonly IApplicationUIService mApplicationUIService;
		private readonly IFileService mFileService;
		/// <summary>
		/// Not readonly because CanOpenDesigner resolves it from the DI provider on first use.
		/// </summary>
		private ICapabilitiesService mCapabilitiesService;
		private readonly ISafeInvoker mSafeInvoker;
		/// <summary>
		/// Paths in the order they were opened. Lookups against it use ordinal case-insensitive
		/// comparison, so paths that differ only in case count as the same designer.
		/// OPEN_TABS_LIMIT caps the count at 25; the capacity of 10 only sizes the list.
		/// </summary>
		private readonly List<string> mDesigners = new List<string>(10);
		private string mActiveDesignerFileName;
		/// <summary>
		/// Holds the designer that was active before a background open (activate false), so
		/// NotifyOpened can switch back to it. The separate flag is needed because the saved name
		/// may itself be null, and it makes only the first background open before a restore record
		/// the name.
		/// </summary>
		private string mOriginalActiveDesignerFileName;
		private bool mOriginalActiveDesignerFileNameSet = false;
		private const string DESIGNER_NOT_FOUND = "Designer is not found: {0}";

		/// <summary>
		/// While true, Close skips CanClose, so CloseAll can close each tab without asking about it
		/// again. CloseAll resets it in a finally block.
		/// </summary>
		protected internal bool mClosingAll = false;
		/// <summary>
		/// True only during CloseDesignerWithoutSaving, and only when that designer was dirty; it
		/// makes DesignerClosed report the designer as not saved.
		/// </summary>
		private bool mClosingDirtyDesigner = false;
		private const int OPEN_TABS_LIMIT = 25;
		#endregion

		#region Constructors

		public DesignerService(ILogger logger,
							   IDIProvider diProvider,
							   ISubscriberService<IDesignerEvents> subscription,
							   IWorkspaceIndexService workspaceIndexService,
							   IContentSerializer contentSerializer,
							   IMessageService messageService,
							   IUIThreadInvoker uiThreadInvoker,
							   IApplicationUIService applicationUIService,
							   ISafeInvoker safeInvoker,
							   IFileService fileService,
							   IWorkspaceService workspaceService,
							   IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService)
		{
			mLogger = logger;
			mDIProvider = diProvider;
			Subscription = subscription;
			mWorkspaceIndexService = workspaceIndexService;
			mContentSerializer = contentSerializer;
			mMessageService = messageService;
			mUIThreadInvoker = uiThreadInvoker;
			mApplicationUIService = applicationUIService;
			mSafeInvoker = safeInvoker;
			mFileService = fileService;
			mWorkspaceService = workspaceService;
			mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;
			// Registers this instance for workspace callbacks, so closing the workspace runs
			// CloseAll and renames update the stored paths.
			mWorkspaceService.Subscription.SubscribeEvents(this);
		}

		#endregion
		#region Properties

		protected internal string ActiveDesignerFileName
		{
			get
			{
				return mActiveDesignerFileName;
			}
			set
			{
				// String == is ordinal and case-sensitive, so a value that differs only in case
				// still counts as a change and raises every notification.
				if (mActiveDesignerFileName == value)
					return;

				var oldValue = mActiveDesignerFileName;
				var oldFileInfo = GetFileInformation(oldValue);
				var newFileInfo = GetFileInformation(value);

				// Raised before the field changes, so ActiveDesignerChanging handlers still see
				// the old name from GetActiveFileName. Subscribers and ActiveDesignerChanged run
				// after the change. A null value is allowed and yields null file information.
				mSafeInvoker.InvokeDelegate(this, ActiveDesignerChanging, new DesignerChangedFileInformationEventArgs(newFileInfo, oldFileInfo));

				mActiveDesignerFileName = value;
				mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"Active designer changed to '{mActiveDesignerFileName}'");

				Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
				{
					s.NotifyActiveDesignerChanged(oldValue, value);
				}));

				mSafeInvoker.InvokeDelegate(this, ActiveDesignerChanged, new DesignerChangedFileInformationEventArgs(newFileInfo, oldFileInfo));
			}
		}		

		public ISubscriberService<IDesignerEvents> Subscription { get; }

		#endregion
		#region Public methods		

		public string GetActiveFileName() => ActiveDesignerFileName;

		/// <summary>
		/// Returns a copy, so callers can enumerate it while designers open or close.
		/// </summary>
		public IEnumerable<string> GetFiles() => new List<string>(mDesigners);		

		public void NotifyActivated(string fileName)
		{
			// An empty name clears the active designer. A name that is not open is ignored.
			if (string.IsNullOrEmpty(fileName))
			{
				ActiveDesignerFileName = null;
				return;
			}
			if (mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				if (ActiveDesignerFileName != fileName)
					mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"File '{fileName}' designed activated");
				// Stores the caller's casing, which may differ from the casing kept in mDesigners.
				ActiveDesignerFileName = fileName;
			}
		}

		/// <summary>
		/// Returns true without raising any notification when the path is already open. Returns
		/// false when the tab limit is reached, or when a non-asset file shares its Id with an open
		/// designer.
		/// </summary>
		public bool Open(string fileName, bool activate = true)
		{
			if (string.IsNullOrEmpty(fileName))
				return false;

			// If the designer already open, set it active
			if (mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				if (activate)
					ActiveDesignerFileName = fileName;
				return true;
			}

			// Ensure we don't open too many designers
			if (mDesigners.Count >= OPEN_TABS_LIMIT)
			{
				mMessageService.ShowMessage($"You have reached the limit of {OPEN_TABS_LIMIT} tabs open at once. To open another tab you must close a tab.");
				return false;
			}

			// Get the file information
			var fileInfo = GetFileInformation(fileName);

			// Ensure we don't open a duplicate Id
			if (fileInfo != null && !mWorkspaceAssetCapabilitiesService.IsAssetItem(fileInfo.Path))
			{
				// Looks up index information for every open path, so the cost grows with the
				// number of tabs. Any open path with the same Id blocks opening this one under a
				// second path.
				var existingFile = mDesigners.FirstOrDefault(path => GetFileInformation(path)?.Id == fileInfo.Id);
				if (existingFile != null)
				{
					mMessageService.ShowMessage("A designer with the same Id is already open, path to open designer:\n\n" + existingFile);
					return false;
				}
			}

			// Added before the notifications, so subscribers already see the new path in GetFiles.
			mDesigners.Add(fileName);
			mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"Opening '{fileName}' designer");

			Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
			{
				s.NotifyDesignerOpening(fileName, mWorkspaceIndexService.IsFileReadOnly(fileName), activate);
			}));

			mSafeInvoker.InvokeDelegate(this, DesignerOpening, new FileInformationEventArgs(fileInfo));

			var prevFileName = ActiveDesignerFileName;
			// The new designer is always made active, even when activate is false, so the view can
			// load it. For example, with A active, Open(B, false) makes B active and saves A, and
			// NotifyOpened for B then switches back to A.
			ActiveDesignerFileName = fileName;

			if (!activate && !mOriginalActiveDesignerFileNameSet)
			{
				mOriginalActiveDesignerFileNameSet = true;
				mOriginalActiveDesignerFileName = prevFileName;
			}

			// Refreshes the UI only after the list, the notifications and the active designer are
			// all updated.
			mApplicationUIService.UpdateUI();
			mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"Opening '{fileName}' designer UI update");
			return true;
		}

		
		public void NotifyOpened(string fileName, object viewModel)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));

			if (viewModel == null)
				throw new ArgumentNullException(nameof(viewModel));

			// The view model must implement IContentProviderViewModel. Its Data and Container are
			// stored in the index under fileName, and IsDesignerOpen later tests that Data.
			var vm = viewModel as IContentProviderViewModel;
			if (vm == null)
				throw new ArgumentException($"{viewModel} must be of {typeof(IContentProviderViewModel)} type.");

			mWorkspaceIndexService.UpdateData(fileName, vm.Data, vm.Container);

			var fileInfo = mWorkspaceIndexService.GetFileById(vm.Id);
			// Open made this file active, so this is normally true here even for a background
			// open. The saved designer is restored only after these notifications.
			var activate = fileInfo.Path.Equals(ActiveDesignerFileName, StringComparison.OrdinalIgnoreCase);
			Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
			{
				s.NotifyDesignerOpened(fileInfo.Path, mWorkspaceIndexService.IsFileReadOnly(fileInfo.Path), activate);
			}));

			mSafeInvoker.InvokeDelegate(this, DesignerOpened, new FileInformationEventArgs(fileInfo));
			mLogger.LogInformation<DesignerService>(ShellLoggerConsts.SHELL, $"Opened '{fileInfo.Path}' designer");

			// Finishes a background open by returning to the designer that was active before
			// Open(…, false).
			if (mOriginalActiveDesignerFileNameSet)
			{
				mOriginalActiveDesignerFileNameSet = false;
				ActiveDesignerFileName = mOriginalActiveDesignerFileName;
				mOriginalActiveDesignerFileName = null;
			}
		}

		public bool Close(string fileName, bool prompt)
		{
			// An empty name returns false, but a name that is not open throws. Callers that cannot
			// be sure the designer is open should check first, as CloseDesigner(id, true) does.
			if (string.IsNullOrEmpty(fileName))
				return false;
			if (!mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
				throw new ApplicationException($"File '{fileName}' is not open");

			bool saved = true;
			if (!mClosingAll && !CanClose(fileName, prompt, out saved))
				return false;

			mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"Closing '{fileName}' designer");
			mSafeInvoker.InvokeDelegate(this, DesignerClosing, new FileInformationEventArgs(GetFileInformation(fileName)));
			Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
			{
				s.NotifyDesignerClosing(fileName);
			}));

			// Clearing the index data is what makes IsDesignerOpen return false for this Id from
			// now on.
			mWorkspaceIndexService.UpdateData(fileName, null, null); 
			var i = mDesigners.FindIndex(d => d.Equals(fileName, StringComparison.OrdinalIgnoreCase));
			mDesigners.RemoveAt(i);
			// Picks the neighbouring tab. With [A,B,C], closing active B (i=1) leaves [A,C], and
			// index 1 selects C. Closing active C (i=2) leaves [A,B]; 2 is past the end, so B is
			// selected.
			if (string.Equals(fileName, ActiveDesignerFileName, StringComparison.OrdinalIgnoreCase))
			{
				if (mDesigners.Count == 0)
					ActiveDesignerFileName = null;
				else if (i > mDesigners.Count - 1)
					ActiveDesignerFileName = mDesigners[mDesigners.Count - 1];
				else
					ActiveDesignerFileName = mDesigners[i];
			}

			mLogger.LogInformation<DesignerService>(ShellLoggerConsts.SHELL, $"Closed '{fileName}' designer");
			Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
			{
				s.NotifyDesignerClosed(fileName);
			}));

			// saved is true unless CanClose prompted and the file was not saved, or a dirty
			// designer was closed without saving. During CloseAll it stays true because CanClose
			// is skipped.
			mSafeInvoker.InvokeDelegate(this, DesignerClosed, new DesignerClosedFileInformationEventArgs(GetFileInformation(fileName), !mClosingDirtyDesigner && saved));

			return true;
		}		

		public bool CanOpen(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return false;

			// Only checks that the file exists; whether a designer supports it is checked in
			// CanOpenDesigner.
			return mFileService.FileExists(fileName);
		}
		
		public bool CanClose(string fileName, bool prompt, out bool saved)
		{
			if (string.IsNullOrEmpty(fileName) || !mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				saved = false;
				return false;
			}

			var canClose = true;
			// Each subscriber votes. Because of the short-circuit &&, the subscribers after the
			// first refusal are not asked.
			Subscription.Subscribers.ForEach(s => canClose = canClose && mSafeInvoker.InvokeFunction(() =>
			{
				return s.NotifyDesignerCanClose(fileName);
			}));

			if (canClose)
			{
				var args = new CancellableFileInformationEventArgs(GetFileInformation(fileName), prompt);
				// Handlers can cancel and can also replace the prompt choice through args.Prompt.
				mSafeInvoker.InvokeDelegate(this, DesignerCanClose, args);
				if (args.Cancel)
				{
					canClose = false;
					prompt = args.Prompt;
				}
			}

			// Asks the user only when closing was refused and prompting is allowed. If the
			// confirmation returns true, the file is saved. Otherwise it is not saved, but it
			// still closes unless the user cancelled. When closing is refused without a prompt,
			// saved is still set to true and false is returned.
			if (!canClose && prompt)
			{
				bool cancel;
				if (mMessageService.ShowMessageConfirmation($"Save changes to the modified file?\r\n\r\n{System.IO.Path.GetFileName(fileName)}", out cancel))
					saved = Save(fileName);
				else
					saved = false;

				canClose = !cancel;
			}
			else
				saved = true;

			if (!canClose)
				mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, $"Designer '{fileName}' closure canceled");

			return canClose;
		}

		public bool CloseAll(bool prompt)
		{
			// Works on a reversed snapshot, so the newest tab closes first and Close can change
			// mDesigners during the loop.
			var files = Enumerable.Reverse(mDesigners.ToList());
			if (prompt)
			{
				// Calls CanClose with prompt false only to find which files refuse to close. This
				// is a deferred query, evaluated when counted.
				var dirty = files.Where(d => !CanClose(d, false, out _));
				var dirtyCount = dirty.Count();
				if (dirtyCount > 0)
				{
					// If the user declines without cancelling, the files are closed unsaved.
					if (mMessageService.ShowMessageConfirmation($"Save changes to {dirtyCount} modified file(s)?", out bool cancel))
						dirty.ForEach(d => Save(d));
					else if (cancel)
						return false;
				}
			}

			mClosingAll = true;
			try
			{
				// Each Close goes through the safe invoker. Its result is discarded, so CloseAll
				// returns true even if some closes fail.
				foreach (var file in files)
					mSafeInvoker.InvokeFunction(Close, file, false);
			}
			finally
			{
				mClosingAll = false;
			}
			ActiveDesignerFileName = null;
			return true;
		}

		/// <summary>
		/// Throws on an empty name. Returns false only when the index has no entry for the path;
		/// otherwise it returns true whatever InternalSave does.
		/// </summary>
		public bool Save(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));

			var fileInfo = GetFileInformation(fileName);
			if (fileInfo == null)
			{
				mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, $"Designer is not open: {fileName}");
				return false;
			}

			InternalSave(fileName, fileInfo, false);
			return true;
		}
		
		public bool SaveAll()
		{
			var result = true;
			// Collected before any save runs, so DesignersSaved lists the designers that were
			// dirty at the start.
			var dirty = mDesigners.Select(GetFileInformation).Where(i => i != null && IsDesignerDirty(i.Id)).ToList();
			foreach (var fileName in mDesigners.ToList())
			{
				var fileInfo = GetFileInformation(fileName);
				if (fileInfo == null)
				{
					mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, $"Designer is not open: {fileName}");
					result = false;
				}
				else
					result &= mSafeInvoker.InvokeFunction(InternalSave, fileName, fileInfo, true);
			}
			// Raised only when every save succeeded and at least one designer was dirty. Read-only
			// designers count as successes.
			if (result && dirty.Any())
				mSafeInvoker.InvokeDelegate(this, DesignersSaved, new SaveAllFileInformationEventArgs(dirty));
			return result;
		}

		public event SaveAllFileInformationEventHandler DesignersSaved;
		public event DesignerChangedFileInformationEventHandler ActiveDesignerChanging;
		public event DesignerChangedFileInformationEventHandler ActiveDesignerChanged;
		public event FileInformationEventHandler DesignerOpening;
		public event FileInformationEventHandler DesignerOpened;
		public event FileInformationEventHandler DesignerSaving;		
		public event DesignerSavedFileInformationEventHandler DesignerSaved;
		public event CancellableFileInformationEventHandler DesignerCanClose;
		public event FileInformationEventHandler DesignerClosing;
		public event DesignerClosedFileInformationEventHandler DesignerClosed;
		public event DesignerInitializedFileInformationEventHandler DesignerInitialized;
		public event FileInformationEventHandler DesignerChanged;



		#endregion
		#region IDesignerService members

		public FileInformation GetActiveDesigner()
		{
			var fileName = GetActiveFileName();
			return string.IsNullOrEmpty(fileName) ? null : mWorkspaceIndexService.GetFile(fileName);
		}

		/// <summary>
		/// Paths with no index entry are skipped, and the result is ordered newest first.
		/// </summary>
		public IEnumerable<FileInformation> GetOpenDesigners()
		{
			var designers = new List<FileInformation>(mDesigners.Count);
			var fileInfo = mWorkspaceIndexService.GetAllFiles();

			// ActiveDesignerFileName is the last open file so push it up to the top of the designers array so it is selected first
			foreach (var designer in Enumerable.Reverse(mDesigners))
			{
				var fileInfoDesigner = fileInfo.FirstOrDefault(f => f.Path.Equals(designer, StringComparison.OrdinalIgnoreCase));
				if (fileInfoDesigner != null)
					designers.Add(fileInfoDesigner);
			}
			return designers;
		}

		/// <summary>
		/// A deferred query that asks the tabs service about each designer when enumerated.
		/// </summary>
		public IEnumerable<FileInformation> GetDirtyDesigners()
			=> GetOpenDesigners().Where(d => IsDesignerDirty(d.Id));

		public bool AnyOpenDesigners() => mDesigners.Count > 0;

		public FileInformation GetDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			return mWorkspaceIndexService.GetFileById(id);
		}

		public bool IsDesignerOpen(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			// Open means the index holds Data for the Id. NotifyOpened sets that Data and Close
			// clears it, so a designer between Open and NotifyOpened is not yet open.
			var directory = GetDesigner(id);

			return directory?.Data != null;
		}

		public bool CanOpenDesigner(string id)
		{
			// Unlike the other Id checks, this also rejects a whitespace-only Id.
			if (string.IsNullOrWhiteSpace(id))
				throw new ArgumentNullException(nameof(id));
			
			var fileInfo = GetDesigner(id);			
			if (fileInfo == null)
				return false;

			// Resolved on first use and then cached in the field.
			if (mCapabilitiesService == null)
				mCapabilitiesService = this.mDIProvider.GetService<ICapabilitiesService>(true);

			return mCapabilitiesService.SupportsDesigner(fileInfo.Path) && CanOpen(fileInfo.Path);
		}

		public bool IsDesignerDirty(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			var fileInfo = GetDesigner(id);
			if (fileInfo == null)
				return false;

			// The tabs service is resolved again on every call.
			var tabsService = this.mDIProvider.GetInstance<IDesignerTabsService>();
			return tabsService.IsDesignerDirty(fileInfo.Path);
		}

		/// <summary>
		/// Only notifies subscribers. It raises no DesignerChanged event and does not check the
		/// read-only or dirty state.
		/// </summary>
		public void SetDesignerDirty(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			var fileInfo = GetDesigner(id);
			if (fileInfo != null)
			{
				Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
				{
					s.NotifyDesignerChanged(fileInfo.Path);
				}));
			}
		}

		public bool IsDesignerReadOnly(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			var fileInfo = GetDesigner(id);
			// False when the Id is unknown or has no path.
			return !string.IsNullOrEmpty(fileInfo?.Path) && mWorkspaceIndexService.IsFileReadOnly(fileInfo.Path);
		}

		public bool OpenDesigner(string id, bool activate = true)
		{
			// An empty Id clears the active designer and counts as success.
			if (string.IsNullOrEmpty(id))
			{
				ActiveDesignerFileName = null;
				return true;
			}

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}

			var activeFileInfo = GetActiveDesigner();
			if (activeFileInfo != null)
			{
				// When a designer is active, the asset capabilities service may map the Id to a
				// path relative to it. Otherwise the path from the index is used.
				var filePath = mWorkspaceAssetCapabilitiesService.GetFilePathById(id, activeFileInfo.Path);
				if (!string.IsNullOrEmpty(filePath))
				{
					return Open(filePath, activate);
				}
			}

			return Open(fileInfo.Path, activate);
		}

		public bool OpenDesigner(string id, string callingPath, bool activate = true)
		{
			// Both fallbacks call the other overload without activate, so they use its default of
			// true.
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(callingPath))
			{
				return OpenDesigner(id);
			}
			var filePath = mWorkspaceAssetCapabilitiesService.GetFilePathById(id, callingPath);
			if (string.IsNullOrEmpty(filePath))
			{
				return OpenDesigner(id);
			}
			return Open(filePath, activate);
		}

		public bool OpenDesignerByFilePath(string fileName, bool activate = true)
		{
			return Open(fileName, activate);
		}

		public bool CloseDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}
			// Prompts before closing. Close throws if this designer is not in the open list.
			return Close(fileInfo.Path, true);
		}
		
		public bool CloseDesigner(string id, bool checkOpen)
		{
			if (string.IsNullOrWhiteSpace(id))
				throw new ArgumentNullException(nameof(id));

			// Returning true for a designer that is not open avoids the exception Close would
			// throw.
			if (checkOpen && !IsDesignerOpen(id))
				return true;

			return CloseDesigner(id);
		}

		public bool CloseDesignerWithoutSaving(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			if (!IsDesignerOpen(id))
				return true;

			var designer = GetDesigner(id);
			var tabsService = this.mDIProvider.GetInstance<IDesignerTabsService>();
			try
			{
				// The dirty flag is cleared before Close runs CanClose, and prompt is false, so no
				// save question appears. The finally block resets the flag even if Close throws.
				mClosingDirtyDesigner = tabsService.IsDesignerDirty(designer.Path);
				if (mClosingDirtyDesigner)
					tabsService.ClearDesignerDirty(designer.Path);

				return Close(designer.Path, false);
			}
			finally
			{
				mClosingDirtyDesigner = false;
			}
		}

		public bool SaveDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}

			return Save(fileInfo.Path);
		}
		
		public bool SaveAllDesigners()
		{
			return SaveAll();
		}

		/// <summary>
		/// Only null is rejected; an empty Id goes to the index lookup. An unknown Id is logged,
		/// not thrown. Only the DesignerInitialized event is raised; subscribers are not called.
		/// </summary>
		public void NotifyDesignerInitialized(string id, IDIContainer container)
		{
			if (id == null)
				throw new ArgumentNullException(nameof(id));

			if (container == null)
				throw new ArgumentNullException(nameof(container));

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
				return;
			}

			mSafeInvoker.InvokeDelegate(this, DesignerInitialized, new DesignerInitializedFileInformationEventArgs(fileInfo, container));
		}

		public bool NotifyDesignerChanged(string id)
		{
			if (id == null)
				throw new ArgumentNullException(nameof(id));

			// Returns false for designers that are not open or not in the index.
			if (!IsDesignerOpen(id))
				return false;

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogWarning<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
				return false;
			}

			return NotifyDesignerChanged(fileInfo);
		}

		public bool NotifyDesignerChanged(FileInformation fileInfo)
		{
			if (fileInfo == null)
				throw new ArgumentNullException(nameof(fileInfo));

			// Returns false for read-only designers and for designers that are already dirty. So
			// subscribers and DesignerChanged fire once per change from a clean state: the first
			// edit returns true, and later edits before a save return false.
			if (IsDesignerReadOnly(fileInfo.Id))
				return false;

			var tabsService = this.mDIProvider.GetInstance<IDesignerTabsService>();
			if (tabsService.IsDesignerDirty(fileInfo.Path))
				return false;

			Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
			{
				s.NotifyDesignerChanged(fileInfo.Path);
			}));

			mSafeInvoker.InvokeDelegate(this, DesignerChanged, new FileInformationEventArgs(fileInfo));
			return true;
		}

		public void UpdateDesigner(string id, string caption)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));

			if (string.IsNullOrEmpty(caption))
				throw new ArgumentNullException(nameof(caption));

			var fileInfo = mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				mLogger.LogWarning<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
				return;
			}
			UpdateDesigner(fileInfo, caption);
		}

		public void UpdateDesigner(FileInformation fileInfo, string caption)
		{
			if (fileInfo == null)
				throw new ArgumentNullException(nameof(fileInfo));

			if (string.IsNullOrEmpty(caption))
				throw new ArgumentNullException(nameof(caption));

			// Forwards the caption to the tabs service, keyed by path.
			var tabsService = this.mDIProvider.GetInstance<IDesignerTabsService>();
			tabsService.UpdateDesignerCaption(fileInfo.Path, caption);
		}

		#endregion
		#region IWorkspaceEvents members

		public void NotifyWorkspaceOpening(string workspace)
		{
		}

		public void NotifyWorkspaceOpened(string workspace)
		{
		}

		public bool NotifyWorkspaceClosing(string workspace)
		{
			// Returns false only when the user cancels the save question in CloseAll.
			return CloseAll(true);
		}

		public void NotifyWorkspaceClosingCancelled(string workspace)
		{
		}

		public void NotifyWorkspaceClosed(string workspace)
		{
		}

		public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
		{
		}

		public void NotifyWorkspaceItemAdded(string path, ItemType type)
		{
		}

		public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
		{
			switch (type)
			{
				case ItemType.Directory:
					// A separator is appended to both paths, so a designer in a sibling folder
					// whose name starts the same, such as Forms2 when Forms is renamed, is not
					// matched. Each designer under the old folder keeps its relative path under
					// the new one.
					oldPath = oldPath.AddDirectorySeparator();
					newPath = newPath.AddDirectorySeparator();
					for (var i = 0; i < mDesigners.Count; i++)
					{
						if (mDesigners[i].StartsWith(oldPath, StringComparison.OrdinalIgnoreCase))
							mDesigners[i] = newPath + mDesigners[i].Substring(oldPath.Length);
					}
					if (mActiveDesignerFileName != null && mActiveDesignerFileName.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase))
						mActiveDesignerFileName = newPath + mActiveDesignerFileName.Substring(oldPath.Length);
					break;
				case ItemType.File:
				case ItemType.FileContainer:
					if (string.Equals(mActiveDesignerFileName, oldPath, StringComparison.OrdinalIgnoreCase))
						mActiveDesignerFileName = newPath;
					// Only the first matching entry is replaced; the list holds each path once.
					for (var i = 0; i < mDesigners.Count; i++)
					{
						if (mDesigners[i].Equals(oldPath, StringComparison.OrdinalIgnoreCase))
						{
							mDesigners[i] = newPath;
							break;
						}
					}
					break;
			}
		}

		public void NotifyWorkspaceItemDeleted(string path, ItemType type)
		{
		}

		#endregion
		#region Methods

		private FileInformation GetFileInformation(string fileName)
		{
			// Returns null for an empty name; otherwise it looks the path up in the index.
			return string.IsNullOrEmpty(fileName) ? null : mWorkspaceIndexService.GetFile(fileName);
		}

		private bool InternalSave(string fileName, FileInformation fileInfo, bool saveAll)
		{
			// Read-only designers count as saved, without raising any events or serializing.
			if (IsDesignerReadOnly(fileInfo.Id))
				return true;

			// The save steps run through the UI-thread invoker, in this order: DesignerSaving,
			// serialization of the content, the subscribers, then DesignerSaved with the saveAll
			// flag.
			mUIThreadInvoker.Invoke(() =>
			{
				mSafeInvoker.InvokeDelegate(this, DesignerSaving, new FileInformationEventArgs(fileInfo));
				mContentSerializer.SerializeContent(fileName);
				Subscription.Subscribers.ForEach(s => mSafeInvoker.InvokeAction(() =>
				{
					s.NotifyDesignerSaved(fileName);
				}));				
				mSafeInvoker.InvokeDelegate(this, DesignerSaved, new DesignerSavedFileInformationEventArgs(fileInfo: fileInfo, saveAll: saveAll));
			});
			return true;
		}

		#endregion
	}
}
