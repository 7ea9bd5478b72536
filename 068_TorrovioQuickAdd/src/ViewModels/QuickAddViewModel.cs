/*
 * View model behind the quick-add dialog. InitializeDialog must run first: it takes the design
 * component and a drop position, resolves the automation bridge from the component's site, and
 * announces the component through the event aggregator. The selection command then records the
 * item chosen in a nested quick-add view model. The add command asks the bridge to create that
 * item at the stored position, setting CloseWindow and Result to whether creation succeeded.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Design.Messages;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.QuickAdd.ViewModels
{
    [Service(typeof(QuickAddViewModel), ServiceType.RaltaRixAware, SupportedContainers.DesignConsole)]
    public class QuickAddViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IEventAggregator mEventAggregator;
        private bool mCloseWindow;

        #region Constructor

        /// <summary>
        /// With this constructor, the event aggregator and both commands stay null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public QuickAddViewModel() { }

        public QuickAddViewModel(ICommandFactory commandFactory, IEventAggregator eventAggregator)
        {
            mEventAggregator = eventAggregator;
            SelectionChangedCommand = commandFactory.CreateCommand(SelectionChangedExecute, null);
            AddCommand = commandFactory.CreateCommand(AddExecute, null);
        }

        #endregion

        #region Readonly Properties

        protected internal IDesignComponent DesignComponent { get; private set; }
        protected internal IAutomationUIBridge AutomationUIBridge { get; private set; }

        #endregion

        #region Properties

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        protected internal PointF SelectedItemPosition { get; private set; }

        protected internal object SelectedItem { get; set; }

        #endregion

        #region Commands

        public ICommand SelectionChangedCommand { get; }
        public ICommand AddCommand { get; }

        #endregion

        #region IDialogResultProvider<bool> members

        public bool Result { get; private set; }
        #endregion

        #region IDialogInitializer implementation

        public void InitializeDialog(object parameter = null)
        {
            // Expects exactly two arguments: an IDesignComponent and a boxed PointF. Anything that
            // is not an object array throws ArgumentNullException, a wrong length throws
            // ArgumentException, and a wrong first element throws ApplicationException.
            if (!(parameter is object[] arguments))
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (arguments.Length != 2)
            {
                throw new ArgumentException(nameof(arguments));
            }

            if (!(arguments[0] is IDesignComponent))
            {
                throw new ApplicationException($"{arguments[0]} must be of {typeof(IDesignComponent)} type");
            }

            DesignComponent = (IDesignComponent)arguments[0];
            // This is an unboxing cast, so a second argument that is not a PointF throws
            // InvalidCastException.
            SelectedItemPosition = (PointF)arguments[1];

            // Resolved here for AddExecute to use; it stays null when the component has no Site.
            AutomationUIBridge = DesignComponent.Site?.GetService<IAutomationUIBridge>(false);

            // Requires a non-null Site, because this access is not null-conditional.
            var dicontainer = DesignComponent.Site.GetService<IDIScopedContainer>(true);
            // Sent last, after DesignComponent, the position and the bridge are all assigned.
            mEventAggregator.SendMessage(new DesignComponentViewModelInitializedMessage(dicontainer, DesignComponent));
        }
        #endregion

        #region Commands Implementation

        protected internal void SelectionChangedExecute(object parameter)
        {
            // Any other parameter type leaves the previous SelectedItem unchanged.
            if (parameter is IQuickAddViewModel quickAdd)
            {
                SelectedItem = quickAdd.GetSelectedItem();
            }
        }

        protected internal void AddExecute(object parameter)
        {
            var itemCreated = false;
            // Only ToolboxItem and ComponentIdentity selections lead to creation; any other value,
            // including null, leaves itemCreated false and the window open.
            if (SelectedItem is System.Drawing.Design.ToolboxItem toolboxItem)
            {
                itemCreated = AutomationUIBridge.CreateQuickAddItem(DesignComponent.UniqueId, toolboxItem, SelectedItemPosition);
            }
            else if (SelectedItem is ComponentIdentity componentIdentity)
            {
                itemCreated = AutomationUIBridge.CreateQuickAddItem(DesignComponent.UniqueId, componentIdentity, SelectedItemPosition);
            }
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged; Result mirrors it so the dialog reports whether an item was created.
            CloseWindow = itemCreated;
            Result = CloseWindow;
        }
        #endregion Commands Implementation
    }
}
