using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System;
using Torrovio.Core.Configuration.Processors;
using Torrovio.Core.Configuration;
using Torrovio.Core.Environments;
using RaltaRix.Design;
using Torrovio.Shared.Persistence;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class CoreServicesTests
    {
        public interface IFirst { }
        public interface ISecond { }
        public interface IThird { }
        public interface IFourth { }

        [Service(typeof(IFirst), ServiceType.Singleton, SupportedContainers.Studio)]
        [Service(typeof(ISecond), ServiceType.Transient, SupportedContainers.RuntimeEngine, ServicePromotionMode.Promote)]
        [Service(typeof(IThird))]
        [Service(typeof(IFourth), ServiceType.GloballyShared)]
        public class SampleService : IFirst, ISecond, IThird, IFourth { }

        [Service(typeof(IFirst), ServiceType.OnDemand, SupportedContainers.Runtime)]
        public class OnDemandService : IFirst { }

        [Service(typeof(IFirst), Type = ServiceType.Prototype)]
        [Service(typeof(ISecond), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer)]
        [Service(typeof(IThird), Containers = SupportedContainers.Recording, PromotionMode = ServicePromotionMode.Promote)]
        public class NamedArgumentService : IFirst, ISecond, IThird { }


        private class AssemblyView : IReflectionOnlyAssembly
        {
            private readonly Type[] mTypes;
            private readonly bool mServiceAssembly;
            public AssemblyView(bool serviceAssembly, params Type[] types) { mServiceAssembly = serviceAssembly; mTypes = types; }
            public string FullName => "Torrovio.Sample";
            public AssemblyName GetName() => new AssemblyName(FullName);
            public IEnumerable<IReflectionOnlyType> GetTypes() => mTypes.Select(t => new TypeView(this, t));
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => mServiceAssembly && typeof(T) == typeof(ServiceAssemblyAttribute);
        }

        private static ServiceLibraryCreator Creator() => new ServiceLibraryCreator(null, null, null, null);

        [Fact]
        public void ServiceLibraryFilesEachAttributeFormAsSingletonOrTransient()
        {
            var library = Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(SampleService), typeof(OnDemandService)));

            var entries = library.AssemblyEntries.Single().ClassEntries;
            var sample = entries.Single(c => c.TypeName == typeof(SampleService).FullName);
            var first = sample.SingletonEntries.Single(e => e.TypeName == typeof(IFirst).FullName);
            Assert.Equal(SupportedContainers.Studio, first.SupportedContainers);
            var second = sample.TransientEntries.Single();
            Assert.Equal(typeof(ISecond).FullName, second.TypeName);
            Assert.Equal(ServicePromotionMode.Promote, second.PromotionMode);
            // the short forms: a singleton in every container unless the attribute says otherwise
            Assert.Equal(SupportedContainers.All, sample.SingletonEntries.Single(e => e.TypeName == typeof(IThird).FullName).SupportedContainers);
            Assert.Equal(SupportedContainers.All, sample.SingletonEntries.Single(e => e.TypeName == typeof(IFourth).FullName).SupportedContainers);
            Assert.Equal(3, sample.SingletonEntries.Count);
            // any kind other than a singleton is registered as a transient
            var onDemand = entries.Single(c => c.TypeName == typeof(OnDemandService).FullName);
            Assert.Empty(onDemand.SingletonEntries);
            Assert.Equal(SupportedContainers.RuntimeEngine, onDemand.TransientEntries.Single().SupportedContainers);
        }

        [Fact]
        public void ServiceLibraryReadsKindAndContainersSetByName()
        {
            var entry = Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(NamedArgumentService))).AssemblyEntries.Single().ClassEntries.Single();

            var first = entry.TransientEntries.Single();
            Assert.Equal(typeof(IFirst).FullName, first.TypeName);
            Assert.Equal(SupportedContainers.All, first.SupportedContainers);
            Assert.Equal(SupportedContainers.Designer, entry.SingletonEntries.Single(e => e.TypeName == typeof(ISecond).FullName).SupportedContainers);
            var third = entry.SingletonEntries.Single(e => e.TypeName == typeof(IThird).FullName);
            Assert.Equal(SupportedContainers.Recording, third.SupportedContainers);
            Assert.Equal(ServicePromotionMode.Promote, third.PromotionMode);
        }

        [Fact]
        public void ServiceLibrarySkipsAssembliesNotMarkedAsServiceAssemblies()
        {
            Assert.Empty(Creator().CreateLibraryForAssembly(new AssemblyView(false, typeof(SampleService))).AssemblyEntries);
            Assert.Empty(Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(CoreServicesTests))).AssemblyEntries);
            Assert.Throws<ArgumentNullException>(() => Creator().CreateLibraryForAssembly((IReflectionOnlyAssembly)null));
        }


        [Fact]
        public void RuntimeContainerStartupCreatesTheConnectionManager()
        {
            // as RuntimeRegistrationService.RegisterRequiredServices builds the runtime container, less what needs WPF, which Mono
            // lacks: RegistrationService<T> itself (of its [Registration] classes, DialogService and MainWindowService, which hold
            // WPF windows, stand as none) and WpfUIService (a mock of the UI service stands in); the library is read from the loaded
            // product, as Mono's CustomAttributeData does not read the attributes of the reflection-only (MetadataLoadContext) types
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.AddSingleton<IDialogService>(() => null, false);
            container.AddSingleton<IMainWindowService>(() => null, false);
            container.AddSingleton(() => new Moq.Mock<System.Windows.Forms.Design.IUIService>().Object);
            // nothing registers the runtime program's UI thread invoker yet (the termination service behind the shutdown listener needs it)
            container.AddSingleton(() => new Moq.Mock<IUIThreadInvoker>().Object);
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
            var product = typeof(ServiceLibraryCreator).Assembly;
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(product));
            // the runtime's other startup services, run after the legacy one, the type resolution, the component dictionary, the external
            // shutdown listener, the test result monitor, the cloned instance broker and the component index, wait on services nothing registers yet or that RegistrationService<T> registers;
            // Runtime implements IRuntimeWindowService, which names WPF's Window: Mono cannot load its type
            library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => c.TypeName == typeof(global::Torrovio.Core.RaltaRixServices.WpfUIService).FullName
                || c.TypeName == typeof(global::Torrovio.Runtime.Core.Services.Runtime).FullName
                || !new[] { typeof(LegacyStartupInitialization), typeof(global::Torrovio.Runtime.Core.Services.RuntimeComponentDictionary), typeof(global::RaltaRix.TypeManagement.TypeResolutionService),
                    typeof(global::Torrovio.Runtime.Core.Services.ExternalShutdownService), typeof(global::Torrovio.Autopilot.Design.Services.TestResultMonitor),
                    typeof(global::RaltaRix.Automation.Runtime.ClonedInstanceBroker), typeof(global::Torrovio.Core.RaltaRixServices.ComponentIndexService) }.Any(t => t.FullName == c.TypeName)
                    && c.SingletonEntries.Any() && typeof(IStartupInitialization).IsAssignableFrom(product.GetType(c.TypeName)));

            // loading the runtime services runs LegacyStartupInitialization, which asks the container for the connection manager, then
            // starts the runtime's one component dictionary (built through the runtime options, started through the component info
            // service), the listener for an external shutdown (on a task of the task runner), the test result monitor (on an event of
            // the sync event factory) and the cloned instance broker (over the component index); a failed start throws
            loader.LoadContainerServices(container, library, SupportedContainers.Runtime);
            container.GetInstance<global::Torrovio.Runtime.Core.Services.IExternalShutdownService>().StopListening();
            container.GetInstance<global::Torrovio.Autopilot.Design.Services.ITestResultMonitor>().TestDone();
            // the cloned instance broker, started with the component index, is one for all who ask
            Assert.Same(container.GetInstance<global::RaltaRix.Automation.IClonedInstanceBroker>(), container.GetInstance<global::RaltaRix.Services.ICloningService>());

            Assert.IsType<global::RaltaRix.Server.Client.Services.ConnectionManagerService>(global::RaltaRix.Server.RaltaRixServerHelper.ConnectionManagerService);
            Assert.Same(container.GetInstance<global::Torrovio.Core.ComponentServices.IComponentDictionaryService>(), container.GetInstance<global::Torrovio.Runtime.Core.Services.IRuntimeComponentDictionary>());
        }

        [Fact]
        public void ReflectionOnlyLoaderResolvesAgainstTheFrameworkFolderWhereNoWindowsDesktopRuntimeStands()
        {
            // .NET Framework (and Mono) has no WindowsDesktop.App runtime folder: the framework folder and its WPF subfolder serve
            var container = new DIContainer();
            container.RegisterCoreServices();
            new BootstrapServiceLoader().LoadBootstrapServices(container);
            using (var loader = container.GetInstance<IReflectionOnlyAssemblyLoader>())
            {
                Assert.NotNull(loader.LoadByName(typeof(ServiceLibraryCreator).Assembly.GetName().Name));
                Assert.Contains(loader.GetAssemblyNames(true), f => Path.GetFileName(f) == "mscorlib.dll");
            }
        }

        [Fact]
        public void EveryServiceClassImplementsWhatItIsRegisteredAs()
        {
            // the container refuses a class registered as an interface it does not implement, and with it the whole container
            // only the types that load under Mono (a class whose base names WPF does not)
            var types = new ProductAssemblyView(typeof(ServiceLibraryCreator).Assembly).GetTypes().Select(v => ((TypeView)v).Type);
            var wrong = types.SelectMany(t => CustomAttributeData.GetCustomAttributes(t).Where(a => a.AttributeType == typeof(ServiceAttribute))
                .Select(a => (Type)a.ConstructorArguments[0].Value).Where(i => !Implements(t, i)).Select(i => t.FullName + " as " + i.FullName));
            Assert.Equal("", string.Join("; ", wrong));
        }

        // a service interface that names WPF types cannot be checked here
        private static bool Implements(Type type, Type service)
        {
            try { return service.IsAssignableFrom(type); } catch (TypeLoadException) { return true; }
        }

        [Fact]
        public void ServerConnectionServiceStandsInTheContainersOfTheConnectionManagerItWraps()
        {
            var entries = Creator().CreateLibraryForAssembly(new AssemblyView(true, typeof(ServerConnectionService),
                typeof(global::RaltaRix.Server.Client.Services.ConnectionManagerService))).AssemblyEntries.Single().ClassEntries;
            Assert.Equal(entries[1].SingletonEntries.Single().SupportedContainers, entries[0].SingletonEntries.Single().SupportedContainers);
        }

        [Fact]
        public void ConfigurationNamedByFileNameAloneIsReadFromTheUserLocation()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            var path = container.GetInstance<IConfigurationService>().GetUserPath<global::Torrovio.Applications.Recording.Models.RecordersTargetConfig>();
            Assert.Equal("RecordersTargetConfig.json", Path.GetFileName(path));
        }

        [Fact]
        public void EqualityServiceTellsWhetherARecordedValueChanged()
        {
            var service = new EqualityService(new TypeConversionService());
            Assert.True(service.CheckEquality(null, null, false));
            Assert.False(service.CheckEquality(null, "", false));
            Assert.True(service.CheckEquality(new DateTime(2024, 5, 1), new DateTime(2024, 5, 1), false));
            Assert.False(service.CheckEquality(new DateTime(2024, 5, 1), new DateTime(2024, 5, 2), false));
            Assert.True(service.CheckEquality("Robot", "ROBOT", true));
            Assert.False(service.CheckEquality("Robot", "ROBOT", false));
            // a value of another type is compared in the type of the first one
            Assert.True(service.CheckEquality("42", 42, false));
            Assert.False(service.CheckEquality(42, "43", false));
            // the selected indices of a list box: item by item
            Assert.True(service.CheckEquality(new List<int> { 1, 3 }, new List<int> { 1, 3 }, false));
            Assert.False(service.CheckEquality(new List<int> { 1, 3 }, new List<int> { 1 }, false));
        }

        [Fact]
        public void AutoResetEventKeepsItsSignalWhenAskedWhetherItIsSet()
        {
            using (var autoReset = new global::Torrovio.Shared.System.Services.SyncEventFactory().CreateAutoResetEvent(false))
            {
                Assert.False(autoReset.IsSet);
                autoReset.Set();
                Assert.True(autoReset.IsSet);
                Assert.True(autoReset.Wait(0));
                // the wait took the signal
                Assert.False(autoReset.IsSet);
                Assert.False(autoReset.Wait(0));
            }
        }

        public enum Sample
        {
            [Description("Described value")]
            Described,
            Plain
        }

        [Fact]
        public void EnumServiceReadsDescriptionsAndAttributes()
        {
            var service = new EnumService();
            Assert.Equal("Described value", service.GetDescription(Sample.Described));
            Assert.Equal("Plain", service.GetDescription(Sample.Plain));
            Assert.Equal("Described value", service.GetAttribute<Sample, DescriptionAttribute>(Sample.Described).Description);
            Assert.Null(service.GetAttribute<Sample, DescriptionAttribute>(Sample.Plain));
            Assert.Throws<ArgumentNullException>(() => service.GetDescription(null));
        }

        [Fact]
        public void DataProtectionRoundTripsAndPassesNull()
        {
            var service = new DataProtectionService();
            var protectedText = service.Protect("robot user", false);
            Assert.NotEqual("robot user", protectedText);
            Assert.Equal("robot user", service.Unprotect(protectedText, false));
            Assert.Null(service.Protect(null, false));
            Assert.Equal(string.Empty, service.Unprotect(string.Empty, false));
        }
    }

    public class RuntimeConfigTests : IDisposable
    {
        private readonly string mUser = Path.Combine(Path.GetTempPath(), "RuntimeConfigUser" + Guid.NewGuid().ToString("N"));
        private readonly string mInstall = Path.Combine(Path.GetTempPath(), "RuntimeConfigInstall" + Guid.NewGuid().ToString("N"));

        public RuntimeConfigTests()
        {
            Directory.CreateDirectory(mUser);
            Directory.CreateDirectory(mInstall);
        }

        public void Dispose()
        {
            Directory.Delete(mUser, true);
            Directory.Delete(mInstall, true);
        }

        private class Locations : IConfigurationLocationService, IConfigurationService
        {
            private readonly string mUser, mInstall;
            public Locations(string user, string install) { mUser = user; mInstall = install; }
            public string GetApplicationLocation() => mInstall;
            public string GetBaseUserPath() => mUser;
            public string GetUserLocation(ConfigurationLocation configurationLocation) => throw new NotSupportedException();
            public string GetBaseUserLocation(ConfigurationLocation configurationLocation) => throw new NotSupportedException();
            public bool Save(object instance) => throw new NotSupportedException();
            public bool Load<T>(out T instance) => throw new NotSupportedException();
            public bool Load<T>(out string path, out T instance) => throw new NotSupportedException();
            public bool Load<T>(string name, out T instance) => throw new NotSupportedException();
            public bool Load<T>(string name, out string path, out T instance) => throw new NotSupportedException();
            public string GetUserPath<T>() => throw new NotSupportedException();
            public string GetUserPath() => throw new NotSupportedException();
        }

        private RuntimeConfigLoaderService CreateLoader(out ILogger logger)
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.ResolveDependencies();
            logger = container.GetInstance<ILogger>();
            var locations = new Locations(mUser, mInstall);
            return new RuntimeConfigLoaderService(logger, locations, locations, new FileService(logger));
        }

        [Fact]
        public void ProcessorsFillTheModelFromTheUserCopyBeforeTheInstalledOne()
        {
            File.WriteAllText(Path.Combine(mInstall, "TorrovioRuntimeConfig.xml"),
                "<configuration><TrayIcon><ShowTrayIcon>true</ShowTrayIcon><HotKey>installed</HotKey></TrayIcon></configuration>");
            File.WriteAllText(Path.Combine(mUser, "TorrovioRuntimeConfig.xml"),
                "<?xml version='1.0'?><configuration><Logging Enabled='true' /><TrayIcon><ShowTrayIcon>False</ShowTrayIcon><HotKey>Ctrl+Alt+R</HotKey><FileName>robot.ico</FileName></TrayIcon>"
                + "<StartMyDay><AllowLocalApplications>true</AllowLocalApplications><ShowPathColumn>yes</ShowPathColumn></StartMyDay></configuration>");
            var loader = CreateLoader(out var logger);
            new RuntimeConfigTrayIconProcessor(logger, loader).Initialize();

            var model = loader.GetModel();
            Assert.False(model.TrayIcon.ShowTrayIcon);
            Assert.Equal("Ctrl+Alt+R", model.TrayIcon.HotKey);
            Assert.Equal("robot.ico", model.TrayIcon.FileName);
            Assert.Same(model, loader.GetModel());

            // a processor registered after the model was made still fills its section; an unreadable flag keeps the default
            new RuntimeConfigStartMyDayProcessor(logger, loader).Initialize();
            Assert.True(model.StartMyDay.AllowLocalApplications);
            Assert.False(model.StartMyDay.ShowPathColumn);
            Assert.True(loader.ConfigurationFileIsValid);

            // a reload reads the file again into a new model
            File.Delete(Path.Combine(mUser, "TorrovioRuntimeConfig.xml"));
            loader.Reload();
            Assert.Equal("installed", loader.GetRuntimeConfigModel().TrayIcon.HotKey);
            Assert.Equal(Path.Combine(mUser, "Projects", "1.2"), loader.GetPackageDownloadDirectory(new Version(1, 2)));
        }

        [Fact]
        public void MissingOrBrokenConfigLeavesTheProcessorsTheirDefaults()
        {
            File.WriteAllText(Path.Combine(mUser, "TorrovioRuntimeConfig.xml"), "<configuration><TrayIcon>");
            var loader = CreateLoader(out var logger);
            new RuntimeConfigTrayIconProcessor(logger, loader).Initialize();

            var model = loader.GetModel();
            Assert.True(model.TrayIcon.ShowTrayIcon);
            Assert.Null(model.TrayIcon.HotKey);
            Assert.False(loader.ConfigurationFileIsValid);
            Assert.Throws<ArgumentNullException>(() => loader.RegisterProcessor(null));
        }
    }

    public class CoreEnvironmentTests
    {
        private class ProjectContent : IProjectContentService
        {
            private readonly string mEnvironments;
            public ProjectContent(string environments) { mEnvironments = environments; }
            public bool TryGetContent(string relativePath, out string content)
            {
                content = relativePath == EnvironmentConsts.ENVIRONMENTS_FILE ? mEnvironments : null;
                return content != null;
            }
            public bool TryGetContent(string relativePath, out byte[] data) => throw new NotSupportedException();
            public bool TryGetContentById(string designCompId, out string content) => throw new NotSupportedException();
            public string GetContentById(string designCompId) => throw new NotSupportedException();
            public bool TryGetAllRelativeFilePaths(out string fileList) => throw new NotSupportedException();
            public bool TryGetFilePaths(out IEnumerable<string> files) => throw new NotSupportedException();
            public bool TryGetPathById(string designCompId, out string filePath) => throw new NotSupportedException();
            public bool TryGetIdByPath(string filePath, out string designCompId) => throw new NotSupportedException();
            public bool IsDesignComponent(string fileId) => throw new NotSupportedException();
            public bool IsDesignComponent(string fileId, bool throwOnError) => throw new NotSupportedException();
            public IEnumerable<string> GetIdsInDirectory(string directory, bool includeSubdirectories) => throw new NotSupportedException();
            public IEnumerable<string> GetFileIds(bool onlyDesignComps) => throw new NotSupportedException();
            public bool Contains(string id) => throw new NotSupportedException();
        }

        private static ActiveEnvironmentService Create(string environments)
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.ResolveDependencies();
            return new ActiveEnvironmentService(container.GetInstance<ILogger>(), new ProjectContent(environments), new SerializerService());
        }

        [Fact]
        public void ActiveEnvironmentIsChosenByNameFromTheEnvironmentsFile()
        {
            var model = new EnvironmentOverrideModel();
            model.Environments.Add(new EnvironmentInformation { Id = new ComponentIdentity("EnvironmentInformation-1"), Name = "Test" });
            model.Environments.Add(new EnvironmentInformation { Id = new ComponentIdentity("EnvironmentInformation-2"), Name = "Production" });
            var service = Create(new SerializerService().Serialize(model));
            var changes = 0;
            service.ActiveEnvironmentChanged += (s, e) => changes++;

            Assert.Equal("Default", service.GetActiveEnvironmentName());
            service.SetActiveEnvironment("Production");
            Assert.Equal(new ComponentIdentity("EnvironmentInformation-2"), service.GetActiveEnvironment());
            Assert.Equal("Production", service.GetActiveEnvironmentName());

            // an unknown name keeps the environment that was active; no name clears it
            service.SetActiveEnvironment("Staging");
            Assert.Equal("Production", service.GetActiveEnvironmentName());
            service.SetActiveEnvironment((string)null);
            Assert.True(ComponentIdentity.IsNullOrEmpty(service.GetActiveEnvironment()));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void WithoutAnEnvironmentsFileNothingBecomesActive()
        {
            var service = Create(null);
            var changes = 0;
            service.ActiveEnvironmentChanged += (s, e) => changes++;
            service.SetActiveEnvironment("Production");
            Assert.True(ComponentIdentity.IsNullOrEmpty(service.GetActiveEnvironment()));
            Assert.Equal(0, changes);
        }

        [Fact]
        public void FileStreamProviderTakesPathsAndFileUris()
        {
            var path = Path.Combine(Path.GetTempPath(), "StreamProvider" + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                var writer = new FileStreamProvider();
                writer.Initialize(path);
                using (var stream = writer.CreateStream()) { stream.WriteByte(42); }

                var reader = new FileStreamProvider();
                reader.Initialize(new Uri(path).AbsoluteUri);
                using (var stream = reader.OpenStream()) { Assert.Equal(42, stream.ReadByte()); }

                Assert.Throws<InvalidOperationException>(() => new FileStreamProvider().OpenStream());
                Assert.Throws<ArgumentNullException>(() => new FileStreamProvider().Initialize(" "));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TimerServiceRunsTheActionOnceAfterTheDelay()
        {
            var fired = new System.Threading.ManualResetEventSlim();
            var count = 0;
            var started = DateTime.UtcNow;
            new TimerService().RunDelayedAction(() => { System.Threading.Interlocked.Increment(ref count); fired.Set(); }, 100);
            Assert.True(fired.Wait(5000));
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(90));
            System.Threading.Thread.Sleep(200);
            Assert.Equal(1, count);
        }
    }
}
