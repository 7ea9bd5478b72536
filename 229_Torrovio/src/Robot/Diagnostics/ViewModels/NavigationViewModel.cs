/*
 * Maintains the navigation bar: a list of buttons that starts with Home and gains one button for
 * each utility opened. Clicking a button runs NavigateCommand. For a utility button it asks
 * IUtilityService to open that utility; for Home it asks the service to hide the current one. This
 * view model is subscribed to the service's events. NotifyUtilityOpen moves the selection and adds
 * a button the first time a utility is opened. UpdateMenuCommand sets whether the menu is
 * expanded, taking a string parameter.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services.Utilities;

using Services;

    public class NavigationViewModel : BaseNotifyPropertyChanged, IUtilityEvents
    {
        #region Private Members
        private string CLASS_NAME = "NavigationViewModel";

        private bool mIsMenuButtonChecked;

        private readonly IUtilityService mUtilityService;

        #endregion

        #region Properties

        public bool IsMenuButtonChecked
        {
            get => mIsMenuButtonChecked;
            set
            {
                mIsMenuButtonChecked = value;
                RaisePropertyChanged(nameof(IsMenuButtonChecked));
            }
        }

        public ICommand NavigateCommand { get; set; }

        public ICommand UpdateMenuCommand { get; set; }
        #endregion

        public ObservableCollection<INavButtonInfo> ActiveButtonInfos { get; set; } = new ObservableCollection<INavButtonInfo>();

        #region Constructor

        [ExcludeFromCodeCoverage]
        public NavigationViewModel()
        {
            // This constructor sets the menu open. It leaves the Home button unselected and both
            // commands null, unlike the constructor that takes a service.
            this.IsMenuButtonChecked = true;
            this.ActiveButtonInfos.Add(new HomeButtonInfo());
        }

        public NavigationViewModel(IUtilityService utilityService)
        {
            this.mUtilityService = utilityService;
            this.mUtilityService.Subscription.SubscribeEvents(this);

            this.ActiveButtonInfos.Add(new HomeButtonInfo{IsMenuSelected = true});
            this.NavigateCommand = new CommandHandler(Navigate, null);
            this.UpdateMenuCommand = new CommandHandler(UpdateMenu, null);
        }
        #endregion

        #region ICommand Handlers

        public void Navigate(object parameter)
        {
            // Parameters of any other type, including null, fall through the switch and do
            // nothing.
            switch(parameter)
            {
                case UtilityButtonInfo utilityButtonInfo:
                {
                    mUtilityService.OpenUtility(utilityButtonInfo.UtilityInfo);
                    break;
                }
                case HomeButtonInfo homeButtonInfo:
                {
                    // Home asks the service to hide with null instead of a specific utility.
                    // NotifyUtilityHide here does nothing, so the button selection is left as it
                    // was.
                    mUtilityService.HideUtility(null);
                    break;
                }
            }
        }

        protected internal void UpdateMenu(object parameter)
        {
            // The parameter arrives as a string such as "True" or "false". A non-string throws. A
            // string that bool.TryParse rejects, such as "yes", leaves the menu state unchanged.
            if (!(parameter is string isOpenView))
            {
                throw new ArgumentException(CLASS_NAME + ".UpdateMenu: The menu state was not specified.");
            }
            bool isOpen;
            if(bool.TryParse(isOpenView, out isOpen))
            {
                this.IsMenuButtonChecked = isOpen;
            }
        }
        #endregion

        #region IUtilityEvents Interface methods
        public void NotifyUtilityOpen(IUtilityInfo utility)
        {
            bool isFound = false;
            foreach (var buttonInfo in ActiveButtonInfos)
            {
                // Every button is deselected first, so after the loop only the button for the
                // opened utility is selected.
                if (buttonInfo is BaseButtonInfo baseButtonInfo)
                {
                    baseButtonInfo.IsMenuSelected = false;
                }

                // Both sides are interface references, so == compares identity. A button is reused
                // only when the same IUtilityInfo instance is passed again.
                if (buttonInfo is UtilityButtonInfo utilityButtonInfo &&
                    utilityButtonInfo.UtilityInfo == utility)
                {
                    utilityButtonInfo.IsMenuSelected = true;
                    isFound = true;
                }

            }
            // The first opening of a utility appends its button already selected. For example,
            // opening A, then B, then A again leaves the list as Home, A, B with A selected.
            if (!isFound)
            {
                ActiveButtonInfos.Add(new UtilityButtonInfo(utility){IsMenuSelected = true} );
            }
        }

        [ExcludeFromCodeCoverage]
        public void NotifyUtilityHide(IUtilityInfo utility)
        {

        }
        #endregion
    }
}
