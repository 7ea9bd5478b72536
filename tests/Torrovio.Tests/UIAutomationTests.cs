using Torrovio.UIAutomation;
using Xunit;

namespace Torrovio.Tests
{
    public class UIAutomationTests
    {
        [Fact]
        public void ARuntimeIdIsWrittenInHexAndAMissingOneAsEmpty()
        {
            Assert.Equal("[2A,FF,3]", new[] { 42, 255, 3 }.RuntimeIdToString());
            Assert.Equal("[]", UIAutomationUtilities.RuntimeIdToString(null));
        }
    }
}
