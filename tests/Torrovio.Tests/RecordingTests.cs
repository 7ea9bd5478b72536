using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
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

        [Fact]
        public void ARecordedActionBecomesAStepOnlyWhileRecordingAndWithItsInputResolved()
        {
            var controlId = new ComponentIdentity(Guid.NewGuid().ToString());
            var applicationId = new ComponentIdentity(Guid.NewGuid().ToString());
            var setText = new MemberData(typeof(Exception).GetProperty("Source"), MemberUsage.PropertySet, "Source");
            var resolver = new Mock<IInputResolver>();
            resolver.Setup(r => r.GetInputInfo(controlId, null, setText, "user01")).Returns(new InputInfo { InputType = InputTypes.Static, InputValue = "user01" });
            var componentInfo = new Mock<IComponentInfoService>();
            componentInfo.Setup(c => c.GetDesignComponentId(controlId)).Returns(applicationId);
            var applications = new Mock<IApplicationManager>();
            applications.Setup(a => a.GetApplication(applicationId)).Returns(new Mock<IRecordableApplication>().Object);
            var uiThread = new Mock<IUIThreadInvoker>();
            uiThread.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback<Action, object[]>((action, args) => action()).Returns(true);
            var session = new RecordingSession(resolver.Object, null, new StepFactory(new Mock<IStepInfoService>().Object), null, null, applications.Object,
                null, new Mock<Torrovio.RaltaRix.Design.IGlobalComponentChangeService>().Object, componentInfo.Object, uiThread.Object, null, null, null, null, null,
                new Mock<ILogger>().Object, null, new Mock<ILoginDetectionService>().Object, null, null, null, null);

            session.AddStep(controlId, null, setText, "user01", null); // not started: not recorded
            session.Start(null, new Mock<IDIContainer>().Object);
            session.AddStep(controlId, null, setText, "user01", null);
            session.AddStep(controlId, null, setText, "unresolved", null);

            var step = Assert.Single(session.Steps);
            Assert.Equal("user01", step.PrimaryInput.InputValue);
            Assert.Equal(OutputTypes.None, step.OutputInfo.OutputType);
            Assert.Same(setText, step.MemberData);
        }
    }
}
