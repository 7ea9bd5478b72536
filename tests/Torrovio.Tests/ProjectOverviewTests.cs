using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Moq;
using System.ComponentModel.Design;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class ProjectOverviewTests
    {
        // the product library's services of the overview and of the analysis model it reads, as the studio's container loads them
        private class ServiceTypes : IReflectionOnlyAssembly
        {

            private readonly Type[] mTypes = Loadable(typeof(OperationModelFactory).Assembly)
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Torrovio.ProjectOverview.Services"))
                .Concat(new[] { typeof(AutomationModelCreator), typeof(AnalyzerManager), typeof(TypeConversionService), typeof(ServiceDiscovery) }).ToArray();
            // Mono has no WPF: the library's WPF types do not load there
            private static IEnumerable<Type> Loadable(Assembly assembly)
            {
                try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            }

            public string FullName => typeof(OperationModelFactory).Assembly.FullName;
            public AssemblyName GetName() => typeof(OperationModelFactory).Assembly.GetName();
            public IEnumerable<IReflectionOnlyType> GetTypes() => mTypes.Select(t => new TypeView(this, t));
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => true;
        }

        internal static XElement Block(string automationId, string componentId, int partId, string displayName = null) =>
            new XElement("ConnectionBlock",
                new XElement("ConnectableUniqueId", new XAttribute("Value", automationId + "\\" + componentId)),
                new XElement("PartID", new XAttribute("Value", partId)),
                displayName == null ? null : new XElement("DisplayName", new XAttribute("Value", displayName)));

        private static XElement Link(int partId, int from, string fromPort, int to) =>
            new XElement("EventLink", new XAttribute("PartID", partId),
                new XElement("From", new XAttribute("PartID", from), new XAttribute("PortName", fromPort), new XAttribute("PortType", "Event")),
                new XElement("To", new XAttribute("PartID", to), new XAttribute("PortName", "Execute"), new XAttribute("PortType", "Method")));

        private static XElement Component(string typeName, string automationId, string id, string instanceTypeName = null) =>
            new XElement(typeName, new XAttribute("Name", id), new XAttribute("Id", id),
                new XElement("InstanceUniqueId", new XAttribute("Value", automationId + "\\" + id)),
                instanceTypeName == null ? null : new XElement("InstanceTypeName", new XAttribute("Value", instanceTypeName)));

        // the studio's services that the overview asks for and that stand outside this part: the workspace's files, the components'
        // information, the legacy start
        internal static DIContainer Studio(Action<DIContainer> more, params FileInformation[] files)
        {
            var container = new DIContainer();
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
            // a case's own stand-ins first: the container keeps the first registration
            more?.Invoke(container);
            container.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(container));
            var workspace = new Mock<IWorkspaceIndexService>();
            workspace.Setup(w => w.GetAllFiles()).Returns(files);
            workspace.Setup(w => w.GetFileById(It.IsAny<string>())).Returns((string id) => files.FirstOrDefault(f => f.Id == id));
            container.AddSingleton(() => workspace.Object);
            container.AddSingleton(() => new Mock<IComponentInfoService>().Object);
            container.AddSingleton(() => new Mock<IComponentDictionaryService>().Object);
            container.AddSingleton(() => new Mock<IStudioScopedAutomationHelper>().Object);
            container.AddSingleton(() => new Mock<IMemberService>().Object);
            container.AddSingleton(() => new Mock<ILegacySerializer>().Object);
            container.AddSingleton(() => new Mock<ILegacyStartupInitialization>().Object);
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ServiceTypes());
            loader.LoadContainerServices(container, library, SupportedContainers.Studio);
            return container;
        }

        [Fact]
        public void OverviewOfAProjectAutomationFollowsItsBlocksFromItsEntryPoint()
        {
            var folder = Path.Combine(Path.GetTempPath(), "overview" + Guid.NewGuid().ToString("N"));
            try
            {
                var project = SampleProject.Create(folder);
                var path = Path.Combine(Path.GetDirectoryName(project), SampleProject.MainAutomation + SampleProject.AutomationExtension);

                // the automation's diagram: entry point -> a comparison; true -> an exit point, false -> a while loop, whose iteration
                // goes back to the comparison and whose completion goes to the exit point; and, after the exit, a counter, which no creator
                // but the generic one takes
                var document = XDocument.Load(path);
                var automator = document.Descendants("RaltaRix.Automation.Automator").Single();
                var id = automator.Attribute("Id").Value;
                var entryPoint = document.Descendants("RaltaRix.Automation.EntryPoint").Single().Attribute("Id").Value;
                automator.Parent.Add(
                    Component("RaltaRix.Controls.ComparisonOperators.Equals", id, "Equals-1"),
                    Component("Torrovio.Controls.WhileLoop", id, "WhileLoop-1"),
                    Component("RaltaRix.Automation.ExitPoint", id, "ExitPoint-1"),
                    Component("RaltaRix.Controls.Counter", id, "Counter-1", "RaltaRix.Controls.Counter"));
                automator.Add(new XElement("AutomationDocument",
                    new XElement("Objects",
                        Block(id, entryPoint, 1), Block(id, "Equals-1", 2), Block(id, "WhileLoop-1", 3), Block(id, "ExitPoint-1", 4, "Done"),
                        Block(id, "Counter-1", 5, "Increment")),
                    new XElement("Links",
                        Link(11, 1, "Run", 2), Link(12, 2, "SolvedTrue", 4), Link(13, 2, "SolvedFalse", 3),
                        Link(14, 3, "Iteration", 2), Link(15, 3, "Complete", 4), Link(16, 4, "Done", 5))));
                document.Save(path);

                var container = Studio(null, new FileInformation(path, id, DesignerType.Design));
                var overview = container.GetInstance<IAutomationOverviewFactory>().Create(new ComponentIdentity(id), false);

                Assert.Equal(SampleProject.MainAutomation, overview.Name);
                var start = Assert.Single(overview.StartingOperations);
                Assert.Equal(OperationType.EntryPoint, start.OperationType);
                var comparison = Assert.Single(start.OutputLinks).ToOperation;
                Assert.Equal(OperationType.Comparison, comparison.OperationType);
                Assert.Same(overview, comparison.AutomationOverviewModel);
                var decisions = comparison.OutputLinks.ToDictionary(l => l.Description, l => l.ToOperation);
                var exit = decisions["True"];
                var loop = decisions["False"];
                Assert.Equal(OperationType.ExitPoint, exit.OperationType);
                Assert.Equal("Done", exit.InstanceName);
                Assert.Equal("", exit.Description);
                Assert.Equal(OperationType.Loop, loop.OperationType);
                var iteration = loop.OutputLinks.Single(l => l.ToOperation == comparison);
                Assert.Equal(LinkType.Iteration, iteration.LinkType);
                Assert.Equal("Iteration", iteration.Description);
                var completed = loop.OutputLinks.Single(l => l.ToOperation == exit);
                Assert.Equal(LinkType.Simple, completed.LinkType);
                Assert.Null(completed.Description);
                Assert.Equal(2, exit.InputLinks.Count);
                var other = Assert.Single(exit.OutputLinks).ToOperation;
                Assert.Equal(OperationType.Other, other.OperationType);
                Assert.Equal("Counter.Increment", other.Description);

                // a file the workspace does not hold has no overview
                Assert.Null(container.GetInstance<IAutomationOverviewFactory>().Create(new ComponentIdentity("Automator-NONE"), false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MethodOfAnAutomationCallsItAndSwitchShowsItsCases()
        {
            var called = new ComponentIdentity("Automator-CALLED");
            var automation = new Mock<System.ComponentModel.IComponent>().Object;
            var dictionary = new Mock<IComponentDictionaryService>();
            dictionary.Setup(d => d.TryGet(called, out automation)).Returns(true);
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.IsDesignComponent(called)).Returns(true);
            info.Setup(i => i.IsDesignComponentKind(called, DesignComponentKind.Automation)).Returns(true);
            var factory = Studio(c =>
            {
                c.AddSingleton(() => dictionary.Object);
                c.AddSingleton(() => info.Object);
            }).GetInstance<IOperationModelFactory>();

            // a method block whose instance is an automation calls that automation
            var call = factory.CreateOperationModel(new ConnectionBlockModel
            {
                ConnectableType = typeof(ConnectableMethod),
                ConnectableId = new ComponentIdentity("Automator-MAIN\\ConnectableMethod-1"),
                InstanceUniqueId = called,
            });
            Assert.Equal(OperationType.Automation, call.OperationType);
            Assert.Equal(called, call.AutomationId);
            Assert.True(call.CallsAutomation);

            // a switch shows the values of its cases; cases that cannot be read leave its members as they are
            var cases = new XElement("Items", new[] { "Red", "Green" }.Select(v =>
                new XElement(typeof(global::RaltaRix.DynamicMembers.DynamicPropertyInfo).FullName, new XElement("Case", new XElement("Value", new XAttribute("Value", v))))));
            ConnectionBlockModel Switch(string xml)
            {
                var block = new ConnectionBlockModel
                {
                    ConnectableType = typeof(global::RaltaRix.Controls.Switch),
                    ConnectableId = new ComponentIdentity("Automator-MAIN\\Switch-1"),
                    MemberPrototypesXml = xml,
                };
                block.MemberPrototypes.Add(new MemberPrototype { MemberName = "Input" });
                return block;
            }
            var colours = factory.CreateOperationModel(Switch(cases.ToString()));
            Assert.Equal(OperationType.Switch, colours.OperationType);
            Assert.Equal(new[] { "Red", "Green" }, colours.MemberPrototypes.Select(m => m.MemberName));
            Assert.Equal("Input", Assert.Single(factory.CreateOperationModel(Switch("<Items>")).MemberPrototypes).MemberName);
        }

        [Fact]
        public void EventExplorerListsTheEventsThatStartTheAutomationsInTheirFolders()
        {
            var folder = Path.Combine(Path.GetTempPath(), "overview" + Guid.NewGuid().ToString("N"));
            try
            {
                var project = SampleProject.Create(folder);
                var projectFolder = Path.GetDirectoryName(project);
                var main = Path.Combine(projectFolder, SampleProject.MainAutomation + SampleProject.AutomationExtension);
                var test = Path.Combine(projectFolder, SampleProject.TestAutomation + SampleProject.AutomationExtension);
                var form = Path.Combine(projectFolder, "Form1.form");

                // the main automation starts on the click of a button of a form; a copy of it, with an id of its own, stands in a sub folder
                var document = XDocument.Load(main);
                var automator = document.Descendants("RaltaRix.Automation.Automator").Single();
                var id = automator.Attribute("Id").Value;
                var clicked = Component("RaltaRix.Automation.ConnectableEvent", "Form-1", "button1");
                clicked.Attribute("Id").Value = "ConnectableEvent-1";
                clicked.Add(new XElement("ComponentName", new XAttribute("Value", "button1")));
                automator.Parent.Add(clicked);
                automator.Add(new XElement("AutomationDocument", new XElement("Objects", Block(id, "ConnectableEvent-1", 1))));
                document.Save(main);
                var sub = Directory.CreateDirectory(Path.Combine(projectFolder, "Sub")).FullName;
                var copy = Path.Combine(sub, "Copy" + SampleProject.AutomationExtension);
                File.WriteAllText(copy, File.ReadAllText(main).Replace(id, "Automator-COPY"));

                var info = new Mock<IComponentInfoService>();
                var prototypes = new MemberPrototypeCollection();
                ((System.Collections.IList)prototypes).Add(new MemberPrototype { MemberName = "Clicked" });
                info.Setup(i => i.GetPropertyValue<MemberPrototypeCollection>(It.IsAny<ComponentIdentity>(), "MemberPrototypes")).Returns(prototypes);
                var files = new Mock<IFileSupportService>();
                files.Setup(f => f.GetFileType(It.IsAny<string>())).Returns((string p) => p.EndsWith(SampleProject.AutomationExtension) ? KnownFileType.Automation : KnownFileType.Unknown);
                var projectInfo = new Mock<IProjectInformationService>();
                projectInfo.Setup(p => p.ProjectPath).Returns(project);
                var container = Studio(c =>
                    {
                        c.AddSingleton(() => info.Object);
                        c.AddSingleton(() => files.Object);
                        c.AddSingleton(() => projectInfo.Object);
                    },
                    new FileInformation(main, id, DesignerType.Design),
                    new FileInformation(test, XDocument.Load(test).Descendants("RaltaRix.Automation.Automator").Single().Attribute("Id").Value, DesignerType.Design),
                    new FileInformation(copy, "Automator-COPY", DesignerType.Design),
                    new FileInformation(form, "Form-1", DesignerType.Design));

                var model = container.GetInstance<IEventExplorerLoaderService>().GetModel();

                // the test automation starts on no event, the form is no automation: the main automation's event stands at the top,
                // the copy's in the folder Sub
                var clickedInMain = Assert.Single(model.Items.OfType<EventItemModel>());
                Assert.Equal("button1.Clicked", clickedInMain.Name);
                Assert.Equal(SampleProject.MainAutomation, clickedInMain.AutomationName);
                Assert.Equal(new ComponentIdentity(id), clickedInMain.AutomationId);
                Assert.Equal("Form1", clickedInMain.ContainerName);
                var subFolder = Assert.Single(model.Items.OfType<FolderItemModel>());
                Assert.Equal("Sub", subFolder.Name);
                var clickedInCopy = Assert.IsType<EventItemModel>(Assert.Single(subFolder.Items));
                Assert.Equal("Copy", clickedInCopy.AutomationName);
                Assert.Same(subFolder, clickedInCopy.Parent);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
