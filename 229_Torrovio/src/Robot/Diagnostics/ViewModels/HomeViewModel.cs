/*
 * Backs the home page by building one ServiceControl per registered service and exposing commands
 * to open a utility and to filter the list. Typing in the filter box runs TextChangedCommand. That
 * command either narrows every service to the utilities matching ViewFilter or, when the text is
 * empty, marks them all as matching again. Choosing a utility runs NavigateCommand, which asks
 * IUtilityService to open it. MainViewModel, NavigationViewModel and UtilityViewModel react to
 * that through their subscriptions to the utility service.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
   using System.Collections.ObjectModel;
   using System.Linq;
   using System.Windows.Input;

   using Torrovio.Diagnostics.Common;
   using Torrovio.Diagnostics.Common.Interfaces;
   using Torrovio.Diagnostics.Common.Services;
   using Torrovio.Diagnostics.Common.Services.Utilities;

   using Services;

   public class HomeViewModel : BaseNotifyPropertyChanged
   {
        #region Private Members
        private const string CLASS_NAME = "HomeViewModel";

        private string mViewFilter;

        private readonly IUtilityService mUtilityService;
        #endregion

        #region Properties
        public string ViewFilter
        {
            get => mViewFilter;
           set
           {
               mViewFilter = value;
               RaisePropertyChanged(nameof(ViewFilter));
           }
        }

        public ICommand NavigateCommand { get; set; }
        public ICommand TextChangedCommand
        {
            get;
            set;
        }

        public ObservableCollection<ServiceControl> ExpanderControls { get; } = new ObservableCollection<ServiceControl>();

        public bool CanNavigate
        {
            get;
            set;
        } = true;

        public bool CanFilter
        {
            get;
            set;
        } = true;
        #endregion

        #region Constructor

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public HomeViewModel()
        {
        }

        public HomeViewModel(IUtilityService utilityService,IServiceInfoContainer serviceInfoContainer)
        {
            mUtilityService = utilityService;

            var serviceInfos = serviceInfoContainer.GetServiceInfos().ToList();
            foreach (IServiceInfo serviceInfo in serviceInfos)
            {
                // Services registered under IHomeService are skipped, so they get no expander on
                // this page.
                if (serviceInfo.Type == typeof(IHomeService))
                {
                    continue;
                }

                ExpanderControls.Add(new ServiceControl(serviceInfo));
            }

            // The can-execute checks read CanNavigate and CanFilter. The handlers clear those
            // flags while they run.
            this.NavigateCommand = new CommandHandler(Navigate, () => CanNavigate);
            this.TextChangedCommand = new CommandHandler(FilterView_OnTextChanged, () => CanFilter);
        }
        #endregion

        #region Methods
        public void ResetView()
        {
            foreach (ServiceControl controlItem in this.ExpanderControls)
            {
                controlItem.ResetView();
            }
        }

        /// <summary>
        /// Each ServiceControl tests the text against its utilities' names and descriptions. It
        /// marks itself as not matching when none of them match.
        /// </summary>
        public void FilterView(string filterText)
        {
            foreach (ServiceControl controlItem in this.ExpanderControls)
            {
                controlItem.FilterView(filterText);
            }
        }
        #endregion

        #region ICommand Handlers
        protected internal void Navigate(object parameter) 
        {
            // The command parameter must be a UtilityControl. Anything else, including null,
            // throws ArgumentException before any state changes.
            UtilityControl utilityControl = parameter as UtilityControl;
            if (utilityControl == null)
            {
                throw new System.ArgumentException("Failed to find utility control");
            }

            // CanNavigate is false only for the duration of the OpenUtility call. If OpenUtility
            // throws, the flag stays false.
            this.CanNavigate = false;
            this.mUtilityService.OpenUtility(utilityControl.GetUtilityInfo());
            this.CanNavigate = true;
        }

        protected internal void FilterView_OnTextChanged(object parameter)
        {
            this.CanFilter = false;
            // A non-empty filter narrows the view. An empty one, for example after the box is
            // cleared, resets every service and utility to matching.
            if (ViewFilter.Length > 0)
            {
                this.FilterView(ViewFilter);
            }
            else if (ViewFilter.Length < 1)
            {
                this.ResetView();
            }
            this.CanFilter = true;
        }
        #endregion
    }
}
