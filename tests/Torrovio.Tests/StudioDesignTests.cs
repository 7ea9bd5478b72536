using System;
using System.Collections.Generic;
using Moq;
using RaltaRix.Design;
using RaltaRix.Serialization;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Services of the studio's container in Torrovio.Design.Services: moving automations between
    /// containers and the interrogation kept across adapters.
    /// </summary>
    public class StudioDesignTests
    {
        private static readonly ComponentIdentity Automation = new ComponentIdentity("auto1");

        // auto1 lives in container C1 and uses: priv (private, in C1), pub (public, in C1), other (private, in C2).
        private static ContainerChangeValidator CreateValidator(params string[] dependencies)
        {
            var scopes = new Dictionary<string, (string Container, bool External)>
            {
                ["auto1"] = ("C1", false), ["priv"] = ("C1", false), ["pub"] = ("C1", true), ["other"] = ("C2", false),
            };
            var dictionary = new Mock<IComponentDictionaryService>();
            var scoped = new Mock<IStudioScopedAutomationHelper>();
            foreach (var pair in scopes)
            {
                var info = new Mock<IComponentInfo>();
                info.SetupGet(i => i.IsExternal).Returns(pair.Value.External);
                var component = new Mock<IDesignComponent>();
                component.SetupGet(c => c.ComponentInfo).Returns(info.Object);
                component.SetupGet(c => c.Name).Returns(pair.Key);
                dictionary.Setup(d => d.GetDesignComponent(new ComponentIdentity(pair.Key), It.IsAny<bool>())).Returns(component.Object);
                scoped.Setup(s => s.GetScopedContainerId(pair.Key)).Returns(pair.Value.Container);
            }

            var dependenciesService = new Mock<IDesignComponentDependenciesService>();
            dependenciesService.Setup(d => d.GetDependencies(It.IsAny<IDesignComponent>())).Returns(dependencies);
            var componentInfo = new Mock<IComponentInfoService>();
            componentInfo.Setup(c => c.GetName(It.IsAny<ComponentIdentity>())).Returns((ComponentIdentity id) => id.ToString());
            return new ContainerChangeValidator(dictionary.Object, dependenciesService.Object, scoped.Object, componentInfo.Object);
        }

        [Fact]
        public void AnAutomationUsingPrivateItemsOfItsContainerStaysInIt()
        {
            var validator = CreateValidator("priv", "pub");

            Assert.False(validator.CanMoveOutOfContainer(Automation, out var message));
            Assert.Equal("'auto1' cannot be moved out of 'C1' because it uses private items of 'C1': priv.", message);
            Assert.False(validator.CanMoveIntoContainer(Automation, "C2", out message));
            Assert.Contains(": priv.", message);
            Assert.True(validator.CanMoveIntoContainer(Automation, "C1", out message));
            Assert.Equal(string.Empty, message);
        }

        [Fact]
        public void PublicItemsDoNotHoldAnAutomationAndPrivateItemsOfAnotherContainerKeepItOutOfOthers()
        {
            Assert.True(CreateValidator("pub").CanMoveOutOfContainer(Automation, out _));
            Assert.True(CreateValidator("other").CanMoveOutOfContainer(Automation, out _));
            Assert.False(CreateValidator("other").CanMoveIntoContainer(Automation, "C3", out var message));
            Assert.Contains("'auto1' cannot be moved into 'C3'", message);
            Assert.True(CreateValidator("other").CanMoveIntoContainer(Automation, "C2", out _));
            Assert.Throws<ArgumentNullException>(() => CreateValidator().CanMoveIntoContainer(Automation, " ", out _));
        }

        [Fact]
        public void InterrogationNoticesAreKeptOncePerAdapterAndStoppingAllEndsThem()
        {
            var designerIndex = new Mock<IDesignerIndexService>();
            var controller = new GlobalInterrogationController(designerIndex.Object, new Mock<IComponentDictionaryService>().Object, new Mock<IUIThreadInvoker>().Object);
            var started = new List<string>();
            var stopped = new List<string>();
            controller.InterrogationStarted += (_, e) => started.Add(e.AdapterId.ToString());
            controller.InterrogationStopped += (_, e) => stopped.Add(e.AdapterId.ToString());

            Assert.False(controller.IsAnyRunning);
            controller.NotifyInterrogationStarted(new ComponentIdentity("app1"));
            controller.NotifyInterrogationStarted(new ComponentIdentity("app1"));
            controller.NotifyInterrogationStarted(new ComponentIdentity("app2"));
            controller.NotifyInterrogationStopped(new ComponentIdentity("app3"));
            Assert.True(controller.IsAnyRunning);

            // The adapters' designers are closed: nothing is left to stop, so every interrogation ends.
            Assert.True(controller.StopAllInterrogation());
            Assert.False(controller.IsAnyRunning);
            Assert.Equal(new[] { "app1", "app2" }, started);
            Assert.Equal(new[] { "app1", "app2" }, stopped);
        }
    }
}
