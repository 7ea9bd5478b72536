using System;
using System.Linq;
using Moq;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Automation.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The automation designer's services (Torrovio.Automation.Design): the scoped members a container (a utility) gives its
    /// automations, and the scope-qualified names of automations in nested containers.
    /// </summary>
    public class AutomationDesignServicesTests
    {
        private const string CONTAINER = "Utility1";

        private static ScopedMemberManager NewManager(Mock<IScopedMemberLoaderService> loader, Mock<ILogger> logger = null)
        {
            var componentInfo = new Mock<IComponentInfoService>();
            componentInfo.Setup(c => c.IsDesignComponent(It.IsAny<ComponentIdentity>()))
                .Returns((ComponentIdentity id) => id.ToString() == CONTAINER);
            return new ScopedMemberManager(new Mock<IStudioScopedAutomationHelper>().Object, componentInfo.Object,
                new Mock<IMemberChangeService>().Object, new Mock<IScopedMemberResolver>().Object, loader.Object,
                new Mock<IWorkspaceIndexService>().Object, (logger ?? new Mock<ILogger>()).Object,
                new Mock<IWorkspaceAssetIndexService>().Object, new Mock<IAssetManager>().Object);
        }

        [Fact]
        public void RedirectedProperties_AreAddedToTheContainerAndSaved_ASecondOfTheSameNameIsRefused()
        {
            var loader = new Mock<IScopedMemberLoaderService>();
            var manager = NewManager(loader);
            var container = new ComponentIdentity(CONTAINER);
            var lengthProperty = typeof(string).GetProperty(nameof(string.Length));

            manager.AddRedirectedProperty(container, "First", new ComponentIdentity("Form1"), lengthProperty, true);
            manager.AddRedirectedProperty(container, "Second", new ComponentIdentity("Form2"), lengthProperty, false);

            Assert.Equal(new[] { "First", "Second" }, manager.GetRedirectedProperties(container).Select(p => p.RedirectedMemberName));
            Assert.All(manager.GetRedirectedProperties(container), p => Assert.Equal(container, p.OwnerId));
            Assert.Equal(new[] { false, true }, manager.GetRedirectedProperties(container).Select(p => p.PropertyPrototype.CanWrite));
            loader.Verify(l => l.SaveMemberContainer(It.Is<ScopedMemberContainerModel>(m => m.DesignComponentId == container)), Times.Exactly(2));

            Assert.Throws<ApplicationException>(() => manager.AddRedirectedProperty(container, "First", new ComponentIdentity("Form3"), lengthProperty, true));
            loader.Verify(l => l.SaveMemberContainer(It.IsAny<ScopedMemberContainerModel>()), Times.Exactly(2));
        }

        [Fact]
        public void Events_FabricatedAndRedirectedShareOneNameSpace_UnknownRemovalsOnlyWarn()
        {
            var loader = new Mock<IScopedMemberLoaderService>();
            var logger = new Mock<ILogger>();
            var manager = NewManager(loader, logger);
            var container = new ComponentIdentity(CONTAINER);

            manager.AddFabricatedEvent("Done", container);
            Assert.Throws<ApplicationException>(() =>
                manager.AddRedirectedEvent("Done", container, typeof(AppDomain).GetEvent(nameof(AppDomain.ProcessExit))));
            Assert.Equal(new[] { "Done" }, manager.GetFabricatedEventNames(container));

            manager.RemoveEvent("Missing", container);
            manager.RemoveProperty("Missing", container);
            logger.Verify(l => l.LogWarning<ScopedMemberManager>(It.IsAny<string>(), It.IsAny<string>()), Times.Exactly(2));

            manager.RemoveEvent("Done", container);
            Assert.Empty(manager.GetFabricatedEventNames(container));
            loader.Verify(l => l.SaveMemberContainer(It.IsAny<ScopedMemberContainerModel>()), Times.Exactly(2));
        }

        [Fact]
        public void AMemberOfAComponentOutsideAnyContainer_IsRefused()
        {
            var manager = NewManager(new Mock<IScopedMemberLoaderService>());

            Assert.Throws<ApplicationException>(() => manager.AddRedirectedProperty(new ComponentIdentity("Loose"), "P",
                new ComponentIdentity("Form1"), typeof(string).GetProperty(nameof(string.Length)), true));
        }

        [Fact]
        public void ScopeQualifiedName_NamesEveryContainerOutsideIn_AFileThatIsNoComponentGivesItsFileName()
        {
            var index = new Mock<IWorkspaceIndexService>();
            index.Setup(i => i.GetFileById("Auto1")).Returns(new FileInformation("/p/Outer/Inner/Auto1.pAutomation", "Auto1", DesignerType.Automation));
            index.Setup(i => i.GetFileById("Notes")).Returns(new FileInformation("/p/Notes.txt", "Notes", DesignerType.Design));
            index.Setup(i => i.GetFile("/p/Outer.pAutomationSet")).Returns(new FileInformation("/p/Outer.pAutomationSet", "OuterId", DesignerType.Design));
            var containers = new Mock<IWorkspaceContainerService>();
            containers.Setup(c => c.GetParentContainerPath("/p/Outer/Inner/Auto1.pAutomation")).Returns("/p/Outer/Inner.pAutomationSet");
            containers.Setup(c => c.GetParentContainerPath("/p/Outer/Inner.pAutomationSet")).Returns("/p/Outer.pAutomationSet");
            var componentInfo = new Mock<IComponentInfoService>();
            componentInfo.Setup(c => c.IsDesignComponent(It.Is<ComponentIdentity>(id => id.ToString() == "Auto1"))).Returns(true);
            componentInfo.Setup(c => c.GetName(It.Is<ComponentIdentity>(id => id.ToString() == "Auto1"))).Returns("Login");
            componentInfo.Setup(c => c.GetName(It.Is<ComponentIdentity>(id => id.ToString() == "OuterId"))).Returns("Shared");
            var helper = new StudioScopedAutomationHelper(containers.Object, new Mock<ICapabilitiesService>().Object, componentInfo.Object,
                index.Object, new Mock<IComponentDictionaryService>().Object, new Mock<IAssetManager>().Object);

            // The inner container has no index entry: its file name stands for it.
            Assert.Equal("Inner.Shared.Login", helper.GetScopeQualifiedName("Auto1"));
            Assert.Equal("Notes", helper.GetScopeQualifiedName("Notes"));
            Assert.Throws<ArgumentNullException>(() => helper.GetScopeQualifiedName(""));
        }
    }
}
