using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
using Moq;
using Torrovio.Core.ComponentServices;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class RecordingTests
    {
        private static StepModelService NewStepModelService() =>
            new StepModelService(null, null, null, null, null, null, null, null, null);

        [Fact]
        public void RecordedPropertyReadOffersOutputsOtherStepsDoNot()
        {
            var service = NewStepModelService();
            var get = new MemberData(typeof(string).GetProperty("Length"), MemberUsage.PropertyGet, "Length");
            var method = new MemberData(typeof(string).GetMethod("Trim", Type.EmptyTypes), MemberUsage.Method, "Trim");

            Assert.Equal(new[] { OutputTypes.Parameter, OutputTypes.Variable }, service.GetValidOutputTypes(get).ToArray());
            Assert.Equal(new[] { OutputTypes.None }, service.GetValidOutputTypes(method).ToArray());
            Assert.Equal(new[] { OutputTypes.None }, service.GetValidOutputTypes(null).ToArray());
            // a manual step calling a method may hand its result on
            Assert.Equal(new[] { OutputTypes.Parameter, OutputTypes.Variable }, service.GetValidManualStepOutputTypes(method).ToArray());
        }

        [Fact]
        public void GeneratorRefusesMissingStepsOrAutomation()
        {
            var generator = new AutomationGenerator(null, null, null, null, null, null);

            Assert.Throws<ArgumentNullException>(() => generator.Generate(null, new ComponentIdentity(Guid.NewGuid().ToString()), AutomationGeneration.Overwrite, false));
            Assert.Throws<ArgumentNullException>(() => generator.Generate(new List<Step>(), ComponentIdentity.Empty, AutomationGeneration.AddToExisting, false));
        }

        [Fact]
        public void LoginDetectionWithoutStepsIsNotDetected()
        {
            Assert.Equal(LoginDetectionState.None, new LoginStepsDetectedEventArgs(0, 0, Enumerable.Empty<Step>()).State);
        }

        // Recording: each action recorded on a control of a known application becomes the next step, with the input
        // the resolver made of the value typed and no output; an action on a control of no known application is dropped.
        [Fact]
        public void RecordedActionsBecomeStepsInTheirOrder()
        {
            var app = Mock.Of<IRecordableApplication>();
            var appId = new ComponentIdentity(Guid.NewGuid().ToString());
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.GetDesignComponentId(It.IsAny<ComponentIdentity>())).Returns(ComponentIdentity.Empty);
            var user = new ComponentIdentity(Guid.NewGuid().ToString());
            var login = new ComponentIdentity(Guid.NewGuid().ToString());
            info.Setup(i => i.GetDesignComponentId(user)).Returns(appId);
            info.Setup(i => i.GetDesignComponentId(login)).Returns(appId);
            var inputs = new Mock<IInputResolver>();
            inputs.Setup(r => r.GetInputInfo(It.IsAny<ComponentIdentity>(), null, It.IsAny<MemberData>(), It.IsAny<object>()))
                .Returns((ComponentIdentity c, object t, MemberData m, object v) => new InputInfo { InputType = InputTypes.Static, InputValue = v });
            var ui = new Mock<IUIThreadInvoker>();
            ui.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback((Action a, object[] _) => a()).Returns(true);
            var session = new RecordingSession(inputs.Object, null, new StepFactory(Mock.Of<IStepInfoService>()), null, null,
                Mock.Of<IApplicationManager>(m => m.GetApplication(appId) == app), null, Mock.Of<global::Torrovio.RaltaRix.Design.IGlobalComponentChangeService>(), info.Object, ui.Object, null, null, null, null, null,
                Mock.Of<ILogger>(), null, Mock.Of<ILoginDetectionService>(), null, null, null, null);
            var text = new MemberData(typeof(System.Text.StringBuilder).GetProperty("Capacity"), MemberUsage.PropertySet, "Text");
            var click = new MemberData(typeof(System.Text.StringBuilder).GetProperty("Length"), MemberUsage.PropertySet, "Click");

            // Start names the WPF window that picks an application, so Mono cannot compile it: the session is put into
            // Recording the way Start does without an automation.
            typeof(RecordingSession).GetMethod("ChangeState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(session, new object[] { RecordingState.Recording });
            session.AddStep(user, null, text, "ada", null);
            session.AddStep(new ComponentIdentity(Guid.NewGuid().ToString()), null, click, null, null);
            session.AddStep(login, null, click, null, null);

            Assert.Equal(new[] { user, login }, session.Steps.Select(s => s.ControlId));
            Assert.True(session.Steps[0].Id < session.Steps[1].Id);
            Assert.Same(app, session.Steps[0].Application);
            Assert.Equal("ada", session.Steps[0].InputInfo.Single().InputValue);
            Assert.Equal(OutputTypes.None, session.Steps[1].OutputInfo.OutputType);
        }
    }
}
