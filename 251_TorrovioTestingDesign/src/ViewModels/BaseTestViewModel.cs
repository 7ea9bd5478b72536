using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Represents an automation test details.
    /// </summary>
    public abstract class BaseTestViewModel : ModelBindableBase, ITestInitializer, IModifiedProviderViewModel, IDisposable
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        /// <summary>
        /// Not readonly because Dispose clears it. It stays null when the parameterless constructor
        /// is used, which makes Dispose a no-op.
        /// </summary>
        private ITestExplorerIndexService mTestExplorerIndexService;

        /// <summary>
        /// Defines test initialization.
        /// </summary>
        /// <param name="testExplorerItemModel">A test to initialize with.</param>
        /// <returns>A <see cref="TestExplorerItemModel"/> the test is initialized with.</returns>
        protected internal abstract TestExplorerItemModel InitializeData(TestExplorerItemModel testExplorerItemModel);

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTestViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BaseTestViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTestViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">Command factory for user's commands.</param>
        /// <param name="designerIndexService">Designer index service for the active designer.</param>
        /// <param name="testExplorerIndexService">Singleton service used to share information about Test Explorer instances across the app.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required dependencies.")]
        public BaseTestViewModel(ICommandFactory commandFactory, IDesignerIndexService designerIndexService, ITestExplorerIndexService testExplorerIndexService)
        {
            mDesignerIndexService = designerIndexService;
            mTestExplorerIndexService = testExplorerIndexService;
            CreateAutomationCommand = commandFactory.CreateCommand(CreateAutomationExecute);
            // The index service is shared across the app, so this subscription keeps the view
            // model reachable until Dispose removes it.
            mTestExplorerIndexService.TestExplorerItemsChanged += TestExplorerIndexService_TestExplorerItemsChanged;
        }

        /// <summary>
        /// Gets the test explorer item model.
        /// </summary>
        protected internal TestExplorerItemModel ItemModel { get; set; }

        /// <summary>
        /// Gets or sets whether the default data is loaded.
        /// </summary>
        protected internal bool Initialized { get; set; }

        /// <summary>
        /// Gets or sets whether property <see cref="INotifyPropertyChanged"/> are paused.
        /// </summary>
        protected internal bool IsNotificationsPaused { get; set; }

        /// <summary>
        /// Gets an unique designer id for the active designer.
        /// </summary>
        protected internal string UnitTestDesignerId => mDesignerIndexService.GetActiveDesigner().Id;

        /// <summary>
        /// Gets or sets the command for creating an automation.
        /// </summary>
        public ICommand CreateAutomationCommand { get; set; }

        /// <inheritdoc />
        public virtual void Dispose()
        {
            // Null means already disposed or never subscribed, so repeated Dispose calls do
            // nothing.
            if (mTestExplorerIndexService == null)
            {
                return;
            }

            mTestExplorerIndexService.TestExplorerItemsChanged -= TestExplorerIndexService_TestExplorerItemsChanged;
            mTestExplorerIndexService = null;
        }

        /// <summary>
        /// Initializes a view model with data from Test Explorer.
        /// </summary>
        /// <param name="itemModel">Details are based on this test explorer item model.</param>
        public void Initialize(TestExplorerItemModel itemModel)
        {
            // A null model is ignored and the current ItemModel is kept.
            if (itemModel == null)
            {
                return;
            }

            // Compares references: passing the same instance again does not reload its data.
            if (ItemModel == itemModel)
            {
                return;
            }

            // Initialized stays false while InitializeData runs, so UpdateModifiedState calls
            // raised by loading data are dropped and do not mark the item modified.
            Initialized = false;
            ItemModel = InitializeData(itemModel);
            Initialized = true;
        }

        /// <summary>
        /// Update the item modified state.
        /// </summary>
        /// <param name="isModified">Defines the modified state.</param>
        public virtual void UpdateModifiedState(bool isModified)
        {
            // Ignored while loading, before any item is set, and between
            // PauseModifiedStateNotifications and ResumeModifiedStateNotifications.
            if (!Initialized || ItemModel == null || IsNotificationsPaused)
            {
                return;
            }

            ItemModel.IsModified = isModified;

            // Clearing the flag neither updates the item state nor dirties the designer. Only a
            // true value propagates.
            if (!isModified)
            {
                return;
            }

            ItemModel.UpdateState();

            // UnitTestDesignerId dereferences the active designer, so it is read only when one
            // exists.
            if (mDesignerIndexService.GetActiveDesigner() != null)
            {
                mDesignerIndexService.SetDesignerDirty(UnitTestDesignerId);
            }
        }

        /// <summary>
        /// Refresh the view model contents.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public virtual void RefreshContents(NotifyItemsChangedAction action)
        {
            // nothing here
        }

        /// <summary>
        /// Pauses property <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public void PauseModifiedStateNotifications()
        {
            // Pauses are not counted: a single resume ends any number of pauses.
            IsNotificationsPaused = true;
        }

        /// <summary>
        /// Resume property <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public void ResumeModifiedStateNotifications()
        {
            IsNotificationsPaused = false;
        }

        /// <summary>
        /// CreateAutomationCommand execute.
        /// </summary>
        /// <param name="parameter">parameter.</param>
        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Parameter required by ICommand implementation.")]
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Used in ICommand")]
        protected internal virtual void CreateAutomationExecute(object parameter)
        {
        }

        /// <summary>
        /// Event handler executed when an item is added to or removed from Test Explorer.
        /// </summary>
        private void TestExplorerIndexService_TestExplorerItemsChanged(object sender, TestExplorerItemsChangedEventArgs e)
        {
            // Changes arriving before Initialize are ignored, since there is no item to refresh.
            if (ItemModel == null)
            {
                return;
            }

            RefreshContents(e.Action);
        }
    }
}
