/*
 * Switches the main window between the home page and the utility area by toggling two Visibility
 * properties when IUtilityService raises open and hide events. Each notification sets both
 * properties, so exactly one of them is Visible afterwards. Before the first notification the home
 * page shows and the utility area is collapsed. The constructor also hooks the main window's
 * Closing event and sends WPF dispatcher exceptions to the file logger.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Startup.Services;

using Services;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

    public class MainViewModel : BaseNotifyPropertyChanged, IUtilityEvents
    {
        public Visibility UtilityVisibility
        {
            get => mUtilityVisibility;
            set
            {
                mUtilityVisibility = value;
                RaisePropertyChanged(nameof(UtilityVisibility));
            }
        }
        public Visibility HomePageVisibility
        {
            get => mHomePageVisibility;
            set
            {
                mHomePageVisibility = value;
                RaisePropertyChanged(nameof(HomePageVisibility));
            }
        }
        private Visibility mUtilityVisibility = Visibility.Collapsed;
        /// <summary>
        /// This field keeps its default value, Visible, which is the zero member of the enum, so
        /// the home page starts out shown.
        /// </summary>
        private Visibility mHomePageVisibility;

        [ExcludeFromCodeCoverage]
        public MainViewModel() { }

        public MainViewModel(IUtilityService utilityService, IFileLoggerService fileLoggerService, IApplicationWindowService applicationWindowService)
        {
            this.mUtilityVisibility = Visibility.Collapsed;
            // Registering this instance lets the utility service call NotifyUtilityOpen and
            // NotifyUtilityHide on it.
            utilityService.Subscription.SubscribeEvents(this);
            Window mainWindow = applicationWindowService.GetApplicationMainWindow();
            // Without a main window, neither the Closing handler nor the dispatcher exception
            // logger is attached.
            if (mainWindow != null)
            {
                mainWindow.Closing += this.MainWindow_Closing;

                // Application.Current is null when no WPF Application object exists, and the
                // logger hookup is skipped in that case.
                if (Application.Current != null)
                {
                    Application.Current.DispatcherUnhandledException +=
                        fileLoggerService.ApplicationUnhandledException;
                }
            }          
        }

        [ExcludeFromCodeCoverage]
        protected internal void MainWindow_Closing(object sender, CancelEventArgs e)
        {

        }

        public void NotifyUtilityOpen(IUtilityInfo utility)
        {
            this.HomePageVisibility = Visibility.Collapsed;
            this.UtilityVisibility = Visibility.Visible;
        }

        public void NotifyUtilityHide(IUtilityInfo utility)
        {
            this.UtilityVisibility = Visibility.Collapsed;
            this.HomePageVisibility = Visibility.Visible;
        }
    }
}
