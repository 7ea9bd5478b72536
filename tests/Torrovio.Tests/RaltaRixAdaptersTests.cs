using System;
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersTests
    {
        [Fact]
        public void EventsConfigurationEnablesOnceDisablesAndClonesDeep()
        {
            var configuration = new AdapterEventsConfiguration(null);
            configuration.EnableEvent("Button", "Click");
            configuration.EnableEvent("Button", "Click");
            configuration.EnableEvent("Button", "GotFocus");

            Assert.Single(configuration.TargetTypeConfigurations);
            Assert.Equal(2, configuration.TargetTypeConfigurations[0].Events.Count);
            Assert.True(configuration.IsEventEnabled("Button", "Click"));
            Assert.False(configuration.IsEventEnabled("button", "Click"));

            var copy = (AdapterEventsConfiguration)configuration.Clone();
            Assert.True(copy.Equals(configuration));
            copy.DisableEvent("Button", "Click");
            Assert.False(copy.IsEventEnabled("Button", "Click"));
            Assert.True(configuration.IsEventEnabled("Button", "Click"));
            Assert.False(copy.Equals(configuration));

            configuration.DisableEvents("Button");
            Assert.Empty(configuration.TargetTypeConfigurations);
            Assert.False(configuration.IsEventEnabled("Button", "GotFocus"));
        }

        [Fact]
        public void EventNameConvertsThroughItsTypeConverterAndComparesOnlyWithNames()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(EventName));
            var name = (EventName)converter.ConvertFrom("Click");

            Assert.Equal("Click", name.Value);
            Assert.Equal("Click", converter.ConvertTo(name, typeof(string)));
            Assert.Equal(0, name.CompareTo("Click"));
            Assert.Equal(0, name.CompareTo(new EventName("Click")));
            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => name.CompareTo(42));
        }

        private class TestAdapter : Adapter
        {
            public override System.Collections.ICollection GetTargets(IControl control)
            {
                return new ITarget[0];
            }
        }

        [Fact]
        public void AdapterKeepsEachXrayMasterNameOnceAndTellsOfChanges()
        {
            var adapter = new TestAdapter();
            int changes = 0;
            adapter.XrayMasterNamesChanged += (s, e) => changes++;

            Assert.True(adapter.AddXrayMasterName("Orders"));
            Assert.True(adapter.AddXrayMasterName("Invoices"));
            Assert.False(adapter.AddXrayMasterName("orders"));
            Assert.Equal("Orders,Invoices", adapter.XrayMasterNames);

            adapter.RemoveXrayMasterName("ORDERS");
            adapter.RemoveXrayMasterName("Missing");
            Assert.Equal("Invoices", adapter.XrayMasterNames);
            adapter.RemoveXrayMasterName("Invoices");
            Assert.Null(adapter.XrayMasterNames);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void SelfHealingNeedsXrayVisionAndExtenderMembersNeedAnExtender()
        {
            var adapter = new TestAdapter { EnableRuntimeSelfHealing = true };
            Assert.False(adapter.ShouldSelfHealingBeEnabled);
            adapter.EnableXrayVision = true;
            Assert.True(adapter.ShouldSelfHealingBeEnabled);

            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => adapter.GetPropertyValue("Any", null));
        }
    }
}
