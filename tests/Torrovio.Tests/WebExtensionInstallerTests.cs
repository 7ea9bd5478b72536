using System;
using System.IO;
using Torrovio.Web.ExtensionInstaller;
using Xunit;

namespace Torrovio.Tests
{
    public class WebExtensionInstallerTests
    {
        private static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void StatusOfEdgeReportsWhatItFindsAndFailsWhatIsMissing()
        {
            string status = Capture(() =>
                BrowserExtensionInstaller.GetBrowserExtensionInstaller(new CommandLineHelper(new[] { "Edge", "-status" })).ShowStatus());

            Assert.Contains("Browser:\tEdge", status);
            Assert.Contains(@"HKLM\Software\Microsoft\Edge\NativeMessagingHosts\torrovio.web.chrome.messaginghost:" + "\tnot found", status);
            Assert.Contains("Valid Messaging Host registry key".PadRight(50, '.') + "Fail", status);
            Assert.DoesNotContain("Chrome Flash option enabled", status);
        }

        [Theory]
        [InlineData("Chrome Edge -status", "Error: multiple browsers specified.")]
        [InlineData("Chrome -i -u", "Error: Both uninstall and install options were specified")]
        [InlineData("Edge -mh", "Error: Install or uninstall option must be specified")]
        [InlineData("Chrome -devextension -webstore", "mutually exclusive")]
        [InlineData("-status", "'BrowserType'. This parameter is required.")]
        public void WrongCommandLinesAreRefusedWithTheirReason(string args, string error)
        {
            CommandLineHelper helper = null;
            string output = Capture(() => helper = new CommandLineHelper(args.Split(' ')));

            Assert.False(helper.IsValid);
            Assert.Contains(error, output);
        }

        [Fact]
        public void TheDevelopmentExtensionIdIsTakenWhenNoIdIsGivenAndNoBrowserGivesNoInstaller()
        {
            CommandLineHelper helper = null;
            Capture(() => helper = new CommandLineHelper(new[] { "Chrome", "-i", "-devextension" }));

            Assert.True(helper.IsValid);
            Assert.Equal("biggenjppnlfflikbkejbkeknnneahin", helper.ExtensionId);
            Assert.Null(BrowserExtensionInstaller.GetBrowserExtensionInstaller(new CommandLineHelper(new[] { "-ha" })));
        }
    }
}
