using Torrovio.Automation.Design.Services;
using Torrovio.Container.Design.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The automation designer asks the studio container for its UI bridge (180's AutomationUIBridge), which takes 190's
    /// ScopedMemberModelHelper, which takes 180's ScopedMemberManager. Under Mono neither the bridge nor the helper can be
    /// made (both take the WPF dialog service): the manager, the deepest piece that loads, is made here, with the scoped
    /// member resolver and what it takes (193's ScopedEventService and SafeInvokeHelperService).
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
