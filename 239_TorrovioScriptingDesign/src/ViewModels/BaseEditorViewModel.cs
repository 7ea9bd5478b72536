using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.ViewModels;

namespace Torrovio.Scripting.Design.ViewModels
{
	/// <summary>
	///     The view model of a designer that edits the text of one workspace file (script code, text, XML): it loads
	///     the file's text into <see cref="Code"/> when the designer opens, marks the designer dirty when the code
	///     changes, and writes the code back to the file when the designer is saved.
	/// </summary>
	public abstract class BaseEditorViewModel : ContentBindableBase
	{
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IPersistenceService mPersistenceService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private IDIContainer mContainer;
		private string mCode;
		private bool mIsReadOnly;
		private bool mIsActive;
		private int mActiveLine;
		private bool mLoaded;

		/// <summary>
		///     The id of the file (and of its designer) this editor shows.
		/// </summary>
		protected string mId;

		[ExcludeFromCodeCoverage]
		protected BaseEditorViewModel() { }

		[SuppressMessage("Sonar", "S107:Methods should not have too many parameters", Justification = "Constructor used to inject required services")]
		protected BaseEditorViewModel(IEventAggregator eventAggregator, IDIProvider diProvider, ICommandFactory commandFactory,
			IStateChangeService stateChangeService, IDebuggerService debuggerService, IDesignerIndexService designerIndexService,
			IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger, IPersistenceService persistenceService,
			IWorkspaceIndexService workspaceIndexService, INotificationMessageService notificationMessageService,
			IScriptSettingsProvider scriptSettingsProvider, ICommandManagerService commandManagerService)
			: base(diProvider)
		{
			DebuggerService = debuggerService;
			mDesignerIndexService = designerIndexService;
			mPersistenceService = persistenceService;
			mWorkspaceIndexService = workspaceIndexService;
		}

		public override IDIContainer Container => mContainer;

		public override string Id => mId;

		/// <summary>
		///     The id of the designer showing the file: the file's id.
		/// </summary>
		public string DesignerId => mId;

		/// <summary>
		///     The text being edited.
		/// </summary>
		public override object Data => Code;

		protected IDebuggerService DebuggerService { get; }

		public string Code
		{
			get => mCode;
			set
			{
				// an edit of the loaded text (the editor's two-way binding) leaves the designer with unsaved changes
				if (SetProperty(ref mCode, value) && mLoaded)
				{
					CodeChangedExecute(null);
				}
			}
		}

		public bool IsReadOnly
		{
			get => mIsReadOnly;
			set => SetProperty(ref mIsReadOnly, value);
		}

		public bool IsActive
		{
			get => mIsActive;
			set => SetProperty(ref mIsActive, value);
		}

		/// <summary>
		///     The line the editor goes to.
		/// </summary>
		public int ActiveLine
		{
			get => mActiveLine;
			set => SetProperty(ref mActiveLine, value);
		}

		public override void Initialize(IDIContainer container, object data)
		{
			mContainer = container ?? throw new ArgumentNullException(nameof(container));
			InitializeData(data);
			mDesignerIndexService.DesignerSaving += DesignerIndexService_DesignerSaving;
			mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
			DebuggerService.StateChanged += DebuggerService_StateChanged;
			UpdateVisibility();
			mLoaded = true;
		}

		/// <summary>
		///     Takes the file (a <see cref="FileInformation"/>) the designer opens and loads its text.
		/// </summary>
		protected virtual void InitializeData(object data)
		{
			var fileInfo = data as FileInformation ?? throw new ArgumentException($"{data} must be of {typeof(FileInformation)} type", nameof(data));
			mId = fileInfo.Id;
			Code = mPersistenceService.Load(fileInfo.Path) ?? string.Empty;
		}

		/// <summary>
		///     The code was changed in the editor: the designer has unsaved changes.
		/// </summary>
		protected void CodeChangedExecute(object parameter)
		{
			mDesignerIndexService.SetDesignerDirty(Id);
		}

		protected virtual void UpdateVisibility()
		{
			IsReadOnly = mDesignerIndexService.IsDesignerReadOnly(Id);
		}

		/// <summary>
		///     Runs after the designer's code was written to its file.
		/// </summary>
		protected virtual void OnDesignerSaved()
		{
		}

		public override void Dispose()
		{
			if (mDesignerIndexService != null)
			{
				mDesignerIndexService.DesignerSaving -= DesignerIndexService_DesignerSaving;
				mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
			}
			if (DebuggerService != null)
			{
				DebuggerService.StateChanged -= DebuggerService_StateChanged;
			}
			mContainer = null;
		}

		private void DesignerIndexService_DesignerSaving(object sender, FileInformationEventArgs e)
		{
			if (e.FileInfo?.Id == Id)
			{
				mPersistenceService.Save(mWorkspaceIndexService.GetFileById(Id).Path, Code ?? string.Empty);
			}
		}

		private void DesignerIndexService_DesignerSaved(object sender, DesignerSavedFileInformationEventArgs e)
		{
			if (e.FileInfo?.Id == Id)
			{
				OnDesignerSaved();
			}
		}

		private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArgs e)
		{
			UpdateVisibility();
		}
	}
}
