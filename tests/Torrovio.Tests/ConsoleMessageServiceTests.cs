using System.IO;
using System.Windows.Forms;
using Torrovio.Tools.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The command-line tools' message service: messages go to the error stream, questions are answered on the input.
    /// </summary>
    public class ConsoleMessageServiceTests
    {
        [Fact]
        public void QuestionIsConfirmedByYesAndCancelledByTheEndOfTheInput()
        {
            var output = new StringWriter();
            var service = new ConsoleMessageService(output, new StringReader("Y\nno\n\nvalue\n"));

            Assert.True(service.ShowMessageConfirmation("Unload the project?", "Deploy", out bool canceled));
            Assert.False(canceled);
            Assert.Contains("Deploy: Unload the project? (y/n)", output.ToString());
            Assert.Equal(DialogResult.No, service.ShowMessage(null, "Replace?", "Deploy", MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0));

            // an empty answer takes the default value; then the input ends
            Assert.Equal(DialogResult.OK, service.ShowInput("Name", "Deploy", "Main", out string input));
            Assert.Equal("Main", input);
            Assert.Equal(DialogResult.OK, service.ShowInput("Name", "Deploy", "Main", out input));
            Assert.Equal("value", input);
            Assert.False(service.ShowMessageConfirmation("Again?", out canceled));
            Assert.True(canceled);
            Assert.Equal(DialogResult.Cancel, service.ShowMessage(null, "Go on?", "Deploy", MessageBoxButtons.OKCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0));

            service.ShowError("Packaging", new IOException("disk full"));
            Assert.Contains("error: Packaging: disk full", output.ToString());
        }
    }
}
