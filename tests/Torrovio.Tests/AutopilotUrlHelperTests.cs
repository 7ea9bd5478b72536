using Torrovio.Autopilot.Design.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class AutopilotUrlHelperTests
    {
        // The rule the autopilot's add-application capability rests on: a request names a web application
        // when it holds a URL or a bare domain (not an e-mail address, not a program file).
        [Theory]
        [InlineData("https://portal.example.co.uk:8443/login", true, "example", "https://portal.example.co.uk:8443")]
        [InlineData("www.shop.example.com/cart", true, "example", "www.shop.example.com/cart")]
        [InlineData("someone@example.com", false, null, null)]
        [InlineData("notepad.exe", false, null, null)]
        public void IsUrl_TellsWebTargetsFromOthers(string input, bool expected, string domain, string full)
        {
            bool isUrl = new UrlHelper().IsUrl(input, out string domainName, out string fullDomain);

            Assert.Equal(expected, isUrl);
            Assert.Equal(domain, domainName);
            Assert.Equal(full, fullDomain);
        }
    }
}
