using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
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
    }
}
