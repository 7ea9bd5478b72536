using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.Design;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class TextDesignTests
    {
        [Fact]
        public void AutopilotFieldIsMadeOnceAtItsPlaceOnOneScreen()
        {
            var adapter = new Mock<ITextAdapter>();
            var controls = new ControlList();
            adapter.Setup(a => a.Controls).Returns(controls);
            var host = new Mock<IDesignerHost>();
            host.Setup(h => h.CreateComponent(It.IsAny<Type>())).Returns<Type>(t => (IComponent)Activator.CreateInstance(t));
            host.Setup(h => h.CreateComponent(It.IsAny<Type>(), It.IsAny<string>())).Returns<Type, string>((t, n) => (IComponent)Activator.CreateInstance(t));
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(typeof(IDesignerHost))).Returns(host.Object);
            adapter.Setup(a => a.Site).Returns(site.Object);

            using (var control = new TextDesignControl())
            {
                control.Initialize(adapter.Object, null);

                Assert.True(control.TryGetOrCreateAutopilotField(85, 6, new CreateControlArgs { ControlName = "custId" }, out Field field, out bool newly));
                Assert.True(newly);
                Assert.Equal(85, field.Position);
                Assert.Equal(6, field.Length);

                Assert.True(control.TryGetOrCreateAutopilotField(85, 6, new CreateControlArgs(), out Field again, out newly));
                Assert.False(newly);
                Assert.Same(field, again);

                Assert.True(control.TryGetOrCreateAutopilotField(170, 4, new CreateControlArgs(), out Field other, out newly));
                Assert.True(newly);
                Assert.Same(field.Parent, other.Parent);
                Assert.Equal(1, controls.Count);

                Assert.False(control.TryGetOrCreateAutopilotField(0, 4, new CreateControlArgs(), out _, out _));
            }
        }
    }
}
