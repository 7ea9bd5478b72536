using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The Tlb interop host (Torrovio.Tlb.Interop.Host.exe): started by a client with one token, it opens the client's
    /// ready/shutdown events of that token and registers TlbInterop in the running object table (COM: ole32 here ends it).
    /// </summary>
    public class TlbInteropHostTests
    {
        private static readonly string HostDir = Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..")),
            "programs", "TlbInteropHost", "bin", Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))), "net48");

        [Fact]
        public void WrongArgumentCountIsTracedAndTheHostEndsWithoutOpeningEvents()
        {
            var output = RunHost("a b", out int exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("[Error] [InteropServer]", output);
            Assert.Contains("Torrovio.Tlb.Interop.Host.exe.  Invalid argument count: 2", output);
            Assert.DoesNotContain("WaitHandleCannotBeOpenedException", output);
        }

        [Fact]
        public void TokenWithoutTheClientsEventsFailsBeforeServing()
        {
            var output = RunHost(Guid.NewGuid().ToString(), out int exitCode);

            Assert.NotEqual(0, exitCode);
            Assert.Contains("WaitHandleCannotBeOpenedException", output);
        }

        [Fact]
        public void WithTheClientsEventsTheHostGoesOnToTheRunningObjectTable()
        {
            string token = Guid.NewGuid().ToString();
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", HostDir);
            using (var ready = new EventWaitHandle(false, EventResetMode.ManualReset, "TorrovioTlbInteropServerReady-" + token))
            using (var shutdown = new EventWaitHandle(false, EventResetMode.ManualReset, "TorrovioTlbInteropServerShutdown-" + token))
            {
                var main = Assembly.LoadFrom(Path.Combine(HostDir, "Torrovio.Tlb.Interop.Host.exe")).EntryPoint;

                var ex = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new[] { token } }));

                // ole32's GetRunningObjectTable is Windows only: the host never tells the client it is ready
                Assert.IsType<DllNotFoundException>(ex.InnerException);
                Assert.Contains("ole32", ex.InnerException.Message);
                Assert.False(ready.WaitOne(0));
            }
        }

        private static string RunHost(string arguments, out int exitCode)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(HostDir, "Torrovio.Tlb.Interop.Host.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                {
                    info.EnvironmentVariables.Remove((string)variable.Key);
                }
            }
            info.EnvironmentVariables["TORROVIO_PRODUCT_Runtime3"] = HostDir;
            info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                exitCode = process.ExitCode;
                return output + error.Result;
            }
        }
    }
}
