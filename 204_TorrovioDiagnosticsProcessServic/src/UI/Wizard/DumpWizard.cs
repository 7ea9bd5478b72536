/*
 * Hosts the dump wizard as three navigation pages: process, configuration and output. An
 * externally supplied navigation view manager controls them. Initialize only writes a debug log
 * entry, and command-line use is always rejected.
 */
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.Common.UI.Navigation;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.ProcessService.UI.Wizard
{
    public class DumpWizard : IDumpWizardUtility
    {
        private readonly IFileLoggerService mFileLoggerService;

        public DumpWizard(INavigationViewManager sharedViewManager, IFileLoggerService fileLoggerService)
        {
            this.mFileLoggerService = fileLoggerService;
            // Pages are added in this order. Only the built control is kept; the builder and the
            // navigation object it returns are not held.
            this.View = new NavigationView.Builder()
                                            .AddNavView(new ProcessView())
                                            .AddNavView(new ConfigurationView())
                                            .AddNavView(new OutputView())
                                            .UseExternalNavigationControl(sharedViewManager)
                                            .Build().View;
        }

        public UserControl View { get; }

        public void Initialize()
        {
            this.mFileLoggerService.Debug("Initializing the DumpWizard", LogCategories.General);
        }

        public void ProcessCommandLine(string[] args)
        {
            // Always throws, so callers must not route command-line arguments to this utility.
            throw new NotImplementedException($"{nameof(DumpWizard)} does not support command line");
        }
    }
}
