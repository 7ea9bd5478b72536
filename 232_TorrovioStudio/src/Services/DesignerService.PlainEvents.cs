using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
	using System;
	using System.IO;
	using System.Linq;
	using Torrovio.Core.Shared;
	using Torrovio.Core.Shared.Services;
	using Torrovio.Shared;
	using Torrovio.Studio.Exports;
	using Torrovio.Studio.Shared;
	using Torrovio.Studio.Shared.Extensions;
	using Torrovio.Studio.Workspace;
	using Torrovio.Studio.Workspace.Models;

	/// <summary>
	/// Designer service
	/// </summary>
	[Registration(RegistrationType.Singleton)]
	public class DesignerService : IDesignerService, IDesignerIndexService, IWorkspaceEvents
	{
		#region Fields

		/// <summary>
		/// Specified logger.
		/// </summary>
		private readonly ILogger mLogger;

		/// <summary>
		/// Specified DI provider.
		/// </summary>
		private readonly IDIProvider mDIProvider;

		/// <summary>
		/// Specified workspace index service.
		/// </summary>
		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		/// <summary>
		/// Specified workspace service.
		/// </summary>
		private readonly IWorkspaceService mWorkspaceService;

		/// <summary>
		///     The workspace asset capabilities service.
		/// </summary>
		private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;

		/// <summary>
		/// Specified content serializer.
		/// </summary>
		private readonly IContentSerializer mContentSerializer;

		/// <summary>
		/// Specified message service.
		/// </summary>
		private readonly IMessageService mMessageService;

		/// <summary>
		/// Specified UI thread invoker.
		/// </summary>
		private readonly IUIThreadInvoker mUIThreadInvoker;

		/// <summary>
		/// Specified application UI service.
		/// </summary>
		private readonly IApplicationUIService mApplicationUIService;

		/// <summary>
		/// Specified file service.
		/// </summary>
		private readonly IFileService mFileService;

		/// <summary>
		/// Specified safe invoker.
		/// </summary>
		private readonly ISafeInvoker mSafeInvoker;

		/// <summary>
		/// List of open designers.
		/// </summary>
		private readonly List<string> mDesigners = new List<string>(10);

		/// <summary>
		/// Specifies active designer file name.
		/// </summary>
		private string mActiveDesignerFileName;

		/// <summary>
		/// Specified original active designer file name.
		/// </summary>
		private string mOriginalActiveDesignerFileName;

		/// <summary>
		/// Specified whether original active designer file name should be restored.
		/// </summary>
		private bool mOriginalActiveDesignerFileNameSet;

		/// <summary>
		/// Specifies whether all designers are being closed.
		/// </summary>
		protected internal bool mClosingAll;

		/// <summary>
		/// Message for missing designer.
		/// </summary>
		private const string DESIGNER_NOT_FOUND = "Designer is not found: {0}";

		/// <summary>
		/// Specifies the tabs limit in Develop studio.
		/// </summary>
		private const int OPEN_TABS_LIMIT = 25;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignerService"/> class.
		/// </summary>
		/// <param name="logger">logger</param>
		/// <param name="diProvider"> DI provider</param>
		/// <param name="subscription">   The subscription</param>
		/// <param name="workspaceIndexService">   The workspace index service</param>
		/// <param name="contentSerializer">Injected content serializer</param>
		/// <param name="messageService">Injected message service</param>
		/// <param name="uiThreadInvoker">Injected content UI thread invoker</param>
		/// <param name="applicationUIService">Injected application UI service</param>
		/// <param name="safeInvoker">Injected safe invoker</param>
		/// <param name="fileService">Injected file service</param>
		/// <param name="workspaceService">Injected workspace service.</param>
		/// <param name="workspaceAssetCapabilitiesService">The workspace asset capabilities service</param>
		public DesignerService(
			ILogger logger,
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

			// The service listens to its own workspace's events from construction on;
			// NotifyWorkspaceClosing routes workspace close through CloseAll, and
			// NotifyWorkspaceItemRenamed keeps open tab paths in step with renames.
			mWorkspaceService.Subscription.SubscribeEvents(this);
		}

		#endregion
		
		#region Properties

		/// <summary>
		/// Specifies currently active designer file name.
		/// </summary>
		protected internal string ActiveDesignerFileName 
		{ 
			get
			{
				return mActiveDesignerFileName;
			}

			set 
			{
				// The comparison is ordinal and case-sensitive, so switching between "A.xml" and
				// "a.xml" counts as a change and notifies subscribers, even though the tab list
				// itself matches names case-insensitively.
				if (mActiveDesignerFileName != value)
				{
					// The old name is captured before the field is overwritten so both the
					// subscriber call and the event can report the old and the new file; either
					// may be null when there was or will be no active tab.
					string oldActiveDesignerFileName = mActiveDesignerFileName;

					this.mActiveDesignerFileName = value;
					this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "Active designer changed to '" + mActiveDesignerFileName + "'");

					// notify the subscribers
					this.Subscription.Subscribers.ForEach(
						s => this.mSafeInvoker.InvokeAction(() => s.NotifyActiveDesignerChanged(oldActiveDesignerFileName, value)), 
						false);

					// notify the event subscribers
					var fileInformationOld = this.GetFileInformation(oldActiveDesignerFileName);
					// GetFileInformation returns null for a null or empty name, so clearing the
					// active designer raises the event with a null new file rather than throwing.
					var fileInformationNew = this.GetFileInformation(this.mActiveDesignerFileName);
					this.mSafeInvoker.InvokeDelegate(this, this.ActiveDesignerChanged, new DesignerChangedFileInformationEventArgs(fileInformationNew, fileInformationOld));
				}
			}
		}

		/// <summary>
		/// Subscribers to designer events.
		/// </summary>
		public ISubscriberService<IDesignerEvents> Subscription { get; }

		#endregion

		#region IDesignerService

		/// <summary>
		/// Gets currently active designer file name.
		/// </summary>
		/// <returns>Active designer file name or null if not found.</returns>
		public string GetActiveFileName()
		{
			return this.ActiveDesignerFileName;
		}

		/// <summary>
		/// Gets all open designer files.
		/// </summary>
		/// <returns>Collection of open designer files.</returns>
		public IEnumerable<string> GetFiles()
		{
			// A copy is returned so callers can enumerate while tabs are opened, closed or renamed
			// without the list being changed under them.
			return new List<string>(mDesigners);
		}

		/// <summary>
		/// Notifies designer service that file has been activated.
		/// </summary>
		/// <param name="fileName">Name of the file to be activated or null if no file selected.</param>
		public void NotifyActivated(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				// no file selected
				ActiveDesignerFileName = null;
				return;
			}

			// A name that is not among the open tabs is ignored, so the active designer stays as
			// it was instead of pointing at a file with no tab.
			if (mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				// file is being opened
				if (ActiveDesignerFileName != fileName)
				{
					this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "File '" + fileName + "' designed activated");
				}

				ActiveDesignerFileName = fileName;
			}
		}

		/// <summary>
		/// Opens existing designer
		/// </summary>
		/// <param name="fileName">File name to open.</param>
		/// <param name="activate">Specifies whether 'activate' the designer file.</param>
		/// <returns>True if open successfully.</returns>
		public bool Open(string fileName, bool activate = true)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// file already open
			if (mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				if (activate)
				{
					ActiveDesignerFileName = fileName;
				}
				return true;
			}

			// The limit is checked only after the already-open case, so re-activating an existing
			// tab still works when all 25 slots are in use; the 26th distinct file is refused with
			// a message.
			if (mDesigners.Count >= OPEN_TABS_LIMIT)
			{
				mMessageService.ShowMessage(string.Format("You have reached the limit of {0} tabs open at once. To open another tab you must close a tab.", OPEN_TABS_LIMIT));
				return false;
			}

			// try to get working file information
			var fileInfo = this.GetFileInformation(fileName);

			// Asset items are left out of the duplicate-Id check, so several asset files may share
			// an Id, but two other files with the same Id are never open together.
			if (fileInfo != null && !this.mWorkspaceAssetCapabilitiesService.IsAssetItem(fileInfo.Path))
			{
				// trying to open a designer with the same id
				var designerPath = mDesigners.FirstOrDefault(path => this.GetFileInformation(path)?.Id == fileInfo.Id);

				if (designerPath != null)
				{
					mMessageService.ShowMessage(
						"A designer with the same Id is already open, path to open designer:\n\n" + designerPath);
					return false;
				}
			}

			// add file to the list
			mDesigners.Add(fileName);

			this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "Opening '" + fileName + "' designer");

			// notify the subscribers
			this.Subscription.Subscribers.ForEach(
				s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerOpening(fileName, this.mWorkspaceIndexService.IsFileReadOnly(fileName), activate)), 
				false);

			// notify the event subscribers
			this.mSafeInvoker.InvokeDelegate(this, DesignerOpening, new FileInformationEventArgs(fileInfo));

			string oldActiveDesignerFileName = ActiveDesignerFileName;
			// The new file is always made active, even when activate is false, because
			// NotifyOpened decides whether to announce activation by comparing the opened path
			// with the active name.
			ActiveDesignerFileName = fileName;

			// 032529: save the original active designer and restore it after 'DesignerOpened' notification is received
			if (!activate && !mOriginalActiveDesignerFileNameSet)
			{
				mOriginalActiveDesignerFileNameSet = true;
				mOriginalActiveDesignerFileName = oldActiveDesignerFileName;
			}

			// update UI
			this.mApplicationUIService.UpdateUI();
			this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "Opening '" + fileName + "' designer UI update");

			// designer is now ready to load data notification will be provided by designer ui once loaded
			return true;
		}

		/// <summary>
		/// Notifies designer service that the designer has been opened.
		/// </summary>
		/// <param name="fileName">Designer file name.</param>
		/// <param name="viewModel">Designer view model.</param>
		public void NotifyOpened(string fileName, object viewModel)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			if (viewModel == null)
			{
				throw new ArgumentNullException(nameof(viewModel));
			}

			var contentProviderViewModel = viewModel as IContentProviderViewModel;
			if (contentProviderViewModel == null)
			{
				throw new ArgumentException($"{viewModel} must be of {typeof(IContentProviderViewModel)} type.");
			}

			// update data before notifying subscribers
			this.mWorkspaceIndexService.UpdateData(fileName, contentProviderViewModel.Data);

			// The file is resolved by the view model's Id rather than by fileName, so
			// notifications use the path the index holds for that Id.
			var fileInfo = this.mWorkspaceIndexService.GetFileById(contentProviderViewModel.Id);
			// When Open was called with activate false, the opened file is still the temporary
			// active name at this point, so this compares true; the saved original is restored
			// only afterwards.
			bool activate = fileInfo.Path.Equals(this.ActiveDesignerFileName, StringComparison.OrdinalIgnoreCase);

			// notify the subscribers
			this.Subscription.Subscribers.ForEach(
				s => this.mSafeInvoker.InvokeAction(
					() => s.NotifyDesignerOpened(fileInfo.Path, this.mWorkspaceIndexService.IsFileReadOnly(fileInfo.Path), activate)), 
				false);

			// notify the event subscribers
			this.mSafeInvoker.InvokeDelegate(this, DesignerOpened, new FileInformationEventArgs(fileInfo));

			this.mLogger.LogInformation<DesignerService>(ShellLoggerConsts.SHELL, "Opened '" + fileInfo.Path + "' designer");

			// The flag and saved name are cleared before the property is set so that a handler
			// reacting to the active-designer change starts from a clean state.
			if (mOriginalActiveDesignerFileNameSet)
			{
				mOriginalActiveDesignerFileNameSet = false;
				ActiveDesignerFileName = mOriginalActiveDesignerFileName;
				mOriginalActiveDesignerFileName = null;
			}
		}

		/// <summary>
		/// Closes existing designer.
		/// </summary>
		/// <param name="fileName">File name of the designer file to close.</param>
		/// <param name="prompt">Prompt to save if file has been changed.</param>
		/// <returns>True if close successfully.</returns>
		public bool Close(string fileName, bool prompt)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			if (!mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				// Closing a file that is not open is treated as a caller error and throws, unlike
				// an empty name, which just returns false.
				throw new ApplicationException("File '" + fileName + "' is not open");
			}

			// CanClose is skipped while CloseAll runs, so saved stays true for those files;
			// CloseAll has already dealt with pending changes in one prompt.
			bool saved = true; // true only if a file was closed and was saved at the same time		
			if (!mClosingAll && !CanClose(fileName, prompt, out saved))
			{
				return false;
			}

			this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "Closing '" + fileName + "' designer");

			// notify the event subscribers
			this.mSafeInvoker.InvokeDelegate(this, DesignerClosing, new FileInformationEventArgs(GetFileInformation(fileName)));

			// notify the subscribers
			this.Subscription.Subscribers.ForEach(s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerClosing(fileName)), false);

			// remove CI file from the list
			this.mWorkspaceIndexService.UpdateData(fileName, null);

			// get a designer located at the same position as this designer
			int designerIndex = mDesigners.FindIndex(d => d.Equals(fileName, StringComparison.OrdinalIgnoreCase));

			// The index is found ignoring case, like the earlier Contains check, so a name
			// differing only in case still removes the listed tab.
			mDesigners.RemoveAt(designerIndex);

			// activate another designer if currently activated designer is being closed
			if (string.Equals(fileName, ActiveDesignerFileName, StringComparison.OrdinalIgnoreCase))
			{
				if (mDesigners.Count == 0)
				{
					// no designers left
					ActiveDesignerFileName = null;
				}
				else if (designerIndex > mDesigners.Count - 1)
				{
					// activate the right-most designer
					ActiveDesignerFileName = mDesigners[mDesigners.Count - 1];
				}
				else
				{
					// activate a designer that was located at the same position as this one
					ActiveDesignerFileName = mDesigners[designerIndex];
				}
			}

			this.mLogger.LogInformation<DesignerService>(ShellLoggerConsts.SHELL, "Closed '" + fileName + "' designer");

			// notify the subscribers
			this.Subscription.Subscribers.ForEach(s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerClosed(fileName)), false);

			// notify the event subscribers
			this.mSafeInvoker.InvokeDelegate(this, DesignerClosed, new DesignerClosedFileInformationEventArgs(GetFileInformation(fileName), saved));

			return true;
		}

		/// <summary>
		/// Checks whether designer can be opened.
		/// </summary>
		/// <param name="fileName">Designer file name.</param>
		/// <returns>True if designer can be opened.</returns>
		public bool CanOpen(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// Only the file's existence on disk is checked; the tab limit and duplicate-Id rules
			// are applied only in Open.
			return this.mFileService.FileExists(fileName);
		}

		/// <summary>
		/// Checks whether designer can be closed.
		/// </summary>
		/// <param name="fileName">Designer file name.</param>
		/// <param name="prompt">Prompt to save if file has been changed.</param>
		/// <param name="saved">True if the file was saved.</param>
		/// <returns>True if close can be closed.</returns>
		public bool CanClose(string fileName, bool prompt, out bool saved)
		{
			// For a name that is not open, this returns false with saved false, so callers cannot
			// tell it apart from a refusal.
			if (string.IsNullOrEmpty(fileName) || !mDesigners.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				saved = false;
				return false;
			}

			// designer can close only if all other want to close
			bool canClose = true;
			// Evaluation short-circuits: once one subscriber refuses, the rest are not asked.
			this.Subscription.Subscribers.ForEach(s => canClose = canClose && this.mSafeInvoker.InvokeFunction(() => s.NotifyDesignerCanClose(fileName)), false);

			if (canClose)
			{
				// notify the event subscribers
				var args = new CancellableFileInformationEventArgs(GetFileInformation(fileName), prompt);
				this.mSafeInvoker.InvokeDelegate(this, DesignerCanClose, args);

				// Any event handler can veto by setting Cancel; handlers get the prompt flag so
				// they know whether the user will be asked.
				if (args.Cancel)
				{
					// someone canceled the closing
					canClose = false;
				}
			}

			// A refusal is treated as unsaved changes. With prompt true, the user can save,
			// discard, or cancel; with prompt false, the refusal stands.
			if (!canClose && prompt)
			{
				// prompt to save
				bool cancel;
				var message = "Save changes to the modified file?\r\n\r\n" + Path.GetFileName(fileName);
				if (this.mMessageService.ShowMessageConfirmation(message, out cancel))
				{
				 	// A Yes answer with a failed save still lets the tab close unless the dialog
				 	// reported cancel; saved then carries the failure to DesignerClosed.
				 	saved = Save(fileName);
				}
				else
				{
					saved = false;
				}

				// allow file to close unless user canceled the dialog
				canClose = !cancel;
			}
			else 
			{
				// When nothing objected, or the refusal stands without a prompt, saved is reported
				// as true, which is what DesignerClosed passes on.
				saved = true;
			}

			if (!canClose)
			{
				this.mLogger.LogDebug<DesignerService>(ShellLoggerConsts.SHELL, "Designer '" + fileName + "' closure canceled");
			}

			return canClose;
		}

		/// <summary>
		/// Closes all existing designers.
		/// </summary>
		/// <param name="prompt">Prompt to save if any file has been changed.</param>
		/// <returns>True if close successfully.</returns>
		public bool CloseAll(bool prompt)
		{
			// copy collection of open files in reverse order - most recently open first
			var openFiles = Enumerable.Reverse(mDesigners.ToList());

			// prompt to save all pending changes at once
			if (prompt)
			{
				bool saved;
				// This query is lazy: Count runs CanClose on every file, and the ForEach below
				// runs it again, so subscribers are asked twice and a file's state can differ
				// between the two passes.
				var pendingChanges = openFiles.Where(f => !CanClose(f, false, out saved));
				var count = pendingChanges.Count();
				if (count > 0)
				{
					// prompt the user if pending changes were found
					bool cancel;
					var message = $"Save changes to {count} modified file(s)?";
					// Answering No without cancelling falls through and closes everything,
					// discarding all pending changes.
					if (this.mMessageService.ShowMessageConfirmation(message, out cancel))
					{
						pendingChanges.ForEach(f => Save(f), false);
					}
					else if (cancel)
					{
						// cancel closure
						return false;
					}
				}
			}

			// prevent prompting again
			this.mClosingAll = true;
			try
			{
				// start closing from the last open file - some file types might be open in different
				// designers than their editing view and closing them may require closing the designer
				// as well, e.g. Work Instructions opens document analysis, entity and format files in
				// designers. Closing the files leaves empty designer tab open unless it is being 
				// closed specifically.
				foreach (var openFile in openFiles)
				{
					// Each close goes through the safe invoker so one failing or throwing close
					// does not stop the rest from closing.
					this.mSafeInvoker.InvokeFunction(Close, openFile, false);
				}
			}
			finally
			{
				// restore original prompt behaviour
				this.mClosingAll = false;
			}

			// ensure that active file name has been updated in case a file has failed to close
			ActiveDesignerFileName = null;

			// This returns true even when some files failed to close; false is returned only when
			// the user cancels the save prompt.
			return true;
		}

		/// <summary>
		/// Saves designer.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <returns>True if save successfully.</returns>
		public bool Save(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			var fileInfo = GetFileInformation(fileName);
			// Files unknown to the workspace index are counted as not open and return false.
			if (fileInfo == null)
			{
				this.mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer is not open: " + fileName);
				return false;
			}

			// not all files are editable
			if (IsDesignerReadOnly(fileInfo.Id))
			{
				// log for debugging purposes, but do not show the error since Save, SaveAll should work fluidly, just skip read-only
				this.mLogger.LogInformation<DesignerService>(ShellLoggerConsts.SHELL, "Cannot save read-only designer: " + fileName);
				// Read-only files report success so that SaveAll and the close prompts treat them
				// as done.
				return true;
			}

			// as per CINT-65056: this must be performed on UI thread
			this.mUIThreadInvoker.Invoke(new Action(() =>
				{
					// notify the event subscribers
					this.mSafeInvoker.InvokeDelegate(this, DesignerSaving, new FileInformationEventArgs(fileInfo));

					// this will merge changes from designer UI, designers are now responsible for updating view model Data property directly
					this.mContentSerializer.SerializeContent(fileName);

					// notify the event subscribers
					this.mSafeInvoker.InvokeDelegate(this, DesignerSaved, new FileInformationEventArgs(fileInfo));

					// notify the subscribers
					this.Subscription.Subscribers.ForEach(s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerSaved(fileName)), false);
				}));

			// The result of serialization is not checked here; true means only that the save
			// sequence was dispatched.
			return true;
		}

		/// <summary>
		/// Saves all designers.
		/// </summary>
		/// <returns>True if all designers have been saved successfully.</returns>
		public bool SaveAll()
		{
			bool success = true;
			foreach (string fileName in mDesigners)
			{
				// Save is called before the && so every file is attempted even after a failure;
				// the result is false if any one fails.
				success = mSafeInvoker.InvokeFunction(Save, fileName) && success;
			}
			return success;
		}

		/// <summary>
		/// Occurs when designer is initialized.
		/// </summary>
		public event FileInformationEventHandler DesignerInitialized;

		#endregion

		#region IDesignerIndexService

		/// <summary>
		/// Occurs when active designer has changed.
		/// </summary>
		public event DesignerChangedFileInformationEventHandler ActiveDesignerChanged;

		/// <summary>
		/// Occurs when designer is being opened.
		/// </summary>
		public event FileInformationEventHandler DesignerOpening;

		/// <summary>
		/// Occurs when designer has been opened.
		/// </summary>
		public event FileInformationEventHandler DesignerOpened;

		/// <summary>
		/// Occurs when designer is being saved.
		/// </summary>
		public event FileInformationEventHandler DesignerSaving;

		/// <summary>
		/// Occurs when designer has been saved.
		/// </summary>
		public event FileInformationEventHandler DesignerSaved;

		/// <summary>
		/// Occurs when designer is being checked to close.
		/// </summary>
		public event CancellableFileInformationEventHandler DesignerCanClose;

		/// <summary>
		/// Occurs when designer is being closed.
		/// </summary>
		public event FileInformationEventHandler DesignerClosing;

		/// <summary>
		/// Occurs when designer has been closed.
		/// </summary>
		public event DesignerClosedFileInformationEventHandler DesignerClosed;

		/// <summary>
		/// Gets currently active designer.
		/// </summary>
		/// <returns>Active designer or null if not found.</returns>
		public FileInformation GetActiveDesigner()
		{
			var designer = this.GetActiveFileName();
			if (string.IsNullOrEmpty(designer))
			{
				return null;
			}

			return this.mWorkspaceIndexService.GetFile(designer);
		}

		/// <summary>
		/// Gets file information about all open designers.
		/// </summary>
		/// <returns>File information collection of all open designers.</returns>
		public IEnumerable<FileInformation> GetOpenDesigners()
		{
			var designers = new List<FileInformation>(this.mDesigners.Count);

			// 024150: Open diagrams order not maintained if F4 to swap flow script to diagram view
			// it is neccessary to copy opened files collection first, otherwise collection will be modified before enumeration
			var files = this.mWorkspaceIndexService.GetAllFiles();

			// 029096 - Changed to most recent first
			foreach (string designer in Enumerable.Reverse(mDesigners))
			{
				var file = files.FirstOrDefault(f => f.Path.Equals(designer, StringComparison.OrdinalIgnoreCase));
				if (file != null)
				{
					designers.Add(file);
				}
			}

			return designers;
		}

		/// <summary>
		/// Checks whether any designers are open.
		/// </summary>
		/// <returns>True if at least one designer is open.</returns>
		public bool AnyOpenDesigners()
		{
			return mDesigners.Count > 0;
		}

		/// <summary>
		/// Gets a file information for designer.
		/// </summary>
		/// <param name="id">Designer id.</param>
		/// <returns>File information or null if not open.</returns>
		public FileInformation GetDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			return this.mWorkspaceIndexService.GetFileById(id);
		}

		/// <summary>
		/// Checks whether designer is open.
		/// </summary>
		/// <param name="id">Designer id.</param>
		/// <returns>True if open.</returns>
		public bool IsDesignerOpen(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = GetDesigner(id);
			// "Open" here means the index holds data for the Id, which NotifyOpened sets and Close
			// clears; it is not tied to membership in mDesigners.
			return fileInfo?.Data != null;
		}

		/// <summary>
		/// Checks whether designer is open and has unsaved changes.
		/// </summary>
		/// <param name="id">Designer id.</param>
		/// <returns>True if designer is open.</returns>
		public bool IsDesignerDirty(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			// The tabs service is resolved on each call instead of being injected.
			var tabsService = mDIProvider.GetInstance<IDesignerTabsService>();

			var fileInfo = GetDesigner(id);
			return fileInfo != null && tabsService.IsDesignerDirty(fileInfo.Path);
		}

		/// <summary>
		/// Sets dirty flag on the designer.
		/// </summary>
		/// <param name="id">Designer file id.</param>
		public void SetDesignerDirty(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = GetDesigner(id);
			if (fileInfo != null)
			{
				// notify the subscribers
				this.Subscription.Subscribers.ForEach(s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerChanged(fileInfo.Path)), false);
			}
		}

		/// <summary>
		/// Checks whether designer is readonly.
		/// </summary>
		/// <param name="id">Designer id.</param>
		/// <returns>True if readonly.</returns>
		public bool IsDesignerReadOnly(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = GetDesigner(id);
			return !string.IsNullOrEmpty(fileInfo?.Path) && this.mWorkspaceIndexService.IsFileReadOnly(fileInfo.Path);
		}

		/// <summary>
		/// Opens designer by its Id, and optionally activates the designer.
		/// </summary>
		/// <param name="id">Designer Id to open.</param>
		/// <param name="activate">Specifies if a designer should be activated in UI.</param>
		/// <returns>True if designer opened, false otherwise.</returns>
		public bool OpenDesigner(string id, bool activate = true)
		{
			// unselect active designer
			if (string.IsNullOrEmpty(id))
			{
				ActiveDesignerFileName = null;
				return true;
			}

			var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				this.mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}

			// The active designer provides context, so the capabilities service can resolve the Id
			// to a path relative to it; without one, or with no result, the index path is used.
			var callingDesigner = GetActiveDesigner();
			if (callingDesigner != null)
			{
				var filePath = this.mWorkspaceAssetCapabilitiesService.GetFilePathById(id, callingDesigner.Path);
				if (!string.IsNullOrEmpty(filePath))
				{
					return this.Open(filePath, activate);
				}
			}

			return this.Open(fileInfo.Path, activate);
		}

		/// <summary>
		/// Opens designer by its Id, and optionally activates the designer. Path of the calling designer is explicitly passed in.
		/// </summary>
		/// <param name="id">Designer Id to open.</param>
		/// <param name="callingPath">Path of the designer calling this method.</param>
		/// <param name="activate">Specifies if a designer should be activated in UI. Default: <c>true</c>.</param>
		/// <returns><c>True</c> if the designer was opened, <c>false</c> otherwise.</returns>
		public bool OpenDesigner(string id, string callingPath, bool activate = true)
		{
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(callingPath))
			{
				// if either id or calling file path are empty then use regular logic of opening designers - by id
				return this.OpenDesigner(id);
			}

			var filePath = this.mWorkspaceAssetCapabilitiesService.GetFilePathById(id, callingPath);
			if (string.IsNullOrEmpty(filePath))
			{
				// if we still don't have file path then, do not attempt to open designer by id
				return this.OpenDesigner(id);
			}

			return this.Open(filePath, activate);
		}

		/// <summary>
		/// Opens designer by the file path.
		/// </summary>
		/// <param name="fileName">Designer file name.</param>
		/// <param name="activate"> Specifies if a designer should be activated in UI.</param>
		/// <returns>True if designer opened, false otherwise.</returns>
		public bool OpenDesignerByFilePath(string fileName, bool activate = true)
		{
			return this.Open(fileName, activate);
		}

		/// <summary>
		/// Closes an open designer.
		/// </summary>
		/// <param name="id">Designer Id to close.</param>
		/// <returns>True if designer closed successfully, false otherwise.</returns>
		public bool CloseDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				this.mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}

			// Closing by Id always prompts to save changes.
			return this.Close(fileInfo.Path, true);
		}

		/// <summary>
		/// Closes an open designer after verifying that designer is open.
		/// </summary>
		/// <param name="id">Designer Id to close.</param>
		/// <param name="checkOpen">Specifies whether designer should be checked for open state</param>
		/// <returns>True if designer closed successfully or is not open, false otherwise.</returns>
		public bool CloseDesigner(string id, bool checkOpen)
		{
			// Unlike the other Id-based methods, a whitespace-only Id is rejected here as well.
			if (string.IsNullOrWhiteSpace(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			// With checkOpen, a designer whose data is not loaded counts as already closed and
			// returns true, so Close is not asked to close a tab it does not know.
			if (checkOpen && !this.IsDesignerOpen(id))
			{
				return true;
			}

			return this.CloseDesigner(id);
		}

		/// <summary>
		/// Saves an open designer.
		/// </summary>
		/// <param name="id">Designer Id to save.</param>
		/// <returns>True if designer is saved successfully or read-only, false otherwise.</returns>
		public bool SaveDesigner(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
				this.mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, "Designer file is not found: " + id);
				return false;
			}

			return this.Save(fileInfo.Path);
		}

		/// <summary>
		/// Saves all open designers.
		/// </summary>
		/// <returns>True if designers are saved successfully or read-only, false otherwise.</returns>
		public bool SaveAllDesigners()
		{
			return this.SaveAll();
		}

		/// <summary>
		/// Notifies the designer service that a designer view enabled.
		/// </summary>
		/// <param name="id">Designer id.</param>
		public void NotifyDesignerInitialized(string id)
		{
			// Only null is rejected here; an empty Id goes on to the index lookup and is logged as
			// not found.
			if (id == null)
			{
				throw new ArgumentNullException(nameof(id));
			}

			var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
                this.mLogger.LogError<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
				return;
			}

			// notify the event subscribers
			this.mSafeInvoker.InvokeDelegate(this, DesignerInitialized, new FileInformationEventArgs(fileInfo));
		}

		/// <summary>
		/// Notifies the designer service that designer content has been changed.
		/// </summary>
		/// <param name="id">Designer id.</param>
		/// <returns><c>True</c> if designer is open, otherwise <c>false</c>.</returns>
		public bool NotifyDesignerChanged(string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException(nameof(id));
			}

			// An Id whose data is not loaded is not reported as changed.
			if (!this.IsDesignerOpen(id))
			{
				return false;
			}

			var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
			if (fileInfo == null)
			{
                this.mLogger.LogWarning<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
				return false;
			}

			// The check uses the Id from the index entry rather than the caller's Id, so it
			// matches the file that would be reported.
			if (IsDesignerReadOnly(fileInfo.Id))
			{
				// read-only designers are not reported as changed
				return false;
			}

			// notify the subscribers
			this.Subscription.Subscribers.ForEach(s => this.mSafeInvoker.InvokeAction(() => s.NotifyDesignerChanged(fileInfo.Path)), false);
			return true;
		}

        /// <summary>
        /// Updates the specified designer in the tab (e.g. diagram).
        /// </summary>
        /// <param name="id">Designer Id.</param>
        /// <param name="caption">Specified caption.</param> 
        public void UpdateDesigner(string id, string caption)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(caption))
            {
                throw new ArgumentNullException(nameof(caption));
            }

            //Gets the fileInfo from the Id
            var fileInfo = this.mWorkspaceIndexService.GetFileById(id);
            if (fileInfo == null)
            {
                this.mLogger.LogWarning<DesignerService>(ShellLoggerConsts.SHELL, string.Format(DESIGNER_NOT_FOUND, id));
                return;
            }

            var tabsService = mDIProvider.GetInstance<IDesignerTabsService>();
            //Updates the Ui Header (e.g. Diagram)
            tabsService.UpdateDesignerCaption(fileInfo.Path, caption);
        }

        #endregion

        #region IWorkspaceEvents

		/// <summary>
		/// Notifies workspace designer service that the workspace is being opened.
		/// </summary>
		/// <param name="workspace">Workspace name</param>
		public void NotifyWorkspaceOpening(string workspace)
		{
		}

		/// <summary>
		/// Notifies workspace designer service that the workspace has been opened.
		/// </summary>
		/// <param name="workspace">Workspace name</param>
		public void NotifyWorkspaceOpened(string workspace)
		{
		}

		/// <summary>
		/// Notifies workspace designer service that the workspace is being closed.
		/// </summary>
		/// <param name="workspace">Workspace name</param>
		/// <returns><c>True</c> if can close.</returns>
		public bool NotifyWorkspaceClosing(string workspace)
		{
			return this.CloseAll(true);
		}

		/// <summary>
		/// Notifies workspace designer service that closing the workspace has been cancelled.
		/// </summary>
		/// <param name="workspace">Workspace name.</param>
		public void NotifyWorkspaceClosingCancelled(string workspace)
		{
		}

		/// <summary>
		/// Notifies workspace designer service that the workspace has been closed.
		/// </summary>
		/// <param name="workspace">Workspace name.</param>
		public void NotifyWorkspaceClosed(string workspace)
		{
		}

		/// <summary>
		/// Notifies workspace file service that the workspace folder has been renamed.
		/// </summary>
		/// <param name="oldWorkspace">Workspace old name.</param>
		/// <param name="newWorkspace">Workspace new name.</param>
		public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
		{
		}

		/// <summary>
		/// Notifies workspace designer service that an item has been added.
		/// </summary>
		/// <param name="path">Item path.</param>
		/// <param name="type">Item type.</param>
		public void NotifyWorkspaceItemAdded(string path, ItemType type)
		{
		}

		/// <summary>
		/// Notifies workspace designer service that an item has been renamed.
		/// </summary>
		/// <param name="oldPath">Item old path.</param>
		/// <param name="newPath">Item new path.</param>
		/// <param name="type">Item type.</param>
		public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
		{
			switch (type)
			{
				case ItemType.File:
				case ItemType.FileContainer:
					// make sure that all opened files referenced in designer service are updated to the new name (add/save file will re-create the designer view anyway)
					for (int i = 0; i < this.mDesigners.Count; i++)
					{
						// Only the first matching tab is renamed; the list is not expected to hold
						// the same path twice.
						if (mDesigners[i].Equals(oldPath, StringComparison.OrdinalIgnoreCase))
						{
							// rename designer
							if (mDesigners[i].Equals(mActiveDesignerFileName, StringComparison.OrdinalIgnoreCase))
							{
								mActiveDesignerFileName = newPath;
							}

							mDesigners[i] = newPath;
							break;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Notifies workspace designer service that an item has been deleted.
		/// </summary>
		/// <param name="path">Item path.</param>
		/// <param name="type">Item type.</param>
		public void NotifyWorkspaceItemDeleted(string path, ItemType type)
		{
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Gets file information for the file name.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <returns>File information.</returns>
		private FileInformation GetFileInformation(string fileName)
		{
			// Empty names give null without asking the index, so callers can pass a missing active
			// name safely.
			var fileInfo = string.IsNullOrEmpty(fileName) ? null : this.mWorkspaceIndexService.GetFile(fileName);

            return fileInfo;
		}

		#endregion
	}
}
