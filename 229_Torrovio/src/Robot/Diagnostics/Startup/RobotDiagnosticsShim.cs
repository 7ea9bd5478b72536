/*
 * Decides from the command line how robot diagnostics start: no arguments or Tool opens the full
 * window; anything else is parsed into a mode and a service name. Utility mode opens a utility
 * window whose view model launches the utility, and headless mode hands it to the injected
 * IUtilityLauncher. Both map the service name to its interface type and pass on the tokens after
 * the first two.
 */
using System;
using System.Linq;
using System.Windows;
using CommandLine;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Robot.Diagnostics.Services.Utilities.Environment;
using Torrovio.Robot.Diagnostics.Services.Utilities.Process;
using Torrovio.Robot.Diagnostics.UI;
using Torrovio.Robot.Diagnostics.Services;
using Torrovio.Robot.Diagnostics.Services.Utilities;
using Torrovio.Shared;
using IProcessService = Torrovio.Diagnostics.Common.Services.IProcessService;
using ExcludeFromCodeCoverage = System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute;

namespace Torrovio.Robot.Diagnostics.Startup
{
    public class RobotDiagnosticsShim
    {
        private readonly ICommandLineService mCommandLineService;
        private readonly IApplicationWindowService mApplicationWindowService;
        private readonly IUtilityLauncher mUtilityLauncher;

        /// <summary>
        /// Resolves all three services at construction, so the DI container must already hold them
        /// when this object is built.
        /// </summary>
        public RobotDiagnosticsShim(IDIContainer diContainer)
        {
            mCommandLineService = diContainer.GetInstance<ICommandLineService>();
            mApplicationWindowService = diContainer.GetInstance<IApplicationWindowService>();
            mUtilityLauncher = diContainer.GetInstance<IUtilityLauncher>();
        }

        public void Launch(string[] args)
        {
            // The check on args[0] ignores case, so tool, TOOL and Tool all select tool mode
            // before any parsing happens.
            if (args.Length == 0 || args[0].Equals(ServiceOptions.LaunchMode.Tool.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                LaunchToolMode();
            }
            else
            {
                ParseModeAndService(args);
            }
        }

        private void ParseModeAndService(string[] args)
        {
            // Option names and enum values match regardless of case, -- ends option parsing, and
            // unknown arguments are skipped instead of failing the parse.
            Parser p = new Parser(parserSettings =>
            {
                parserSettings.HelpWriter = Console.Out;
                parserSettings.CaseSensitive = false;
                parserSettings.CaseInsensitiveEnumValues = true;
                parserSettings.EnableDashDash = true;
                parserSettings.IgnoreUnknownArguments = true;
            });

            p.ParseArguments<ServiceOptions>(args)
                .WithParsed(option =>
                {
                    // Options drops the first two tokens: for args Utility ProcessService a b,
                    // Options holds a and b.
                    ProcessParsedArgs(new ServiceOptions
                                              {
                                                  Name = option.Name,
                                                  Mode = option.Mode,
                                                  Options = args.Skip(2)
                                              });
                })
                .WithNotParsed(errors => { mCommandLineService.ProcessCommandLineError(errors); });
        }

        private void ProcessParsedArgs(ServiceOptions option)
        {
            // Tool mode reached through parsing is not handled here and throws, like any other
            // unlisted mode.
            switch (option.Mode)
            {
                case ServiceOptions.LaunchMode.Utility:
                    LaunchUtilityMode(option);
                    break;

                case ServiceOptions.LaunchMode.Headless:
                    LaunchHeadlessMode(option);
                    break;

                default:
                    throw new ApplicationException($"{option.Mode} is not a supported launch mode");
            }
        }

        [ExcludeFromCodeCoverage]
        protected virtual void LaunchToolMode()
        {
            // Calls HideApplication before the WPF app starts; utility mode does not make this
            // call.
            mApplicationWindowService.HideApplication();
            // WPF allows one Application per AppDomain, so only one of these launch paths can run
            // in a process.
            Application app = new Application();
            UpdateResources(app);
            app.Run(new MainWindow());
        }

        [ExcludeFromCodeCoverage]
        protected virtual void LaunchUtilityMode(ServiceOptions option)
        {
            Application app = new Application();
            UpdateResources(app);
            UtilityMainWindow mainWindow = new UtilityMainWindow();
            // The window's DataContext must implement IUtilityLauncher; anything else throws
            // before the app starts.
            IUtilityLauncher launcher = mainWindow.DataContext as IUtilityLauncher;
            if (launcher == null)
            {
                throw new ApplicationException("Utility Window doesn't support launching capabilities");
            }
            // The utility is launched before Run, so it is set up before the window's message loop
            // starts.
            launcher.LaunchUtility(ConvertServiceNameToType(option.Name), option.Options.ToArray());
            app.Run(mainWindow);
        }

        private void LaunchHeadlessMode(ServiceOptions option)
        {
            // Creates no WPF Application; the injected launcher gets the same service type and
            // arguments as utility mode.
            mUtilityLauncher.LaunchUtility(ConvertServiceNameToType(option.Name), option.Options.ToArray());
        }

        protected Type ConvertServiceNameToType(ServiceOptions.ServiceName serviceName)
        {
            // Maps each service name to the interface ServiceInfoContainer knows, e.g.
            // EnvironmentService gives IEnvironmentService, which loads the environment service
            // assembly.
            switch (serviceName)
            {
                case ServiceOptions.ServiceName.ProcessService:
                    return typeof(IProcessService);
                case ServiceOptions.ServiceName.IntegrationService:
                    return typeof(IIntegrationService);
                case ServiceOptions.ServiceName.EnvironmentService:
                    return typeof(IEnvironmentService);
                default:
                    throw new ApplicationException("Unable to convert unknown service name '" + serviceName + "' to a Type");
            }
        }

        [ExcludeFromCodeCoverage]
        private void UpdateResources(Application app)
        {
            //Load application resources
            if (app.Resources.Contains("ApplicationResources"))
            {
                // A dictionary already stored under ApplicationResources is kept, so a second call
                // adds nothing.
                return;
            }

            ResourceDictionary applicationResources = new ResourceDictionary();
            // The shared styles are merged into a new dictionary, and that whole dictionary is
            // stored under one key.
            applicationResources.MergedDictionaries.Add(new SharedResourceDictionary
            {
                Source =
                    new Uri(
                        "pack://application:,,,/Torrovio.Product;component/202_TorrovioDiagnosticsCommon/src/Styles/ApplicationResources.xaml"),
            });
            
            app.Resources.Add("ApplicationResources", applicationResources);
        }
    }
}
