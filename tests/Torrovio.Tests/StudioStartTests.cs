using System;
using System.IO;
using Moq;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Options.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio;
using Torrovio.Studio.Services;
using Torrovio.Studio.Workspace;
using Torrovio.Updater.TypeManagement;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's start (programs/Studio App.OnStartup) step by step, with the user's folders in a temporary folder,
    /// as far as it goes without WPF. The start sets what lives as long as the studio (the view model locator, the server
    /// helpers, the registration service's assembly resolvers): each case runs in an application domain of its own.
    /// </summary>
    public class StudioStartTests
    {
        [Fact]
        public void Start_BuildsTheStudioContainerAndRunsTheStartupServicesOfItsLoad() => RunInOwnDomain(nameof(StudioStart.Start));

        [Fact]
        public void RegisterPlugin_AShellConfigurationWithASyntaxErrorIsAnErrorNamingTheFileAndThePlace() => RunInOwnDomain(nameof(StudioStart.RegisterPluginWithASyntaxError));

        internal static void RunInOwnDomain(string scenario) => RunInOwnDomain(typeof(StudioStart), scenario);

        /// <summary>A scenario (a method, given the arguments) of a fixture that is made for it and disposed after it, in a domain of its own.</summary>
        internal static void RunInOwnDomain(Type fixture, string scenario, params object[] arguments)
        {
            var domain = AppDomain.CreateDomain(fixture.Name + "-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("fixture", fixture.FullName);
                domain.SetData("scenario", scenario);
                domain.SetData("arguments", arguments);
                domain.DoCallBack(RunScenario);
                var failure = (string)domain.GetData("failure");
                Assert.True(failure == null, failure);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunScenario()
        {
            string failure = null;
            try
            {
                var fixture = typeof(StudioStart).Assembly.GetType((string)AppDomain.CurrentDomain.GetData("fixture"));
                using (var start = (IDisposable)Activator.CreateInstance(fixture, true))
                {
                    fixture.GetMethod((string)AppDomain.CurrentDomain.GetData("scenario")).Invoke(start, (object[])AppDomain.CurrentDomain.GetData("arguments"));
                }
            }
            catch (Exception e)
            {
                failure = ((e as System.Reflection.TargetInvocationException)?.InnerException ?? e).ToString();
            }
            AppDomain.CurrentDomain.SetData("failure", failure);
        }
    }

    internal partial class StudioStart : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "studiostart-" + Guid.NewGuid().ToString("N"));
        private readonly string mUserConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string mUserData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly DIContainer mContainer = new DIContainer();
        private readonly string mProduct = Environment.GetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3");
        private readonly ProductAssemblyResolver mProductResolver;
        private readonly StudioOptions mOptions = new StudioOptions();
        private readonly RegistrationService<StudioOptions> mRegistration;
        // The machine's common configuration, put by the installer in the common application data folder: the credential
        // store reads it in the Studio load (SecurityServiceInitializer). One without servers, keeping the user's
        // configurations in the user's application data, is there meanwhile.
        private readonly MachineFile mCommonConfig;
        private string mShippedShellConfig;
        private string mShippedTemplates;

        public StudioStart()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(mTemp, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(mTemp, "data"));
            // the installed product's folder, and the resolver the Studio's start makes before its registration service:
            // the product's former assembly names (the autopilot's prompts among them) resolve to the library
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", AppDomain.CurrentDomain.BaseDirectory);
            mProductResolver = new ProductAssemblyResolver("Runtime3", "NativeFoundation");
            mCommonConfig = MachineFile.CommonConfig(SecurityConfigFixture.NO_SERVERS);

            // StudioRegistrationService is internal to the library (visible to the studio's exe only)
            mRegistration = (RegistrationService<StudioOptions>)Activator.CreateInstance(
                typeof(StudioOptions).Assembly.GetType("Torrovio.Studio.Services.StudioRegistrationService", true), mContainer);
            mRegistration.RegisterStartupServices(new string[0], mOptions);
            mRegistration.RegisterRequiredServices();
        }

        public void Dispose()
        {
            mContainer.Dispose();
            mProductResolver.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mUserConfig);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", mUserData);
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", mProduct);
            mCommonConfig.Dispose();
            if (mShippedShellConfig != null) File.Delete(mShippedShellConfig);
            if (mShippedTemplates != null) Directory.Delete(mShippedTemplates, true);
            if (Directory.Exists(mTemp)) Directory.Delete(mTemp, true);
        }

        // the user's studio configuration (its Shell section), read before the one beside the exe
        private void WriteShellConfiguration(string json)
        {
            string userFolder = mContainer.GetInstance<IConfigurationService>().GetUserPath();
            Directory.CreateDirectory(userFolder);
            File.WriteAllText(Path.Combine(userFolder, "ShellConfigModel.json"), json);
        }

        public void Start()
        {
            mContainer.AddSingleton<global::RaltaRix.Robotics.IRoboticComponentService>(() => null, false);
            // WPF under Mono: the window, dialog and main window services (IWindowManagementService, IDialogService,
            // IMainWindowService) name WPF types, so neither they nor mocks of them load. The connection manager the legacy
            // start creates in the load is built with mocks of what takes them (its credential dialog, the sign-in
            // configuration with the main window's handle) and of the UI service (WpfUIService, WPF).
            mContainer.AddSingleton<global::RaltaRix.Server.IConnectionManagerService>(() => new global::RaltaRix.Server.Client.Services.ConnectionManagerService(
                mContainer, Mock.Of<Torrovio.RaltaRix.Services.ICredentialDialogService>(), mContainer.GetInstance<Torrovio.Authentication.Services.IAuthenticationOptionsService>(),
                Mock.Of<global::RaltaRix.Server.Client.Services.IAuthenticationConfigurationService>(),
                mContainer.GetInstance<global::RaltaRix.Server.Client.Services.RefreshStrategy.IRefreshTokenHandlerFactory>(), Mock.Of<System.Windows.Forms.Design.IUIService>(), mContainer.GetInstance<ILogger>()));
            // The load's other services that take them stand in: registered first, the load keeps them and does not start
            // them (the message boxes; the design-time runtime, a WPF class; the autopilot's capabilities, the asset upgrade,
            // what's new, notification, debugger, evaluation and ASO monitors, the console test runner's runtime containers).
            foreach (var wpfBound in new[] { typeof(IMessageService), typeof(Torrovio.Design.Services.IRuntimeService),
                typeof(Torrovio.Autopilot.Design.Capabilities.ICapabilityExecutor), typeof(Torrovio.Deployment.Design.Services.IAssetsUpgradeMonitor),
                typeof(Torrovio.Design.Services.IWhatsNewSettingsService), typeof(Torrovio.Notifications.Services.INotificationMonitor),
                typeof(global::RaltaRix.Automation.Debugging.IDebugInitializer), typeof(Torrovio.Studio.Debugging.Services.Evaluation.IEvaluationController),
                typeof(Torrovio.Studio.Plugin.Services.IAssistedSignOnMonitor), typeof(Torrovio.Testing.Services.IConsoleTestRunner) })
            {
                var standIn = ((Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(wpfBound))).Object;
                mContainer.AddSingleton(wpfBound, () => standIn);
            }

            // the naming rules, shipped beside the studio's exe, are read in the load (the naming rules service starts there): they are put
            // in the application folder (the library's, which the test runner copies elsewhere; left there for the other domains' loads) and
            // copied into the user's folder, which the installed product has, on their first read, as the Shell configuration is
            string namingRules = Path.Combine(mContainer.GetInstance<IConfigurationLocationService>().GetApplicationLocation(), "NamingRules.json");
            if (!File.Exists(namingRules)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NamingRules.json"), namingRules, true);
            Directory.CreateDirectory(mContainer.GetInstance<IConfigurationService>().GetUserPath());
            // App.LoadStudioContainer
            mContainer.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
            mContainer.GetInstance<IBootstrapServiceLoader>().LoadBootstrapServices(mContainer).LoadContainerServices(mContainer, SupportedContainers.Studio);
            // the server connectivity options page, started in the load, read its user name through the runtime settings
            var serverOptions = mContainer.GetInstance<ServerConnectivityOptionsViewModel>();
            Assert.Equal(string.Empty, serverOptions.Username);

            // The start stops here under Mono. RegisterPlugin asks the plug-in (the library) for its exported types, which
            // fail to load where WPF is missing (ReflectionTypeLoadException), then initializes its exports, of which the debugger
            // service (main window, dialogs, notifications), the deploy, message manifest and password dialogs, find usages,
            // recording import and launcher and the AI query UI take WPF services; CreateMonitorServices resolves the state
            // change service (the debugger service); StudioViewModel holds WPF fields; IApplicationInitializationService's
            // startup options take the WPF file pickers and its system events the window interop service.
            // RegisterUI and the options take nothing of these: they run.
            // the studio's Shell configuration, shipped beside its exe, names the plug-in: it stands in the library
            // (the application folder is the library's, which the test runner copies elsewhere)
            mShippedShellConfig = Path.Combine(mContainer.GetInstance<IConfigurationLocationService>().GetApplicationLocation(), "ShellConfigModel.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShellConfigModel.json"), mShippedShellConfig, true);
            // and its templates, shipped beside it too
            ShipTemplates(Path.GetDirectoryName(mShippedShellConfig));
            Assert.Equal("Torrovio.Product", mContainer.GetInstance<IPluginDiscoveryService>().GetPluginFileName());
            // the plug-in's load of the design side (PluginService.RegisterServices), which needs no exported type
            new Torrovio.Studio.Plugin.Imports.PluginService(mContainer).RegisterServices();
            mRegistration.RegisterUI();
            mContainer.GetInstance<IStudioOptionsService>().SetOptions(mOptions);

            Assert.IsAssignableFrom<IWorkspaceFileService>(mContainer.GetInstance<IFileService>());
            Assert.Same(mOptions, mContainer.GetInstance<IStudioOptionsService>().GetOptions());
            Assert.IsType<ServerConnectivityOptionsViewModel>(Torrovio.Core.Shared.ViewModels.ViewModelLocator.GetService(typeof(ServerConnectivityOptionsViewModel)));
        }

        // the templates the build ships beside the tests, put beside the library where that is elsewhere
        private void ShipTemplates(string applicationFolder)
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TemplateService.TEMPLATES_FOLDER);
            string templates = Path.Combine(applicationFolder, TemplateService.TEMPLATES_FOLDER);
            if (string.Equals(Path.GetFullPath(shipped), Path.GetFullPath(templates), StringComparison.Ordinal) || Directory.Exists(templates))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var copy = templates + file.Substring(shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            mShippedTemplates = templates;
        }

        public void RegisterPluginWithASyntaxError()
        {
            WriteShellConfiguration("{\"Shell\":{\"pluginAssembly\":");

            Assert.False(mRegistration.RegisterPlugin(out string error));

            string file = Path.Combine(mContainer.GetInstance<IConfigurationService>().GetUserPath(), "ShellConfigModel.json");
            Assert.StartsWith("A configuration file contains an invalid value and Robot Studio cannot continue.", error);
            Assert.Contains("open the " + file + " file in a text editor and replace the invalid value 'Shell.pluginAssembly' that is found on line # 1 at position 27.", error);
        }
    }
}
