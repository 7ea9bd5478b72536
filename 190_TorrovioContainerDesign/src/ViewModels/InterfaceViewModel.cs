using System.Collections.ObjectModel;
using System.Windows.Input;
using Torrovio.Container.Design.Models;
using Torrovio.Container.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Container.Design.ViewModels
{
    /// <summary>
    /// The view model of a container designer's INTERFACE tab (InterfaceView): once the designer hands it its design
    /// component (DesignComponentViewModelInitializedMessage, sent when the tab loads), it lists the container's scoped
    /// automations, forms, properties and events (<see cref="IScopedMemberModelHelper"/>); the automation selected is
    /// shown by <see cref="AutomationViewModel"/>. Add event asks the event's name (CreateInterfaceMemberWindow) and
    /// saves it as fabricated by the container.
    /// </summary>
    public class InterfaceViewModel : BaseInterfaceMemberViewModel
    {
        private readonly IScopedMemberModelHelper mScopedMemberModelHelper;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private InterfaceAutomationModel mSelectedAutomation;

        public InterfaceViewModel(IEventAggregator eventAggregator, ICommandFactory commandFactory, IScopedMemberModelHelper scopedMemberModelHelper,
            IWorkspaceIndexService workspaceIndexService, InterfaceAutomationViewModel automationViewModel)
            : base(eventAggregator)
        {
            mScopedMemberModelHelper = scopedMemberModelHelper;
            mWorkspaceIndexService = workspaceIndexService;
            AutomationViewModel = automationViewModel;
            AddEventCommand = commandFactory.CreateCommand(AddEventExecute, p => DesignComponent != null && !IsReadOnly);
        }

        public ObservableCollection<InterfaceAutomationModel> Automations { get; } = new ObservableCollection<InterfaceAutomationModel>();

        public ObservableCollection<InterfaceFormModel> Forms { get; } = new ObservableCollection<InterfaceFormModel>();

        public ObservableCollection<InterfacePropertyModel> Properties { get; } = new ObservableCollection<InterfacePropertyModel>();

        public ObservableCollection<InterfaceEventModel> Events { get; } = new ObservableCollection<InterfaceEventModel>();

        /// <summary>
        /// The view model of the automation selected (InterfaceAutomationControl).
        /// </summary>
        public InterfaceAutomationViewModel AutomationViewModel { get; }

        public InterfaceAutomationModel SelectedAutomation
        {
            get => mSelectedAutomation;
            set
            {
                mSelectedAutomation = value;
                RaisePropertyChanged(nameof(SelectedAutomation));
                AutomationViewModel.Model = value;
            }
        }

        public ICommand AddEventCommand { get; }

        protected override void Initialize()
        {
            base.Initialize();

            var ownerId = DesignComponent.Id;
            var ownerPath = mWorkspaceIndexService.GetFileById(ownerId.ToString())?.Path;
            Reload(Automations, mScopedMemberModelHelper.GetScopedAutomations(ownerId, ownerPath));
            Reload(Forms, mScopedMemberModelHelper.GetScopedForms(ownerId));
            Reload(Properties, mScopedMemberModelHelper.GetScopedProperties(ownerId));
            Reload(Events, mScopedMemberModelHelper.GetScopedEvents(ownerId));
        }

        protected internal void AddEventExecute(object parameter)
        {
            var scopedEvent = mScopedMemberModelHelper.CreateScopedEventModel(DesignComponent.Id);
            if (scopedEvent == null)
            {
                return;
            }

            mScopedMemberModelHelper.SaveAdvancedScopedEvent(scopedEvent);
            Events.Add(scopedEvent);
        }

        private static void Reload<T>(ObservableCollection<T> collection, System.Collections.Generic.IEnumerable<T> items)
        {
            collection.Clear();
            foreach (var item in items ?? new T[0])
            {
                collection.Add(item);
            }
        }
    }
}
