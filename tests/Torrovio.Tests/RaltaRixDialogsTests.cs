using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Dialogs;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixDialogsTests
    {
        [Fact]
        public void EventLogSettingsNeedTheServicesAndARegisteredLogToSave()
        {
            using (var control = new EventLogConfigurationControl())
            {
                Assert.Throws<ServiceNotAvailableException>(() => control.Initialize(new ServiceContainer()));
                Assert.False(control.Save());
            }
        }
    }
}
