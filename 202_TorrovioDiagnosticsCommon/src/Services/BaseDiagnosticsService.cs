/*
 * Serves as the base for diagnostics services that expose a swappable view and initialize at
 * startup; derived classes supply Initialize and the headless and utility command-line modes.
 * Utilities are resolved from the shared container by type, and activating one replaces this
 * service's View with that utility's view.
 */
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;

namespace Torrovio.Diagnostics.Common.Services
{
    /// <summary>
    /// Defines a diagnostics service for view
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class BaseDiagnosticsService : IDiagnosticsService, IView, IStartupInitialization
    {
        /// <summary>
        /// Backing field for View; it stays null until a utility is activated or View is set.
        /// </summary>
        protected UserControl mCurrentUtilityView;
        protected readonly IDIContainer mDiContainer;
        protected readonly IFileLoggerService mFileLoggerService;
        protected readonly IConfigService mConfigService;

        public UserControl View
        {
            get => mCurrentUtilityView;
            set => mCurrentUtilityView = value;
        }

        public abstract void Initialize();

        protected BaseDiagnosticsService(IDIContainer diContainer, IFileLoggerService fileLoggerService, IConfigService configService)
        {
            mDiContainer = diContainer;
            mFileLoggerService = fileLoggerService;
            mConfigService = configService;
        }

        public abstract void ProcessHeadlessMode(string[] args);

        public abstract void ProcessUtilityMode(string[] args);

        public void ActivateUtility(IUtilityInfo utilityInfo)
        {
            if (utilityInfo == null)
            {
                // A null info is reported to the user and leaves View unchanged.
                MessageBox.Show($@"{this} is not able to activate a utility as the info object is null");
                return;
            }

            // GetUtility throws ArgumentException when the container cannot supply the utility, so
            // View is replaced only on success.
            var utility = GetUtility(utilityInfo.Type);
            View = utility.View;
        }

        public IDiagnosticsUtility GetUtility(Type utilityType)
        {
            // The pattern fails both when the container returns null and when it returns an object
            // that is not an IDiagnosticsUtility.
            if (!(GetService(utilityType) is IDiagnosticsUtility utility))
            {
                throw new ArgumentException($@"{GetType().Name}.{nameof(GetUtility)}: Failed to get utility of type {utilityType}");
            }

            return utility;
        }

        public object GetService(Type utilityType)
        {
            return mDiContainer.GetService(utilityType);
        }
    }
}
