using System.ComponentModel;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class DesignComponentTests
    {
        [Fact]
        public void ChildIdsAreQualifiedByTheOwnerAndForceSetIdKeepsThemUnique()
        {
            var host = new System.ComponentModel.Container();
            var owner = new DesignComponent();
            var a = new System.ComponentModel.Component();
            var b = new System.ComponentModel.Component();
            host.Add(owner, "automation");
            host.Add(a, "a");
            host.Add(b, "b");
            owner.SetId(owner, new ComponentIdentity("Automation-A"));

            owner.ForceSetId(a, new ComponentIdentity("Button-1"));
            Assert.Equal(@"Automation-A\Button-1", owner.GetUniqueId(a).ToString());
            Assert.Equal("Automation-A", owner.GetUniqueId(owner).ToString());

            // The id moves to b; a plain SetId does not take it back from b.
            owner.ForceSetId(b, new ComponentIdentity("Button-1"));
            Assert.Equal(ComponentIdentity.Empty, owner.GetId(a));
            owner.SetId(a, new ComponentIdentity("Button-1"));
            Assert.Equal("Button-1", owner.GetId(b).ToString());

            owner.Dispose();
            Assert.Equal(ComponentIdentity.Empty, owner.GetUniqueId(a));
        }

        [Fact]
        public void StartingHandlersShareOneArgsSoTheLastWordDecides()
        {
            var component = new DesignComponent();
            Assert.True(component.QueryStart());

            component.Starting += (s, e) => e.Cancel = true;
            Assert.False(component.QueryStart());

            component.Starting += (s, e) => e.Cancel = false;
            Assert.True(component.QueryStart());
        }
    }
}
