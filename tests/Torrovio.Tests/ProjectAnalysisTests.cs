using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Controls.Threading;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.Services;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalysis.Analyzers;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotRuntimeHelper.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class ProjectAnalysisTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "ProjectAnalysisTests-" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();
        private readonly Mock<IWorkspaceIndexService> mWorkspace = new Mock<IWorkspaceIndexService>();
        private readonly Mock<IComponentInfoService> mComponentInfo = new Mock<IComponentInfoService>();
        private readonly List<FileInformation> mFiles = new List<FileInformation>();

        public ProjectAnalysisTests()
        {
            Directory.CreateDirectory(mFolder);
            mContainer.AddSingleton(() => new Mock<ILogger>().Object);
            mWorkspace.Setup(w => w.GetAllFiles()).Returns(mFiles);
            mWorkspace.Setup(w => w.GetFileById(It.IsAny<string>())).Returns((string id) => mFiles.FirstOrDefault(f => f.Id == id));
            mContainer.AddSingleton(() => mWorkspace.Object);
            // every file of the workspace here is an automation
            mComponentInfo.Setup(c => c.IsDesignComponent(It.IsAny<ComponentIdentity>())).Returns(true);
            mComponentInfo.Setup(c => c.IsDesignComponentKind(It.IsAny<ComponentIdentity>(), DesignComponentKind.Automation)).Returns(true);
            mContainer.AddSingleton(() => mComponentInfo.Object);
            mContainer.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(mContainer));
            mContainer.AddSingleton<ITypeConversionService, TypeConversionService>();
            // the studio's services the part asks for (components, scopes, messages, dialogs): nothing loaded, nothing scoped
            Stub<IComponentDictionaryService>(); Stub<IScopedAutomationHelper>(); Stub<IScopedExecutionEvaluator>(); Stub<IStudioScopedAutomationHelper>();
            Stub<IAssetManager>(); Stub<IMessageManifestProvider>(); Stub<global::RaltaRix.Reflection.IMemberService>(); Stub<IHierarchyHelperService>();
            Stub<IComponentIndexService>(); Stub<ILegacySerializer>(); Stub<IMessageService>(); Stub<INotificationMessageService>();
            Stub<IUIThreadInvoker>(); Stub<ILegacyStartupInitialization>();
            // the dialog service names WPF's Window, which Mono has not: none stands for it (only the analysis dialog asks for it)
            mContainer.AddSingleton<IDialogService>(() => null, false);

            // the part's services as the container loader registers them from their [Service] attributes, running the startup
            // initialization by which each analyzer registers itself with the analyzer manager
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(mContainer);
            var library = mContainer.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new PartView());
            loader.LoadContainerServices(mContainer, library, SupportedContainers.All);
            Loader.UseDefaultViolationTypes = true;
        }

        public void Dispose()
        {
            mContainer.Dispose();
            try { Directory.Delete(mFolder, true); } catch (IOException) { }
        }

        private void Stub<T>() where T : class => mContainer.AddSingleton(() => new Mock<T>().Object);

        private IViolationTypeLoaderService Loader => mContainer.GetInstance<IViolationTypeLoaderService>();

        private T Analyzer<T>() => mContainer.GetInstance<T>();

        private void OpenWorkspace() => mWorkspace.Raise(w => w.Opened += null, new WorkspaceOpenedEventArgs(Path.Combine(mFolder, "Sample.torrovioProject")));

        // the analysis types of the analyzers of the part, as the service library reads them from the product
        private class PartView : IReflectionOnlyAssembly
        {
            private readonly Assembly mProduct = typeof(AnalyzerManager).Assembly;
            public string FullName => mProduct.FullName;
            public AssemblyName GetName() => mProduct.GetName();
            public IEnumerable<IReflectionOnlyType> GetTypes() => new AssemblyWrapper(mProduct).GetTypes()
                .Where(t => t.Namespace == typeof(AnalyzerManager).Namespace || t.Namespace == typeof(IProjectAnalyzer).Namespace).Select(t => new TypeView(this, t));
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => typeof(T) == typeof(ServiceAssemblyAttribute);
        }

        private class TypeView : IReflectionOnlyType
        {
            public TypeView(IReflectionOnlyAssembly assembly, Type type) { Assembly = assembly; Type = type; }
            public IReflectionOnlyAssembly Assembly { get; }
            public Type Type { get; }
            public string FullName => Type.FullName;
            public bool HasAttribute<T>() => GetAttributes<T>().Any();
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes() => Type.GetCustomAttributesData().Select(a => new ReflectionOnlyAttribute(a));
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>() => GetAttributes().Where(a => a.AttributeTypeName == typeof(T).FullName);
        }

        // An automation file as the model creator reads it: the automator and its connectables under <Component>, the
        // diagram's blocks (the connectable's unique id, the part id) and the execution links between the blocks' ports.
        private string WriteAutomation(string name, string components, string blocks, string links)
        {
            var path = Path.Combine(mFolder, name + ".pAutomation");
            File.WriteAllText(path, $@"<RaltaRixDesignDocument Version=""1.0"" Serializer=""2.0"" Culture="""">
  <Component Version=""1.0"">
    <RaltaRix.Automation.Automator Name=""{name}"" Id=""{name}""><SuppressErrors Value=""False"" /></RaltaRix.Automation.Automator>
    {components}
  </Component>
  <Document><Blocks>{blocks}</Blocks><Links>{links}</Links></Document>
</RaltaRixDesignDocument>");
            mFiles.Add(new FileInformation(path, name, DesignerType.Design));
            return path;
        }

        private static string Host(string automation, Type type, string id, string properties = "") =>
            $@"<{type.FullName} Name=""{id}"" Id=""{id}""><InstanceUniqueId Value=""{automation}\{id}"" />{properties}</{type.FullName}>";

        private static string Block(string automation, string id, int part) =>
            $@"<ConnectionBlock><ConnectableUniqueId Value=""{automation}\{id}"" /><PartID Value=""{part}"" /></ConnectionBlock>";

        private static string Link(int part, int from, string port, int to) =>
            $@"<EventLink PartID=""{part}""><From PartID=""{from}"" PortType=""Event"" PortName=""{port}"" /><To PartID=""{to}"" PortName=""Execute"" /></EventLink>";

        private static IEnumerable<string> Codes(IEnumerable<Violation> violations) => violations.Select(v => v.Code).OrderBy(c => c);

        [Fact]
        public void AnalysisRunsTheRegisteredAnalyzersOnEveryAutomationOfTheProject()
        {
            // Main: its loop yields to nothing; MainTest: a unit test whose entry point starts nothing
            WriteAutomation("Main", Host("Main", typeof(EntryPoint), "entry") + Host("Main", typeof(ForLoop), "loop") + Host("Main", typeof(ExitPoint), "exit"),
                Block("Main", "entry", 1) + Block("Main", "loop", 2) + Block("Main", "exit", 3),
                Link(10, 1, "Run", 2) + Link(11, 2, "Completed", 3));
            WriteAutomation("MainTest", Host("MainTest", typeof(EntryPoint), "entry", @"<UnitTest Value=""True"" />"), Block("MainTest", "entry", 1), "");
            var manager = mContainer.GetInstance<IProjectAnalysisManager>();
            OpenWorkspace();

            AnalysisResult result = null;
            using (var done = new ManualResetEventSlim())
            {
                manager.AnalysisCompleted += (s, e) => { result = e.AnalysisResult; done.Set(); };
                manager.Analyze(false);
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "analysis did not complete");
            }

            // the unit test needs no exit point (its entry point's UnitTest property was read for the exit point analyzer)
            Assert.Equal(new[] { "021 Main loop Warning", "043 MainTest entry Warning" },
                result.Violations.Select(v => $"{v.Code} {Path.GetFileNameWithoutExtension(v.File)} {v.Location.ComponentId.ChildId} {v.Severity}").OrderBy(s => s));
            Assert.Equal("No link connected to Yielded port.", result.Violations.First(v => v.Code == "021").Description);
        }
    }
}
