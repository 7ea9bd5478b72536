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
        private readonly Mock<IConfigurationService> mConfiguration = new Mock<IConfigurationService>();
        private readonly Mock<IMessageService> mMessages = new Mock<IMessageService>();
        private readonly Mock<IStudioScopedAutomationHelper> mScopes = new Mock<IStudioScopedAutomationHelper>();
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
            mContainer.AddSingleton(() => mConfiguration.Object);
            mContainer.AddSingleton(() => mMessages.Object);
            mContainer.AddSingleton(() => mScopes.Object);
            // the studio's services the part asks for (components, scopes, messages, dialogs): nothing loaded, nothing scoped
            Stub<IComponentDictionaryService>(); Stub<IScopedAutomationHelper>(); Stub<IScopedExecutionEvaluator>();
            Stub<IAssetManager>(); Stub<IMessageManifestProvider>(); Stub<global::RaltaRix.Reflection.IMemberService>(); Stub<IHierarchyHelperService>();
            Stub<IComponentIndexService>(); Stub<ILegacySerializer>(); Stub<INotificationMessageService>();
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

        [Fact]
        public void ABlockWhoseTypeIsNotLoadedIsReadWithTheRestOfItsAutomation()
        {
            // a step of a plug-in not loaded here: its type name resolves to no type
            WriteAutomation("Main", Host("Main", typeof(EntryPoint), "entry") + @"<Missing.Plugin.Step Name=""step"" Id=""step""><InstanceUniqueId Value=""Main\step"" /></Missing.Plugin.Step>",
                Block("Main", "entry", 1) + Block("Main", "step", 2), Link(10, 1, "Run", 2));
            var model = Analyzer<IAutomationModelCreator>().GetModelFromFile(mFiles.Single());
            Assert.Equal(new[] { typeof(EntryPoint), null }, model.Blocks.Select(b => b.ConnectableType));
        }
        private static readonly ComponentIdentity[] NoExternalIds = new ComponentIdentity[0];

        private static AutomationModel Automation(string id = "A") => new AutomationModel { Id = new ComponentIdentity(id), Name = id };

        private static ConnectionBlockModel Add(AutomationModel automation, Type connectableType, Type instanceType = null, string id = null)
        {
            var part = automation.Blocks.Count + 1;
            var uniqueId = new ComponentIdentity(automation.Id + "\\" + (id ?? connectableType.Name + part));
            var block = new ConnectionBlockModel { PartId = part, ConnectableType = connectableType, ConnectableId = uniqueId, InstanceUniqueId = uniqueId, InstanceType = instanceType };
            automation.Blocks.Add(block);
            return block;
        }

        private static void Connect(ConnectionBlockModel from, string port, ConnectionBlockModel to)
        {
            var link = new LinkModel { FromPartId = from.PartId, ToPartId = to.PartId, FromMemberName = port, IsExecutionLink = true, ToBlock = to };
            from.OutputLinks.Add(link);
            to?.InputLinks.Add(link);
        }

        // the violations each analyzer reports on the automation, as code and block part (0 for the automation itself)
        private IEnumerable<string> Run(AutomationModel automation, params IAutomationAnalyzer[] analyzers)
        {
            Loader.GetModel();
            return analyzers.SelectMany(a => a.Analyze(automation, NoExternalIds))
                .Select(v => v.Code + "@" + Math.Max(0, v.Location.PartId)).OrderBy(c => c).ToList();
        }

        [Fact]
        public void UnconnectedBlocksAreReportedByWhatTheirKindMustHaveLinked()
        {
            var a = Automation();
            var entry = Add(a, typeof(EntryPoint));                // 1: starts the method block 2
            var method = Add(a, typeof(ConnectableMethod));         // 2: linked in and out
            Connect(entry, "Run", method);
            Connect(method, "Complete", Add(a, typeof(ExitPoint)));  // 3
            Add(a, typeof(EntryPoint));                             // 4: starts nothing
            Add(a, typeof(ExitPoint));                              // 5: reached by nothing
            Connect(Add(a, typeof(ConnectableMethod)), "Complete", method); // 6: runs without being started
            Add(a, typeof(ConnectableMethod));                      // 7: no link at all
            Connect(Add(a, typeof(LabelHost)), "Run", method);      // 8: a label that leads somewhere
            Add(a, typeof(JumpHost));                               // 9: a jump nothing reaches

            Assert.Equal(new[] { "041@7", "042@6", "043@4", "044@5", "046@9" }, Run(a, Analyzer<IUnconnectedBlockAnalyzer>()));
        }

        [Fact]
        public void LoopsReportPortsLeftUnlinkedAndBreaksFollowedByMoreBlocks()
        {
            var a = Automation();
            var done = Add(a, typeof(ConnectableMethod));            // 1
            Add(a, typeof(ForLoop));                                // 2: yields to nothing
            Connect(Add(a, typeof(ForLoop)), "Yielded", done);      // 3
            Add(a, typeof(ListLoop));                               // 4: yields no item
            Connect(Add(a, typeof(Torrovio.Controls.WhileLoop)), "Evaluate", done); // 5: no iteration linked
            var breakAndGoOn = Add(a, typeof(ConnectableMethod), typeof(ForLoop));  // 6: Break, then more
            breakAndGoOn.RequestedPropertyValues["DisplayName"] = "Break";
            Connect(breakAndGoOn, "Complete", done);
            Add(a, typeof(ConnectableMethod), typeof(ForLoop)).RequestedPropertyValues["DisplayName"] = "Break"; // 7: Break, the end

            Assert.Equal(new[] { "021@2", "022@4", "024@5", "111@6" }, Run(a, Analyzer<ILoopAnalyzer>(), Analyzer<ILoopBreakAnalyzer>()));
        }

        [Fact]
        public void ExitPointsAreRequiredOnceAndOnlyOnceInScopedMethodsButNotInUnitTests()
        {
            var noExit = Automation("NoExit");
            Add(noExit, typeof(EntryPoint));
            var unitTest = Automation("UnitTest");
            Add(unitTest, typeof(EntryPoint)).RequestedPropertyValues["UnitTest"] = true;
            var twoExits = Automation("TwoExits");
            Add(twoExits, typeof(EntryPoint));
            Add(twoExits, typeof(ExitPoint));
            Add(twoExits, typeof(ExitPoint));
            mScopes.Setup(h => h.IsScoped("TwoExits")).Returns(true);

            var analyzer = Analyzer<IExitPointAnalyzer>();
            Assert.Equal(new[] { "012@0" }, Run(noExit, analyzer));
            Assert.Empty(Run(unitTest, analyzer));
            Assert.Equal(new[] { "011@0" }, Run(twoExits, analyzer));
            // an automation without an entry point is no method
            Assert.Empty(Run(Automation(), analyzer));
        }

        [Fact]
        public void BlocksThatCannotRunAreReported()
        {
            var a = Automation();
            Add(a, typeof(ConnectableMethod));                                        // 1: a plain method
            Add(a, typeof(ConnectableToDoMethod));                                    // 2
            Add(a, typeof(ConnectableMethod)).RequestedPropertyValues["IsPlaceholder"] = true;  // 3
            Add(a, typeof(ConnectableMethod)).RequestedPropertyValues["IsPlaceholder"] = false; // 4
            Add(a, typeof(ConnectableMethod), id: "DeprecatedMethod");                // 5
            Add(a, typeof(ConnectableMethod), typeof(IRobotRuntimeHelperService));    // 6
            var otherAutomation = Add(a, typeof(ConnectableMethod));                  // 7: the instance of another automation, not in the project
            otherAutomation.InstanceUniqueId = new ComponentIdentity("B\\Method");

            Assert.Equal(new[] { "031@7", "141@0", "142@3", "171@6", "191@2" }, Run(a, Analyzer<ITodoAnalyzer>(), Analyzer<IPlaceholderBlockAnalyzer>(),
                Analyzer<IDeprecatedBlockAnalyzer>(), Analyzer<IRobotRuntimeHelperAnalyzer>(), Analyzer<INoInstanceForBlockAnalyzer>()));
            // the other automation's instance stands in the project
            Assert.Empty(Analyzer<INoInstanceForBlockAnalyzer>().Analyze(a, new[] { otherAutomation.InstanceUniqueId }));
        }

        [Fact]
        public void WaitsMustHandleTheirTimeoutAndEventWaitsTheirSetup()
        {
            var a = Automation();
            var done = Add(a, typeof(ConnectableMethod));                // 1
            Connect(done, "Complete", Add(a, typeof(WaitForEvent)));     // 2: neither setup nor timeout handled
            var handled = Add(a, typeof(WaitForEvent));                  // 3
            Connect(handled, "StartingSetup", done);
            Connect(handled, "TimedOut", done);
            Connect(Add(a, typeof(ConnectableMethod), typeof(BaseWaitControl)), "Complete", done); // 4: a wait without timeout
            Add(a, typeof(ConnectableMethod), typeof(BaseWaitControl));  // 5: not used

            Assert.Equal(new[] { "061@2", "062@2", "062@4" }, Run(a, Analyzer<IWaitAnalyzer>()));
        }

        [Fact]
        public void RulesOffByDefaultReportOnlyOnceTheirSeverityIsSet()
        {
            var a = Automation();
            a.RequestedPropertyValues["SuppressErrors"] = true;
            for (int i = 0; i < 26; i++)
            {
                Add(a, typeof(ConnectableMethod));
            }
            IAutomationAnalyzer[] analyzers = { Analyzer<ISuppressErrorsAnalyzer>(), Analyzer<ICommentAnalyzer>(), Analyzer<IBlockLimitAnalyzer>() };
            Assert.Empty(Run(a, analyzers));

            foreach (var code in new[] { "071", "082", "101" })
            {
                Loader.SetSeverity(code, ViolationSeverity.Information);
            }
            Assert.Equal(new[] { "071@0", "082@0", "101@0" }, Run(a, analyzers));
            Assert.Equal("Automation has more than 25 blocks.", Analyzer<IBlockLimitAnalyzer>().Analyze(a, NoExternalIds).Single().Description);

            // within the limit, with errors shown and comments written
            a.Blocks.RemoveAt(0);
            a.RequestedPropertyValues["SuppressErrors"] = false;
            a.Comments.Add(new CommentBlockModel { Text = "Reads the invoices" });
            Assert.Empty(Run(a, analyzers));
        }

        [Fact]
        public void ComponentsNoBlockUsesAndFilesSharingAnIdAreReportedForTheProject()
        {
            var a = Automation();
            a.ComponentIds.Add(new ComponentIdentity("A\\used"));
            a.ComponentIds.Add(new ComponentIdentity("A\\unused"));
            a.HostedComponentIds.Add(new ComponentIdentity("A\\used"));
            var info = new ProjectAnalysisInfo();
            info.AutomationModels.Add(a);
            info.GlobalContainerCompIds.Add(new ComponentIdentity("Globals\\used"));
            info.GlobalContainerCompIds.Add(new ComponentIdentity("Globals\\unused"));
            info.HostedIds.Add(new ComponentIdentity("Globals\\used"));
            mFiles.Add(new FileInformation(Path.Combine(mFolder, "One.pAutomation"), "Same", DesignerType.Design));
            mFiles.Add(new FileInformation(Path.Combine(mFolder, "Two.pAutomation"), "Same", DesignerType.Design));
            mFiles.Add(new FileInformation(Path.Combine(mFolder, "Three.pAutomation"), "Other", DesignerType.Design));
            Loader.GetModel();

            Assert.Equal(new[] { "A\\unused", "Globals\\unused" },
                Analyzer<IUnusedComponentAnalyzer>().Analyze(info).Select(v => v.Location.ComponentId.ToString()).OrderBy(id => id));
            Assert.Equal(new[] { "One", "Two" },
                Analyzer<IDuplicateIdAnalyzer>().Analyze(info).Select(v => Path.GetFileNameWithoutExtension(v.File)).OrderBy(f => f));
        }

        [Fact]
        public void ViolationTypesComeFromTheAnalyzersAndTheUsersConfiguration()
        {
            var loaded = new ViolationsConfigModel();
            loaded.ViolationTypes["041"] = new ViolationTypeModel { Severity = ViolationSeverity.Error };
            loaded.ViolationTypes["999"] = new ViolationTypeModel { Severity = ViolationSeverity.Error };
            mConfiguration.Setup(c => c.Load(ViolationsConfigModel.VIOLATION_CONFIG, out loaded)).Returns(true);
            Loader.UseDefaultViolationTypes = false;

            var types = Loader.GetModel().ToList();
            // one type a [Violation] of an analyzer, codes unique, each with its attribute's severity unless configured
            Assert.Equal(types.Count, types.Select(t => t.Code).Distinct().Count());
            Assert.Contains(types, t => t.Code == "191" && t.IsReadOnly && t.Severity == ViolationSeverity.Error && t.Group == "Automation content");
            Assert.Equal(25, Loader.GetViolationType("101").CustomValues["BlockLimit"]);
            Assert.Equal(ViolationSeverity.Warning, Loader.GetSeverity("042"));
            Assert.Equal(ViolationSeverity.Error, Loader.GetSeverity("041"));
            Assert.Equal(ViolationSeverity.Warning, Loader.GetViolationType("041").DefaultSeverity);
            // a configured code no analyzer declares is passed over; a code nobody declares is no violation
            Assert.Throws<ApplicationException>(() => Loader.GetSeverity("999"));
        }

        [Fact]
        public void ConfiguredSeverityThatIsNoSeverityLeavesTheDefaultsAndTellsTheUser()
        {
            ViolationsConfigModel loaded;
            mConfiguration.Setup(c => c.Load(ViolationsConfigModel.VIOLATION_CONFIG, out loaded))
                .Throws(new Newtonsoft.Json.JsonSerializationException("Error converting value \"Severe\" to type 'ViolationSeverity'. Path 'ViolationTypes.041.Severity'."));
            mConfiguration.Setup(c => c.GetUserPath<ViolationsConfigModel>()).Returns(Path.Combine(mFolder, "TorrovioStudioConfig.json"));
            Loader.UseDefaultViolationTypes = false;

            Assert.Equal(ViolationSeverity.Warning, Loader.GetModel().Single(t => t.Code == "041").Severity);
            mMessages.Verify(m => m.ShowError("TorrovioStudioConfig.json contains an invalid Violation Severity \"Severe\". Project analysis will use default severity values."));
        }

        [Fact]
        public void AnalyzerManagerRegistersEachAnalyzerOnceAndEachRequestedPropertyWithOneType()
        {
            var manager = new AnalyzerManager();
            var analyzer = Analyzer<ITodoAnalyzer>();
            manager.RegisterAutomationAnalyzer(analyzer);
            Assert.Throws<ArgumentException>(() => manager.RegisterAutomationAnalyzer(analyzer));

            manager.RequestPropertyAccess(typeof(EntryPoint).FullName, "UnitTest", typeof(bool));
            manager.RequestPropertyAccess(typeof(EntryPoint).FullName, "UnitTest", typeof(bool));
            Assert.Throws<ApplicationException>(() => manager.RequestPropertyAccess(typeof(EntryPoint).FullName, "UnitTest", typeof(string)));
            Assert.Single(manager.GetRequestedProperties(typeof(EntryPoint).FullName));
            Assert.Empty(manager.GetRequestedProperties(typeof(ExitPoint).FullName));
        }

        [Fact]
        public void ProjectModelReadsAgainOnlyTheFilesThatChangedUnlessUpdatesArePaused()
        {
            var main = WriteAutomation("Main", Host("Main", typeof(EntryPoint), "entry"), Block("Main", "entry", 1), "");
            WriteAutomation("Other", Host("Other", typeof(EntryPoint), "entry"), Block("Other", "entry", 1), "");
            var service = mContainer.GetInstance<IProjectModelService>();
            var updates = new List<string>();
            service.CacheUpdated += (s, e) => updates.AddRange(e.UpdatedFiles.Select(f => f.Id));
            OpenWorkspace();
            Assert.Equal(new[] { "Main", "Other" }, service.GetProjectModel().Automations.Keys.Select(k => k.ToString()).OrderBy(k => k));
            Assert.Empty(updates);

            File.AppendAllText(main, " ");
            service.PauseUpdates();
            service.GetProjectModel();
            Assert.Empty(updates);
            service.ResumeUpdates();
            service.GetProjectModel();
            Assert.Equal(new[] { "Main" }, updates);

            mFiles.RemoveAll(f => f.Id == "Other");
            Assert.Equal(new[] { "Main" }, service.GetProjectModel().Automations.Keys.Select(k => k.ToString()));
            Assert.Single(service.GetAutomationModel(new ComponentIdentity("Main")).Blocks);
        }
    }
}
