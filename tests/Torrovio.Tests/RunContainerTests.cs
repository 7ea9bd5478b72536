using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// A run's container as the robot runtime makes it: the runtime program's container (its App's registrations, then
    /// RuntimeRegistrationService's, the Runtime load), whose runtime container factory (Torrovio.Runtime.Core) makes the run's container of the
    /// package it loaded over a bare service container (RuntimeController.StartRuntime). The runtime's registration and startup
    /// services live as long as their domain: each case runs in a domain of its own.
    /// </summary>
    public class RunContainerTests
    {
        [Fact]
        public void ARunsContainerHoldsItsPackageAnswersRuntimeAndServesTheRuntimesConstructor() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.MakeTheRunsContainer));

        [Fact]
        public void TheRuntimesLoadStartsNoStudioViewModel() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.ReadTheRuntimesLoad));

        [Fact]
        public void ARunsExecutionTrackerAndEventBusAreOneInstance() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.ResolveTheRunsSharedServicesTwice));
    }

    internal partial class RuntimeRun : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N"));
        // the machine's common configuration, which the runtime's security initializer reads: one without servers meanwhile
        private readonly MachineFile mCommonConfig =
            MachineFile.CommonConfig("<manifest><ConfigurationLocation>ApplicationData</ConfigurationLocation></manifest>");
        private readonly DIContainer mRuntime = new DIContainer();

        public RuntimeRun()
        {
            // the App registers the studio's window, message, selection and UI thread services (WPF: none or a mock here), no robotic
            // component service and the driver events stand-in, then its registration service, whose base registration's WPF
            // services (dialog, main window, UI service) likewise stand in
            mRuntime.AddSingleton<IWindowManagementService>(() => null, false);
            mRuntime.AddSingleton(() => Mock.Of<IMessageService>());
            mRuntime.AddSingleton(() => Mock.Of<IUIThreadInvoker>());
            mRuntime.AddSingleton<global::RaltaRix.Robotics.IRoboticComponentService>(() => null, false);
            mRuntime.AddSingleton<global::RaltaRix.Services.IDriverEventServiceEx, global::Torrovio.NotificationManager.DriverEventService>();
            mRuntime.AddSingleton<IDialogService>(() => null, false);
            mRuntime.AddSingleton<IMainWindowService>(() => null, false);
            mRuntime.AddSingleton(() => Mock.Of<System.Windows.Forms.Design.IUIService>());
            var registration = new RuntimeRegistrationService(mRuntime);
            registration.RegisterStartupServices(new string[0], new RuntimeOptions());
            registration.RegisterRequiredServices();
        }

        public void Dispose()
        {
            // the runtime's listener for an external shutdown runs on a task of its own
            mRuntime.GetInstance<IExternalShutdownService>().StopListening();
            mCommonConfig.Dispose();
            if (Directory.Exists(mTemp)) Directory.Delete(mTemp, true);
        }

        // the run of the sample project's package that Deploy makes (or of the given package), loaded by the runtime's package
        // loader (RuntimeController.LoadPackage); with a parent, a child run's (ChildRuntimeManager.LoadRuntimes)
        private IDIContainer Run(out IRuntimePackage runtimePackage, string package = null, IRuntime parent = null)
        {
            if (package == null)
            {
                DeployTests.RunDeploy(mTemp, "-p \"" + SampleProject.Create(mTemp) + "\" -o \"" + mTemp + "\"", out int exitCode);
                package = Path.Combine(mTemp, SampleProject.Name + DeploymentConsts.PACKAGE_EXTENSION);
            }
            Assert.True(mRuntime.GetInstance<IPackageLoader>().TryLoadPackage(package, out runtimePackage));
            return mRuntime.GetInstance<IRuntimeContainerFactory>().CreateContainer(runtimePackage, new ServiceContainer(), parent);
        }

        public void MakeTheRunsContainer()
        {
            var run = Run(out var package);
            Assert.Same(package, run.GetInstance<IRuntimePackage>());
            Assert.Equal(SampleProject.Name, run.GetInstance<IRuntimePackage>().GetManifest(true).Name);
            Assert.Equal(Torrovio.RaltaRix.Services.ContainerType.Runtime, run.GetInstance<Torrovio.RaltaRix.Services.IContainerTypeService>().GetContainerType());
            // Runtime itself names WPF (Mono does not load it): its constructor is read from the library's metadata; of what it takes,
            // the window helper's class (the core's WindowHelperService, every container) names WPF too
            var taken = ApplicationDesignerOpenTests.LargestConstructor("Torrovio.Runtime.Core.Services.Runtime");
            Assert.Equal("Torrovio.Core.Services.IWindowHelperService", string.Join(", ", taken.Where(name => run.TryGetInstance(typeof(RuntimeContainerFactory).Assembly.GetType(name) ?? Type.GetType(name)) == null)));
            // the settings it runs with are its package's: the new project's deployment version
            Assert.Equal(new Version(1, 0), run.GetInstance<Torrovio.RaltaRix.Settings.IProjectSettingsService>().GetSettingValue<Version>(Torrovio.RaltaRix.Settings.ProjectSettingsConsts.DEPLOYMENT_VERSION));
        }

        public void ReadTheRuntimesLoad()
        {
            // the classes the runtime's load registers as singletons, and so starts, read as its container loader reads the library
            var library = mRuntime.GetInstance<Torrovio.Core.ServiceManagement.IServiceLibraryCreator>().CreateLibraryForAssembly(typeof(RuntimeContainerFactory).Assembly.GetName().Name);
            var loaded = library.AssemblyEntries.Single().ClassEntries.Where(c => c.SingletonEntries.Any(e => e.SupportedContainers.HasFlag(Torrovio.RaltaRix.SupportedContainers.Runtime)))
                .Select(c => c.TypeName).ToList();
            Assert.Empty(ApplicationDesignerOpenTests.Metadata(product => loaded.Where(name => name.EndsWith("ViewModel")
                && product.GetType(name).GetInterfaces().Any(i => i.Name == nameof(Torrovio.RaltaRix.IStartupInitialization))).ToList()));
        }

        public void ResolveTheRunsSharedServicesTwice()
        {
            var run = Run(out _);
            // the entry point registers its session on the tracker the blocks subscribe on
            Assert.Same(run.GetInstance<global::RaltaRix.Automation.IExecutionTracker>(), run.GetInstance<global::RaltaRix.Automation.IExecutionTracker>());
            Assert.Same(run.GetInstance<global::RaltaRix.Server.Events.IEventDataService>(), run.GetInstance<global::RaltaRix.Server.Events.IEventDataService>());
        }
    }
}
