using Torrovio.Automation.Design.Services;
using Torrovio.Container.Design.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The automation designer asks the studio container for its UI bridge (the automation designer's AutomationUIBridge), which takes the container
    /// designer's ScopedMemberModelHelper, which takes the automation designer's ScopedMemberManager. Under Mono neither the bridge nor the helper can be
    /// made (both take the WPF dialog service): the manager, the deepest piece that loads, is made here, with the scoped
    /// member resolver and what it takes (the core's ScopedEventService and SafeInvokeHelperService).
    /// </summary>
    public class StudioAutomationBridgeTests
    {
        [Fact]
        public void StudioContainer_MakesTheScopedMemberManagerTheAutomationUIBridgeTakes() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.MakeScopedMemberManager));
    }

    internal partial class StudioStart
    {
        public void MakeScopedMemberManager()
        {
            Start();
            Assert.IsType<ScopedMemberManager>(mContainer.GetInstance<IScopedMemberManager>());
        }
    }
}
