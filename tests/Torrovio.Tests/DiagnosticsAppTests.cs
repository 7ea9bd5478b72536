using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommandLine;
using Moq;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.EnvironmentService.Services;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Robot.Diagnostics;
using Torrovio.Robot.Diagnostics.Services;
using Torrovio.Robot.Diagnostics.Startup;
using Torrovio.Robot.Diagnostics.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;
using IProcessService = Torrovio.Diagnostics.Common.Services.IProcessService;

namespace Torrovio.Tests
{
    /// <summary>
    /// The Robot Diagnostics tool (Torrovio.Robot.Diagnostics) in the container its start (programs/RobotDiagnostics) sets up through the
    /// diagnostics' registration service: RobotDiagnosticsShim sends the arguments to the tool, a utility or a headless
    /// service; the home page lists and filters the services' utilities; the navigation bar follows the utilities opened.
    /// Under Mono WPF is missing: the tool and utility windows are not opened (the shim's window launches are replaced),
    /// the window service (it names WPF's Window) is left empty, and no diagnostics service loads (their base holds WPF's
    /// UserControl): a service asked for has the services of its namespace set up from the one library, and is not found.
    /// </summary>
    public class DiagnosticsAppTests : IDisposable
    {
        private readonly string mRuntime = Path.Combine(Path.GetTempPath(), "DiagnosticsAppTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mSavedRuntime = Environment.GetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3");
        private readonly DIContainer mContainer = new DIContainer();
        private readonly Mock<ICommandLineService> mCommandLine = new Mock<ICommandLineService>();
        private readonly string mCommonConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml");
        private readonly string mSavedCommonConfig;

        public DiagnosticsAppTests()
        {
            Directory.CreateDirectory(mRuntime);
            // the services' configuration names its folder in CommonConfig.xml: the test's own, the one found put back
            mSavedCommonConfig = File.Exists(mCommonConfig) ? File.ReadAllText(mCommonConfig) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(mCommonConfig));
            new System.Xml.Linq.XElement("manifest", new System.Xml.Linq.XElement("ConfigurationLocation", mRuntime)).Save(mCommonConfig);
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", mRuntime);

            // registered first, the registration keeps them: the real command line service shows the console and waits for a key
            mContainer.AddSingleton(typeof(IApplicationWindowService), () => null);
            mContainer.AddSingleton(() => mCommandLine.Object);
            // as the tool's start does, less the watch on assemblies loaded later (it would outlive the test)
            var registrationService = new RegistrationService(mContainer);
            registrationService.RegisterStartupServices(new string[0]);
            registrationService.RegisterRequiredServices();
            registrationService.RegisterUI();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", mSavedRuntime);
            if (mSavedCommonConfig != null)
                File.WriteAllText(mCommonConfig, mSavedCommonConfig);
            else
                File.Delete(mCommonConfig);
            mContainer.Dispose();
            Directory.Delete(mRuntime, true);
        }

        [Fact]
        public void ShimStartsTheToolAUtilityOrAHeadlessServiceAndRefusesAnUnknownMode()
        {
            var shim = new WindowlessShim(mContainer);

            shim.Launch(new string[0]);
            shim.Launch(new[] { "TOOL" });
            // as the runtime's Report Problem starts the tool
            shim.Launch(new[] { "Utility", "ProcessService", "--utilityName", "ReportProblem" });
            shim.Launch(new[] { "utility", "integrationservice" });
            Assert.Equal(new[] { "Tool", "Tool", "Utility IProcessService --utilityName ReportProblem", "Utility IIntegrationService " }, shim.Launched);

            // headless: the launcher asks the service container; the service's assembly is not in Runtime3, so the services
            // of its namespace are set up from the one library (those of the other services are not), all but the
            // diagnostics service itself, which does not load under Mono
            var unloaded = Assert.Throws<ApplicationException>(() => shim.Launch(new[] { "headless", "EnvironmentService", "--x" }));
            Assert.Equal($"CommandExecutor: Failed to get IDiagnosticsService for type '{typeof(IEnvironmentService)}'", unloaded.Message);
            Assert.IsType<EnvironmentValidationService>(mContainer.GetInstance<IEnvironmentValidationService>());
            Assert.False(mContainer.IsAdded(typeof(IProcessValidationService)));
            Assert.Throws<ApplicationException>(() => shim.Launch(new[] { "Headless", "ProcessService", "--PID", "42" }));
            Assert.True(mContainer.IsAdded(typeof(IProcessValidationService)));
            File.WriteAllText(Path.Combine(mRuntime, "Torrovio.Diagnostics.ProcessService.dll"), "not an assembly");
            var broken = Assert.Throws<ApplicationException>(() => shim.Launch(new[] { "Headless", "ProcessService" }));
            Assert.StartsWith(typeof(IProcessService) + " failed to load assembly due to the following exception:", broken.Message);
            Assert.Equal(typeof(string) + " is not a valid diagnostics service",
                Assert.Throws<ApplicationException>(() => mContainer.GetInstance<IServiceInfoContainer>().GetDiagnosticsService(typeof(string))).Message);

            shim.Launch(new[] { "Sideways", "ProcessService" });
            mCommandLine.Verify(c => c.ProcessCommandLineError(It.Is<IEnumerable<Error>>(e => e.Any(x => x.Tag == ErrorType.BadFormatConversionError))));
            Assert.Equal(4, shim.Launched.Count);
        }

        [Fact]
        public void HomePageListsTheServicesUtilitiesFiltersThemByNameOrDescriptionAndOpensOnlyAUtility()
        {
            var home = mContainer.GetInstance<HomeViewModel>();

            Assert.Equal(new[] { "Process Tools: Dump Wizard", "Environment Explorer: Assembly Analyzer, Image Analyzer", "Integration Utilities: " },
                home.ExpanderControls.Select(s => s.Name + ": " + string.Join(", ", s.Utilities.Select(u => u.Name))));
            Assert.Equal("True[True] True[True,True] False[]", Matches(home));

            home.ViewFilter = "IMAGE";
            home.TextChangedCommand.Execute(null);
            Assert.Equal("False[False] True[False,True] False[]", Matches(home));
            home.ViewFilter = "memory dumps";
            home.TextChangedCommand.Execute(null);
            Assert.Equal("True[True] False[False,False] False[]", Matches(home));
            home.ViewFilter = "";
            home.TextChangedCommand.Execute(null);
            Assert.Equal("True[True] True[True,True] False[]", Matches(home));

            Assert.Equal("Failed to find utility control", Assert.Throws<ArgumentException>(() => home.NavigateCommand.Execute("Dump Wizard")).Message);
            var dumpWizard = home.ExpanderControls[0].Utilities[0];
            Assert.Equal("Failed to find diagnostics service matching Dump Wizard", Assert.Throws<ApplicationException>(() => home.NavigateCommand.Execute(dumpWizard)).Message);
        }

        [Fact]
        public void NavigationBarAddsEachUtilityOpenedOnceSelectsItAndTakesTheMenuStateAsText()
        {
            var navigation = mContainer.GetInstance<NavigationViewModel>();
            var utilityService = mContainer.GetInstance<IUtilityService>();
            Assert.Contains(navigation, utilityService.Subscription.Subscribers);
            var utilities = mContainer.GetInstance<IServiceInfoContainer>().GetServiceInfos().SelectMany(s => s.Utilities).ToList();

            navigation.NotifyUtilityOpen(utilities[0]);
            navigation.NotifyUtilityOpen(utilities[2]);
            navigation.NotifyUtilityOpen(utilities[0]);
            // the view's radio group unchecks the others as the one opened again is checked
            Assert.Equal(new[] { "Home", "Dump", "Image" }, navigation.ActiveButtonInfos.Select(b => b.ShortName));
            Assert.Equal(new[] { false, true }, navigation.ActiveButtonInfos.Take(2).Cast<BaseButtonInfo>().Select(b => b.IsMenuSelected));

            navigation.UpdateMenuCommand.Execute("False");
            navigation.UpdateMenuCommand.Execute("maybe");
            Assert.False(navigation.IsMenuButtonChecked);
            Assert.Equal("NavigationViewModel.UpdateMenu: The menu state was not specified.",
                Assert.Throws<ArgumentException>(() => navigation.UpdateMenuCommand.Execute(false)).Message);
        }

        private static string Matches(HomeViewModel home)
        {
            return string.Join(" ", home.ExpanderControls.Select(s => s.IsMatch + "[" + string.Join(",", s.Utilities.Select(u => u.IsMatch)) + "]"));
        }

        /// <summary>
        /// The shim with its window launches (WPF) replaced by a record of what they were asked to open.
        /// </summary>
        private class WindowlessShim : RobotDiagnosticsShim
        {
            public readonly List<string> Launched = new List<string>();

            public WindowlessShim(IDIContainer diContainer) : base(diContainer)
            {
            }

            protected override void LaunchToolMode()
            {
                Launched.Add("Tool");
            }

            protected override void LaunchUtilityMode(ServiceOptions option)
            {
                Launched.Add($"Utility {ConvertServiceNameToType(option.Name).Name} {string.Join(" ", option.Options)}");
            }
        }
    }
}
