using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Moq;
using Torrovio.RpaService.Common;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The session manager program: the built Torrovio.RpaService.SessionManager.exe started under Mono. Its
    /// requests go over IPC to the RPA service's SessionManager, hosted here on the service's port as the
    /// service hosts it; CommonConfig.xml comes from <see cref="SecurityConfigFixture"/>.
    /// </summary>
    public class SessionManagerTests : IClassFixture<SecurityConfigFixture>, IDisposable
    {
        private readonly Mock<ILogger> mLogger = new Mock<ILogger>();
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "SessionManagerTests-" + Guid.NewGuid().ToString("N"));

        public SessionManagerTests(SecurityConfigFixture fixture)
        {
            Loggers.Initialize(mLogger.Object);
            Directory.CreateDirectory(mTemp);
        }

        public void Dispose()
        {
            Directory.Delete(mTemp, true);
        }

        [Fact]
        public void StartAndStopReachTheServiceSessionManagerAndFailWithoutIt()
        {
            var channel = new IpcServerChannel(new Hashtable { ["portName"] = SessionManager.IPC_PORT, ["exclusiveAddressUse"] = false }, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, false);
            var manager = new SessionManager(false);
            int code;
            RemotingServices.Marshal(manager, SessionManager.SESSION_MANAGER_OBJECT_NAME);
            try
            {
                Assert.Contains("Attempting to login with provided credentials...", Run("--start -d WORK -u robot1 -p secret", out code));
                Assert.Equal(0, code);
                Assert.Contains("log off with credentials store credentials...", Run("--STOP", out code));
                Assert.Equal(0, code);
            }
            finally
            {
                RemotingServices.Disconnect(manager);
                ChannelServices.UnregisterChannel(channel);
            }

            // Both requests ran in the service's session manager, up to finding no scheduler beside it.
            mLogger.Verify(l => l.LogError(It.IsAny<string>(), It.Is<string>(m => m.StartsWith(" - Scheduler application is not found"))), Times.Exactly(2));

            Assert.Contains("Server communication error", Run("--stop -u robot1 -p secret", out code));
            Assert.Equal(-10, code);
        }

        [Fact]
        public void MainRefusesCommandLinesItCannotServe()
        {
            Assert.Contains("Logs into Windows and starts Runtime.", Run("", out int code));
            Assert.Equal(-10, code);
            Assert.Contains("'start' is not compatible with: 'stop'", Run("--start --stop", out code));
            Assert.Equal(-2, code);
            Assert.Contains("--start or --stop must be specified", Run("-u robot1 -p secret", out code));
            Assert.Equal(-10, code);
            // Credentials without a user cannot be encrypted: refused before any request is sent.
            Assert.Contains("Error: Value cannot be null.", Run("--start -p secret", out code));
            Assert.Equal(-10, code);
        }

        /// <summary>
        /// Starts the built session manager with the given arguments; returns what it wrote.
        /// </summary>
        private string Run(string arguments, out int exitCode)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string exe = Path.Combine(root, "programs", "SessionManager", "bin", configuration, "net48", "Torrovio.RpaService.SessionManager.exe");

            var info = new ProcessStartInfo("mono", exe + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["HOME"] = mTemp;

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                exitCode = (int)(sbyte)process.ExitCode;
                return output + error.Result;
            }
        }
    }
}
