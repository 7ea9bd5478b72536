using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix.Models;
using Torrovio.Runtime.Core.Services;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// A run of an automation in a run's container as <see cref="RunContainerTests"/> makes it, of the package that
    /// <see cref="ServerDeployTests.MakePackage(string, string)"/> makes of the sample project whose Main the studio gave a text and a
    /// result (<see cref="StudioStart.GiveMainATextAndAResult"/>): its entry point takes a text and is linked to its exit point, the text
    /// linked to the result; the run's component dictionary gives it and its automator invokes its entry point, as
    /// Runtime.InternalExecuteAutomation does. Deploy's index is the studio's (under Mono it is empty): its resolver is shown the file as
    /// the capabilities service indexes it.
    /// </summary>
    public class RunAutomationTests
    {
        [Fact]
        public void ARunExecutesMainFromItsEntryPointToItsExitPoint()
        {
            string folder = Path.Combine(Path.GetTempPath(), "main-" + Guid.NewGuid().ToString("N"));
            try
            {
                StudioStartTests.RunInOwnDomain(typeof(StudioStart), nameof(StudioStart.GiveMainATextAndAResult), folder);
                StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.ExecuteMain), folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    internal partial class StudioStart
    {
        // The sample project made in the folder, open in the studio, its Main in its designer (as ContentProvider loads it): the user gives
        // its entry point a text (the entry point block's add parameter, undo on as the load leaves it) and a result, adds an exit point, which takes the signature of its
        // entry point as its first initialization does, and saves (the designer service's save). The design host names the entry point's
        // proxies of its text and its result, added without a name, through the studio's naming service: the file holds them with
        // names and ids.
        public void GiveMainATextAndAResult(string folder)
        {
            var main = OpenSampleProject(() => SampleProject.Create(folder));
            var automation = Load(d => d.Initialize(main.Path), main.Id);
            var entryPoint = (EntryPoint)automation.Site.Container.Components[1];
            entryPoint.AddParameter("Text", typeof(string), true, false);
            entryPoint.SetReturnType(typeof(string));
            var exitPoint = (ExitPoint)Add(automation, typeof(ExitPoint), null);
            exitPoint.EntryPoint = entryPoint;
            exitPoint.SyncWithSignature();
            mContainer.GetInstance<IContentSerializer>().SerializeContent(main.Path);

            var proxies = XDocument.Load(main.Path).Descendants("RaltaRix.Automation.HiddenTypeProxy").ToList();
            Assert.Equal(new[] { "Text HiddenTypeProxy", "Result HiddenTypeProxy1" }, proxies.Select(p => p.Element("AliasName").Attribute("Value").Value + " " + (string)p.Attribute("Name")));
            Assert.All(proxies, p => Assert.StartsWith("HiddenTypeProxy-", (string)p.Attribute("Id")));
            Assert.NotEqual((string)proxies[0].Attribute("Id"), (string)proxies[1].Attribute("Id"));
        }
    }

    internal partial class RuntimeRun
    {
        public void ExecuteMain(string folder)
        {
            // Main as the studio saved it in the folder: its entry point (part 1) runs its exit point (part 2), its text the exit point's result,
            // the links as the designer's document saves them (an execution port names its block's connectable, a parameter's port no member component)
            string project = Path.Combine(folder, SampleProject.Name, SampleProject.Name + SampleProject.ProjectExtension);
            string main = Path.Combine(Path.GetDirectoryName(project), SampleProject.MainAutomation + SampleProject.AutomationExtension);
            var document = XDocument.Load(main);
            var automator = document.Descendants("RaltaRix.Automation.Automator").Single();
            string id = automator.Attribute("Id").Value;
            string entry = document.Descendants("RaltaRix.Automation.EntryPoint").Single().Attribute("Id").Value;
            string exit = document.Descendants("RaltaRix.Automation.ExitPoint").Single().Attribute("Id").Value;
            automator.Element("AutomationDocument").ReplaceWith(new XElement("AutomationDocument",
                new XElement("Objects", ProjectOverviewTests.Block(id, entry, 1), ProjectOverviewTests.Block(id, exit, 2)),
                new XElement("Links", Link(3, 1, id + "\\" + entry, "Event", "Complete", 2, id + "\\" + exit, "Method", "DoWork"),
                    Link(4, 1, "", "Property", "Text", 2, "", "Property", "Result"))));
            document.Save(main);

            // the run's container; Runtime and the run's UI service (the core's WpfUIService) name WPF, which Mono does not load: mocks stand in
            var run = Run(out _, ServerDeployTests.MakePackage(folder, project));
            run.AddService(typeof(IRuntime), Mock.Of<IRuntime>(r => r.ChildRuntimes == new IRuntime[0]));
            run.AddService(typeof(System.Windows.Forms.Design.IUIService), Mock.Of<System.Windows.Forms.Design.IUIService>());
            var dictionary = run.GetInstance<IRuntimeComponentDictionary>();
            dictionary.DynamicStartEnabled = true;

            var result = Execute(dictionary, new ComponentIdentity(id), "hello");
            Assert.Equal("ExitPoint", result.ExitPointExecuted);
            Assert.Equal("hello", result.Result);

            Assert.Equal("Could not get automation.  Id: Automator-NONE", Assert.Throws<ApplicationException>(() => Execute(dictionary, new ComponentIdentity("Automator-NONE"))).Message);

            // Deploy takes the design components of the workspace index, indexed as the studio's capabilities service indexes them
            var index = Mock.Of<IWorkspaceIndexService>(i => i.GetAllFiles() == new[] { new FileInformation(main, id, DesignerType.Design) });
            var resolver = new Torrovio.Deployment.Design.Services.DeploymentFileResolver(index, null, null, null);
            Assert.Equal(id, resolver.GetDesignComponentFiles().Single().Id);
        }

        // Runtime.InternalExecuteAutomation's steps
        private static AutomationResult Execute(IRuntimeComponentDictionary dictionary, ComponentIdentity automationId, params object[] paramValues)
        {
            if (!dictionary.TryGet(automationId, out IComponent component))
            {
                throw new ApplicationException($"Could not get automation.  Id: {automationId}");
            }
            // an exception of the entry point is the result's there: here it fails the test
            return new AutomationResult(automationId.ToString(), ((IAutomator)component).InvokeEntryPoint(paramValues, out var outId, out var unitTestResult, true), paramValues, outId, unitTestResult);
        }

        private static XElement Link(int part, int from, string fromId, string fromType, string fromName, int to, string toId, string toType, string toName) =>
            new XElement("Link", new XAttribute("PartID", part),
                new XElement("From", new XAttribute("PartID", from), new XAttribute("MemberComponentId", fromId), new XAttribute("PortType", fromType), new XAttribute("PortName", fromName)),
                new XElement("To", new XAttribute("PartID", to), new XAttribute("MemberComponentId", toId), new XAttribute("PortType", toType), new XAttribute("PortName", toName)));
    }
}
