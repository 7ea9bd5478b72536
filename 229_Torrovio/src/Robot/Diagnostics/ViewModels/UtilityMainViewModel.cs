/*
 * Hosts a single utility when the application is launched in utility mode. As the
 * IUtilityLauncher, it hides the application window and finds the diagnostics service for the
 * requested type. It then lets that service process the arguments and publishes the service's view
 * through UtilityControl for binding. Setting UtilityControl raises a change notification so the
 * bound content updates. Dispatcher exceptions go to the file logger when a WPF Application
 * exists.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;

using Startup;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

    public class UtilityMainViewModel : BaseNotifyPropertyChanged, IUtilityLauncher
    {
        #region Private Members

        private UserControl mUserControl;

        private readonly IServiceInfoContainer mServiceInfoContainer;
        private readonly IApplicationWindowService mApplicationWindowService;

        #endregion

        #region Properties
        public UserControl UtilityControl
        {
            get => mUserControl;
            private set
            {
                mUserControl = value;
                RaisePropertyChanged(nameof(UtilityControl));
            }
        }
        #endregion

        #region Constructor
        [ExcludeFromCodeCoverage]
        public UtilityMainViewModel() { }

        public UtilityMainViewModel(IServiceInfoContainer serviceInfoContainer, IApplicationWindowService applicationWindowService, IFileLoggerService fileLoggerService)
        {
            this.mServiceInfoContainer = serviceInfoContainer;
            this.mApplicationWindowService = applicationWindowService;

            // Application.Current is null when no WPF Application object exists. In that case no
            // dispatcher handler is attached.
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException +=
                    fileLoggerService.ApplicationUnhandledException;
            }
        }
        #endregion
        #region Interface IUtilityLauncher methods

        /// <summary>
        /// Launch a utility service as a Torrovio Diagnostics Utility.
        /// </summary>
        /// <param name="serviceType">The Type of the utility service to launch.</param>
        /// <param name="args">Command line arguments provided with the launch request.</param>
        public void LaunchUtility(Type serviceType, string[] args)
        {
            // The window is hidden before the lookup. A failed lookup therefore throws with the
            // application already hidden.
            this.mApplicationWindowService.HideApplication();
            var diagnosticsProvider = mServiceInfoContainer.GetDiagnosticsService(serviceType);
            if (diagnosticsProvider == null)
            {
                throw new ApplicationException($@"Failed to find service of type {serviceType}");
            }

            // ProcessUtilityMode runs before View is read, so the control published is whatever
            // the service holds after processing the arguments.
            diagnosticsProvider.ProcessUtilityMode(args);
            this.UtilityControl = diagnosticsProvider.View;
        }
        #endregion

    }
}
