using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.RogueWave.ObjectiveGrid;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.MatchRules;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersRogueWaveTests
    {
        [Fact]
        public void ObjectiveGridFactoryIsCreatedFromItsRegistrationTakesItsModuleAndLeavesFormsToOthers()
        {
            var data = new TargetFactoryConfigurationData(typeof(ObjectiveGrid8Factory));
            var factory = (ObjectiveGrid8Factory)Activator.CreateInstance(Type.GetType(data.Type, true));
            var rule = new ModuleNameMatchRule { Control = (IMatchControl)factory };
            var grid = new Mock<IWindowsModule>();
            grid.Setup(m => m.Name).Returns("OG811AS.DLL");
            var other = new Mock<IWindowsModule>();
            other.Setup(m => m.Name).Returns("expServiceModule.exe");
            rule.Initialize(null, grid.Object, data);

            Assert.True(rule.IsMatch(grid.Object));
            Assert.False(rule.IsMatch(other.Object));
            var form = new Mock<IWindow>();
            form.Setup(w => w.WindowType).Returns(WindowType.Form);
            Assert.Null(factory.CreateTarget(typeof(IWindow), form.Object));
            Assert.Null(new ExpServiceModuleTargetFactory().CreateTarget(typeof(IWindow), form.Object));
        }
    }
}
