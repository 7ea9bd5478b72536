using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Moq;
using RaltaRix.Translators.Web.MessagingHost;
using Torrovio.Web.MessagingHost;
using Torrovio.Web.MessagingHost.Messaging;
using Xunit;
using ChildCommandLine = RaltaRix.Translators.Web.MessagingHost.CommandLine;
using ChildMessagingHost = RaltaRix.Translators.Web.MessagingHost.MessagingHost;

namespace Torrovio.Tests
{
    public class MessagingHostTests
    {
        private static void WriteFrame(Stream stream, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
            stream.Write(body, 0, body.Length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                Assert.NotEqual(0, n);
            }
            return buffer;
        }

        [Fact]
        public void HostAnswersTheExtensionsFramedMessagesOnStandardOutputAndSkipsOnesThatAreNoJson()
        {
            // the browser starts the host and writes its messages, length-prefixed, on the host's standard input
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string exeDir = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", "..", "programs", "MessagingHost", "bin",
                Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/'))), "net48"));
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(exeDir, "Torrovio.Web.MessagingHost.exe")}\" chrome-extension://test/")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["TORROVIO_PRODUCT_BrowserExtension"] = exeDir;
            start.EnvironmentVariables["TORROVIO_PRODUCT_NativeFoundation"] = exeDir;
            using (var host = Process.Start(start))
            {
                var error = new StringBuilder();
                host.ErrorDataReceived += (sender, e) => error.AppendLine(e.Data);
                host.BeginErrorReadLine();
                Stream stdin = host.StandardInput.BaseStream;
                WriteFrame(stdin, "no json");
                WriteFrame(stdin, "{\"messageType\":5,\"traceLevel\":3,\"message\":\"hello\"}");
                stdin.Close();

                var stdout = new MemoryStream();
                host.StandardOutput.BaseStream.CopyTo(stdout);
                Assert.True(host.WaitForExit(30000));
                host.WaitForExit();
                byte[] output = stdout.ToArray();
                Assert.True(output.Length >= 4, "the host wrote nothing: " + error);
                Assert.Equal(BitConverter.ToInt32(output, 0), output.Length - 4);
                string reply = Encoding.UTF8.GetString(output, 4, output.Length - 4);
                Assert.StartsWith("{\"featureFlags\":{", reply);
                Assert.EndsWith("\"messageType\":13}", reply);
                Assert.Equal(0, host.ExitCode);
            }
        }

        [Fact]
        public void HostKeepsReadingAfterAMessageWhoseMessageTypeIsNoNumber()
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string exeDir = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", "..", "programs", "MessagingHost", "bin",
                Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/'))), "net48"));
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(exeDir, "Torrovio.Web.MessagingHost.exe")}\" chrome-extension://test/")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["TORROVIO_PRODUCT_BrowserExtension"] = exeDir;
            start.EnvironmentVariables["TORROVIO_PRODUCT_NativeFoundation"] = exeDir;
            using (var host = Process.Start(start))
            {
                WriteFrame(host.StandardInput.BaseStream, "{\"messageType\":\"trace\"}");
                WriteFrame(host.StandardInput.BaseStream, "{\"messageType\":5,\"traceLevel\":3,\"message\":\"hello\"}");
                host.StandardInput.BaseStream.Close();

                var stdout = new MemoryStream();
                host.StandardOutput.BaseStream.CopyTo(stdout);
                Assert.True(host.WaitForExit(30000));
                // the message after the one that cannot be read is still handled: the host answers it with its feature flags
                Assert.Contains("\"featureFlags\"", Encoding.UTF8.GetString(stdout.ToArray()));
            }
        }

        [Fact]
        public void ChildHostExchangesNativeMessagingFramesWithItsParentOverThePipe()
        {
            // the parent (MessagingHost19_1) serves the pipe that the child's command line names
            string pipeName = "Parent_" + Guid.NewGuid().ToString("N");
            using (var parent = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var connected = parent.WaitForConnectionAsync();
                ChildMessagingHost.GetMessagingHostInstance().CommandLine = new ChildCommandLine(new[]
                    { "TorrovioMessagingHostChild", "browserType:Chrome", "server:" + pipeName, "childStoppedEvent:stop" });

                Assert.False(new PipeWriter().WriteJson("not json"));
                Assert.True(new PipeWriter().WriteObject(new { messageType = (int)MessageType.FeatureFlags }));
                Assert.True(connected.Wait(10000));
                int length = BitConverter.ToInt32(ReadExactly(parent, 4), 0);
                Assert.Equal("{\"messageType\":13}", Encoding.UTF8.GetString(ReadExactly(parent, length)));

                // a frame that is no JSON is skipped, the reply after it reaches the handler, and the closed pipe ends the reading
                WriteFrame(parent, "garbage");
                WriteFrame(parent, "{\"messageType\":1,\"transactionId\":7,\"invokeResultJson\":\"42\"}");
                parent.Flush();
                parent.Disconnect();

                var handler = new Mock<IVirtualControlExtensionMessageHandler>();
                new PipeReader(handler.Object).Run();
                handler.Verify(h => h.HandleInvokeReply(It.Is<InvokeMethodReply>(r => r.TransactionId == 7 && r.InvokeResultJson == "42")), Times.Once);
                handler.VerifyNoOtherCalls();
            }
        }

        [Fact]
        public void ChildHostReadsAFrameWhoseBodyReachesThePipeInTwoParts()
        {
            // the child host is one for the process: the pipe another test left it is dropped, so it connects to this parent
            var pipeField = typeof(ChildMessagingHost).GetField("mPipe", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            (pipeField.GetValue(ChildMessagingHost.GetMessagingHostInstance()) as IDisposable)?.Dispose();
            pipeField.SetValue(ChildMessagingHost.GetMessagingHostInstance(), null);
            string pipeName = "Parent_" + Guid.NewGuid().ToString("N");
            try
            {
                using (var parent = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    var connected = parent.WaitForConnectionAsync();
                    ChildMessagingHost.GetMessagingHostInstance().CommandLine = new ChildCommandLine(new[]
                        { "TorrovioMessagingHostChild", "browserType:Chrome", "server:" + pipeName, "childStoppedEvent:stop" });
                    Assert.NotNull(ChildMessagingHost.GetMessagingHostInstance().Pipe);
                    Assert.True(connected.Wait(10000));

                    // the parent writes the length and the body but its last two bytes, and these a moment later
                    byte[] body = Encoding.UTF8.GetBytes("{\"messageType\":1,\"transactionId\":8,\"invokeResultJson\":\"42\"}");
                    var writer = System.Threading.Tasks.Task.Run(() =>
                    {
                        parent.Write(BitConverter.GetBytes(body.Length), 0, 4);
                        parent.Write(body, 0, body.Length - 2);
                        parent.Flush();
                        System.Threading.Thread.Sleep(500);
                        parent.Write(body, body.Length - 2, 2);
                        parent.Flush();
                        parent.Disconnect();
                    });

                    var handler = new Mock<IVirtualControlExtensionMessageHandler>();
                    new PipeReader(handler.Object).Run();
                    Assert.True(writer.Wait(10000));
                    handler.Verify(h => h.HandleInvokeReply(It.Is<InvokeMethodReply>(r => r.TransactionId == 8 && r.InvokeResultJson == "42")), Times.Once);
                    handler.VerifyNoOtherCalls();
                }
            }
            finally
            {
                (pipeField.GetValue(ChildMessagingHost.GetMessagingHostInstance()) as IDisposable)?.Dispose();
                pipeField.SetValue(ChildMessagingHost.GetMessagingHostInstance(), null);
            }
        }
    }
}
