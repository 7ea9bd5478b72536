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
    }
}
