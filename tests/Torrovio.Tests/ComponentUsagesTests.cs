using System;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Component.Usages.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Component usages (Torrovio.Component.Usages): where the automations of a project use a service or static member.
    /// </summary>
    public class ComponentUsagesTests
    {
        // Two automations call the "Mailer" service (by instance or type name, any case); the "Logger" block is not a usage;
        // an id without its member part finds nothing.
        [Fact]
        public void ServiceUsagesAreListedFromEveryAutomationOfTheProject()
        {
            var project = new ProjectModel();
            Automation(project, "Main", ("Mailer", null, typeof(ConnectableMethod), "Send"), ("Logger", null, typeof(ConnectableMethod), "Write"));
            Automation(project, "Report", (null, "mailer", typeof(ConnectableEvent), "Sent"), ("Mailer", null, typeof(ConnectableProperties), "Subject"));
            var model = new Mock<IProjectModelService>();
            model.Setup(m => m.GetProjectModel()).Returns(project);
            var service = new ComponentNavigationService(new Mock<IAutomationDependencyService>().Object, new Mock<IComponentDictionaryService>().Object,
                new Mock<IComponentInfoService>().Object, new Mock<IConnectableInfoService>().Object, new Mock<IHierarchyHelperService>().Object,
                new Mock<ILogger>().Object, new Mock<IAssetManager>().Object, new Mock<IWorkspaceIndexService>().Object, model.Object);

            var usages = service.GetUsages(new ComponentIdentity(@"Mailer\Send"), false, true).ToList();

            Assert.Equal(new[] { "Main .Send() Method", "Report .Sent Event", "Report Subject" },
                usages.Select(u => u.AutomationName + " " + u.MemberDetails).OrderBy(s => s));
            Assert.Empty(service.GetUsages(new ComponentIdentity("Mailer"), false, true));
            Assert.Throws<ArgumentNullException>(() => service.GetUsages(ComponentIdentity.Empty, false, true));
        }

        private static void Automation(ProjectModel project, string name, params (string Instance, string Type, Type Connectable, string Member)[] blocks)
        {
            var automation = new AutomationModel { Id = new ComponentIdentity(name), Name = name };
            foreach (var b in blocks)
            {
                automation.Blocks.Add(new ConnectionBlockModel { PartId = automation.Blocks.Count + 1, InstanceName = b.Instance, InstanceTypeName = b.Type,
                    ConnectableType = b.Connectable, DisplayName = b.Member, ConnectableId = new ComponentIdentity(name + "\\" + b.Member) });
            }

            project.Automations.Add(automation.Id, automation);
        }
    }
}
