/*
 * Shows one automation item: its model, its description read through the file information service,
 * and four setup/cleanup automation identities stored on the model's TestCaseSet. InitializeData
 * accepts only an AutomationItemModel and loads its description and id. LoadedCommand then builds
 * collection views over the shared setup and cleanup automation lists and subscribes to
 * description changes, which Dispose undoes. The create and clear commands write new or empty
 * identities through the identity properties, and a description change is applied only when the
 * changed file matches AutomationId.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using RaltaRix.Automation;
using Torrovio.Container.Design.Services;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
	[Service(typeof(TestAutomationViewModel), ServiceType.Transient, SupportedContainers.All)]
	public class TestAutomationViewModel : BaseTestViewModel
	{
		private AutomationItemModel mModel;
		private ComponentIdentity mAutomationId;
		private string mDescription;
		/// <summary>
		/// These views are built by LoadExecute, not the constructor, so they stay null until the
		/// view is loaded; SetupAutomations and CleanupAutomations return null before then, and
		/// Dispose uses null-conditional calls.
		/// </summary>
		protected DisposableCollectionView mSetupAutomations;
		protected DisposableCollectionView mCleanupAutomations;
		private readonly IDesignerIndexService mDesignerIndexService;
		/// <summary>
		/// Not readonly because Dispose sets it to null after unsubscribing, so a second Dispose
		/// call skips the unsubscribe.
		/// </summary>
		private IFileInformationService mFileInformationService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly ITestArtifactsProviderService mTestExplorerPrerequisitesService;
		private readonly IScopedMemberModelHelper mScopedMemberModelHelper;

		/// <summary>
		/// Sets sample values only; services and commands stay null, so only the plain properties
		/// of this instance are usable.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public TestAutomationViewModel()
		{
			Model = new AutomationItemModel { Name = "Find customer" };
			Description = "Automation description";
		}


		public TestAutomationViewModel(ICommandFactory commandFactory, IDesignerIndexService designerIndexService,
                IFileInformationService fileInformationService, IWorkspaceIndexService workspaceIndexService,
                ITestArtifactsProviderService testExplorerPrerequisitesService, ITestExplorerIndexService testExplorerIndexService,
                IScopedMemberModelHelper scopedMemberModelHelper)
		    : base(commandFactory, designerIndexService, testExplorerIndexService)
		{
			mDesignerIndexService = designerIndexService;
			mFileInformationService = fileInformationService;
			mWorkspaceIndexService = workspaceIndexService;
			mTestExplorerPrerequisitesService = testExplorerPrerequisitesService;
			mScopedMemberModelHelper = scopedMemberModelHelper;

			// The open and clear commands use the same guard: the parameter must be a
			// ComponentIdentity that is neither null nor empty.
			OpenAutomationCommand = commandFactory.CreateCommand(OpenAutomationExecute, OpenAutomationCanExecute);
			LoadedCommand = commandFactory.CreateCommand(LoadExecute);
			ClearAutomationSetupCommand = commandFactory.CreateCommand(ClearAutomationSetupExecute, ClearCanExecute);
			ClearAutomationCleanupCommand = commandFactory.CreateCommand(ClearAutomationCleanupExecute, ClearCanExecute);
			ClearTestCaseSetupCommand = commandFactory.CreateCommand(ClearTestCaseSetupExecute, ClearCanExecute);
			ClearTestCaseCleanupCommand = commandFactory.CreateCommand(ClearTestCaseCleanupExecute, ClearCanExecute);
		}
		#region Properties

		/// <summary>
		/// The setter always raises PropertyChanged, even when the same model is assigned again.
		/// </summary>
		public AutomationItemModel Model
		{
			get { return mModel; }
			set
			{
				mModel = value;
				RaisePropertyChanged(nameof(Model));
			}
		}

		public ComponentIdentity AutomationId
		{
			get { return mAutomationId; }
			set
			{
				mAutomationId = value;
                RaisePropertyChanged(nameof(AutomationId));
			}
		}

        public string Description
		{
			get { return mDescription; }
			set
			{
				mDescription = value;
				RaisePropertyChanged(nameof(Description));
			}
		}

        public ICollectionView SetupAutomations
		{
			get { return mSetupAutomations; }
		}

        public ICollectionView CleanupAutomations
		{
			get { return mCleanupAutomations; }
		}

		/// <summary>
		/// These four properties have no backing fields and read and write Model.TestCaseSet; with
		/// no Model or no TestCaseSet, the getter returns null and the setter drops the value
		/// without raising PropertyChanged.
		/// </summary>
		public ComponentIdentity SetupAutomationId
		{
            get { return Model?.TestCaseSet?.SetupAutomationId; }
            set
			{
                if (Model?.TestCaseSet == null)
                {
                   return;
				}
                Model.TestCaseSet.SetupAutomationId = value;
                RaisePropertyChanged(nameof(SetupAutomationId));
            }
		}

        public ComponentIdentity CleanupAutomationId
		{
            get { return Model?.TestCaseSet?.CleanupAutomationId; }
            set
			{
                if (Model?.TestCaseSet == null)
                {
                   return;
				}
                Model.TestCaseSet.CleanupAutomationId = value;
                RaisePropertyChanged(nameof(CleanupAutomationId));
            }
		}

        public ComponentIdentity TestCaseSetupAutomationId
		{
            get { return Model?.TestCaseSet?.TestCaseSetupAutomationId; }
            set
			{
                if (Model?.TestCaseSet == null)
                {
                   return;
				}
                Model.TestCaseSet.TestCaseSetupAutomationId = value;
                RaisePropertyChanged(nameof(TestCaseSetupAutomationId));
            }
		}

        public ComponentIdentity TestCaseCleanupAutomationId
		{
            get { return Model?.TestCaseSet?.TestCaseCleanupAutomationId; }
            set
			{
                if (Model?.TestCaseSet == null)
                {
                   return;
				}
                Model.TestCaseSet.TestCaseCleanupAutomationId = value;
                RaisePropertyChanged(nameof(TestCaseCleanupAutomationId));
            }
		}
		#endregion Properties

		#region Commands


		public ICommand OpenAutomationCommand { get; }
		public ICommand LoadedCommand { get; }
		public ICommand ClearAutomationSetupCommand { get; }
		public ICommand ClearAutomationCleanupCommand { get; }
		public ICommand ClearTestCaseSetupCommand { get; }
		public ICommand ClearTestCaseCleanupCommand { get; }
		#endregion Commands

		/// <summary>
		/// Only a Refresh action reloads the description and identities; every other action is
		/// ignored.
		/// </summary>
		public override void RefreshContents(NotifyItemsChangedAction action)
		{
			if (action == NotifyItemsChangedAction.Refresh)
			{
				LoadAutomationData();
			}
		}

		/// <summary>
		/// The handler is removed before the reference is dropped, so the service stops calling
		/// back into this object; base.Dispose runs last, after this class's own resources are
		/// released.
		/// </summary>
		public override void Dispose()
		{
			if (mFileInformationService != null)
			{
				mFileInformationService.FileDescriptionChanged -= FileInformationService_FileDescriptionChanged;
				mFileInformationService = null;
			}
			mSetupAutomations?.Dispose();
			mCleanupAutomations?.Dispose();
			base.Dispose();
		}


		protected internal void OpenAutomationExecute(object parameter)
		{
			// Calls ToString on the parameter directly, relying on OpenAutomationCanExecute having
			// rejected null and empty identities.
			mDesignerIndexService.OpenDesigner(parameter.ToString(), true);
		}

		protected internal bool OpenAutomationCanExecute(object parameter)
		{
			var identity = parameter as ComponentIdentity;
			if(identity == null)
			{
				return false;
			}

			if(ComponentIdentity.IsNullOrEmpty(identity))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The Initialized check makes this run once per instance, so repeated loads neither
		/// rebuild the views nor add a second event handler.
		/// </summary>
		protected internal void LoadExecute(object parameter)
		{
			if (Initialized)
			{
				return;
			}

			mSetupAutomations = new DisposableCollectionView(mTestExplorerPrerequisitesService.Model.SetupAutomations);
			mCleanupAutomations = new DisposableCollectionView(mTestExplorerPrerequisitesService.Model.CleanupAutomations);

            // The views are replaced after construction, so bindings must be told to read the new
            // SetupAutomations and CleanupAutomations.
            RaisePropertyChanged(nameof(SetupAutomations));
            RaisePropertyChanged(nameof(CleanupAutomations));

			mFileInformationService.FileDescriptionChanged += FileInformationService_FileDescriptionChanged;

			Initialized = true;
		}

		/// <summary>
		/// Enables a clear command only when the parameter is a non-empty ComponentIdentity.
		/// </summary>
		protected internal bool ClearCanExecute(object parameter)
		{
			var identity = parameter as ComponentIdentity;
			if (identity == null)
			{
				return false;
			}

			if (ComponentIdentity.IsNullOrEmpty(identity))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Writes ComponentIdentity.Empty instead of null, and goes through the property setter, so
		/// nothing changes when the model has no TestCaseSet.
		/// </summary>
		protected internal void ClearAutomationSetupExecute(object parameter)
		{
            SetupAutomationId = ComponentIdentity.Empty;
		}

		protected internal void ClearAutomationCleanupExecute(object parameter)
		{
            CleanupAutomationId = ComponentIdentity.Empty;
		}

		protected internal void ClearTestCaseSetupExecute(object parameter)
		{
            TestCaseSetupAutomationId = ComponentIdentity.Empty;
		}

		protected internal void ClearTestCaseCleanupExecute(object parameter)
		{
            TestCaseCleanupAutomationId = ComponentIdentity.Empty;
		}

		/// <summary>
		/// Any parameter that is not an AutomationScope is ignored. The new automation is created
		/// under a directory identity built from UnitTestDesignerId. If the helper returns null,
		/// all four identities keep their values.
		/// </summary>
		protected internal override void CreateAutomationExecute(object parameter)
		{
			AutomationScope scopeParam;
			if(parameter is AutomationScope)
			{
				scopeParam = (AutomationScope)parameter;
			}
			else
			{
				return;
			}

			var directory = new ComponentIdentity(UnitTestDesignerId);
			var newAutomationIdentity = mScopedMemberModelHelper.CreateSubAutomationComponent(directory);

			if (newAutomationIdentity == null)
			{
				return;
			}

			// The scope picks which one of the four identity properties receives the new
			// automation; the other three are left unchanged.
			switch (scopeParam)
			{
				case AutomationScope.Setup:
					SetupAutomationId = newAutomationIdentity;
					break;
				case AutomationScope.Cleanup:
					CleanupAutomationId = newAutomationIdentity;
					break;
				case AutomationScope.TestCaseSetup:
					TestCaseSetupAutomationId = newAutomationIdentity;
					break;
				case AutomationScope.TestCaseCleanup:
					TestCaseCleanupAutomationId = newAutomationIdentity;
					break;

			}
		}

		/// <summary>
		/// Any item that is not an AutomationItemModel is rejected with null. Otherwise the same
		/// instance is stored, loaded and returned.
		/// </summary>
		protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel testExplorerItemModel)
		{
			if (!(testExplorerItemModel is AutomationItemModel model))
			{
				return null;
			}

			Model = model;
			LoadAutomationData();
			return Model;
		}


		#region Helpers

		/// <summary>
		/// The file is looked up by the string form of Model.Id. If it is not found, Description
		/// and AutomationId keep their old values and no notifications are raised.
		/// </summary>
		private void LoadAutomationData()
		{
			var file = mWorkspaceIndexService.GetFileById(Model.Id.ToString());
			if (file == null)
			{
				return;
			}

            Description = mFileInformationService.GetFileDescription(file.Path);
            AutomationId = Model.Id;

			// The identity setters were not called for the new Model, so these notifications make
			// bindings re-read all four values from its TestCaseSet.
			RaisePropertyChanged(nameof(SetupAutomationId));
            RaisePropertyChanged(nameof(CleanupAutomationId));
            RaisePropertyChanged(nameof(TestCaseSetupAutomationId));
            RaisePropertyChanged(nameof(TestCaseCleanupAutomationId));
		}

		/// <summary>
		/// The event can fire for any file. The file is resolved by path, and an identity built
		/// from its id is compared with AutomationId, so only this item's description is replaced.
		/// For example, a change to another automation's file returns at the id check.
		/// </summary>
		private void FileInformationService_FileDescriptionChanged(object sender,
										FileDescriptionChangedEventHandlerArgs e)
		{
			var file = mWorkspaceIndexService.GetFile(e.Path);
			if (file == null)
			{
				return;
			}
            if (AutomationId != new ComponentIdentity(file.Id))
            {
                return;
            }
            Description = e.Description;
		}
		#endregion Helpers
	}
}
