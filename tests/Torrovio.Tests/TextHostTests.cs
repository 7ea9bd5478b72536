using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using RaltaRix.Adapters.Text.Host;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using RaltaRix.Adapters.Text.Host.NetManage.RUMBA.WinHllapi;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.Host.WinHllapi.HllapiDataParsers;
using RaltaRix.Adapters.Text.Utilities;
using Xunit;

namespace Torrovio.Tests
{
    public class TextHostTests
    {
        // One QuerySessions block: short name, 8-char long name, connection type, PS size (little-endian, two chars).
        private static string Block(char id, string longName, char type, int psSize, int idWidth)
        {
            return id + new string('\0', idWidth - 1) + longName.PadRight(8) + type + (idWidth == 4 ? "\0" : "")
                + (char)(psSize & 0xFF) + (char)(psSize >> 8);
        }

        [Fact]
        public void StandardParserReadsTheSessionsTheEmulatorListsAndSkipsBlankBlocks()
        {
            // model 3 (32x80) on A, a block without a session, model 4 (43x80) on B
            string data = Block('A', "PAYROLL", 'H', 32 * 80, 1) + new string(' ', 12) + Block('B', "ORDERS", 'H', 43 * 80, 1);

            new HllapiDataParserStandard('A').ParseQuerySessionInfo(data, 3, out QuerySessionInfo[] sessions);

            Assert.Equal(2, sessions.Length);
            Assert.Equal('A', sessions[0].SessionId);
            Assert.Equal("PAYROLL ", sessions[0].LongName);
            Assert.Equal("H", sessions[0].ConnectionType);
            Assert.Equal(2560, sessions[0].PsSize);
            Assert.Equal('B', sessions[1].SessionId);
            Assert.Equal(3440, sessions[1].PsSize);
        }

        [Fact]
        public void EnhancedParserReadsSixteenCharBlocksAndRejectsATruncatedBuffer()
        {
            var parser = new HllapiDataParserEnhanced('C');
            string data = Block('C', "BILLING", 'H', 32 * 80, 4);

            parser.ParseQuerySessionInfo(data, 1, out QuerySessionInfo[] sessions);
            parser.ParseQuerySessionInfo(data.Substring(0, 15), 1, out QuerySessionInfo[] truncated);

            Assert.Equal(4, parser.SessionIdLength);
            Assert.Equal('C', parser.SessionIdData[0]);
            Assert.Single(sessions);
            Assert.Equal("BILLING ", sessions[0].LongName);
            Assert.Equal(2560, sessions[0].PsSize);
            Assert.Empty(truncated);
        }

        [Fact]
        public void ParsersAskForPresentationSpaceUpdatesAndMarkTheAsynchronousRequest()
        {
            new HllapiDataParserStandard('A').BuildArgsAsyncHostNotification(true, out string standard);
            new HllapiDataParserEnhanced('C').BuildArgsAsyncHostNotification(true, out string enhanced);

            // update type at position 2 (5), the asynchronous marker at position 7 (13)
            Assert.Equal("AP\0\0\0\0A", standard);
            Assert.Equal("C\0\0\0P\0\0\0\0\0\0\0A\0\0\0", enhanced);
        }

        [Fact]
        public void KeysConverterGivesTheMnemonicsOfEnterTypedAsACharAndOfHome()
        {
            var converter = new global::RaltaRix.Adapters.Text.Host.WinHllapi.HostKeysConverter();

            Assert.Equal("@E", converter.ConvertToString('\r'));
            Assert.Equal("@0", converter.ConvertToString(System.Windows.Forms.Keys.Home));
        }

        [Fact]
        public void ExtraKeysConverterGivesNewLineItsOwnToken()
        {
            var converter = new EXTRACOMHostKeysConverter();

            Assert.Equal("<newline>", converter.ConvertToString(HostKeys.ExhostkeyNewLine));
        }

        [Fact]
        public void HostExplorerKeysConverterGivesTheMnemonicOfACursorKey()
        {
            var converter = new global::RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM.HostExplorerCOMHostKeysConverter();

            Assert.Equal("@L", converter.ConvertToString(HostKeys.CursorLeft));
        }

        [Fact]
        public void SessionMonitorStartedRightAfterAStopKeepsPolling()
        {
            var adapter = (WinHllapiAdapter)FormatterServices.GetUninitializedObject(typeof(WinHllapiAdapter));
            var session = (WinHllapiSession)FormatterServices.GetUninitializedObject(typeof(WinHllapiSession));
            GC.SuppressFinalize(adapter);
            GC.SuppressFinalize(session);
            session.Adapter = adapter;   // no emulator: the poll finds no sessions
            var monitor = new WinHllapiSessionMonitor(session, 50);

            monitor.StartMonitoring();
            monitor.Stop();
            monitor.StartMonitoring();
            Thread.Sleep(300);

            var thread = (Thread)typeof(WinHllapiSessionMonitor).GetField("mSessionMonitorThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
            monitor.Stop();
            Assert.True(thread != null && thread.IsAlive);
        }

        private sealed class PowerTermWithEmulator : PowerTermCOMBase
        {
            public PowerTermWithEmulator(Process emulator) : base("payroll.ptc", "ptw32.exe", 0)
            {
                typeof(PowerTermCOMBase).GetField("mPowerTerm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, emulator);
                mIApplicationInstance = new object();
                mISessionInstance = new object();
            }
        }

        [Fact]
        public void PowerTermDisconnectWaitsForTheEmulatorToClose()
        {
            // an emulator that does not close at once when asked to
            var emulator = Process.Start(new ProcessStartInfo("sh", "-c \"trap '' TERM; echo ready; exec sleep 2\"") { UseShellExecute = false, RedirectStandardOutput = true });
            emulator.StandardOutput.ReadLine();
            var watched = Process.GetProcessById(emulator.Id);

            new PowerTermWithEmulator(emulator).InternalDisconnect();

            Assert.True(watched.HasExited);
        }

        // A text adapter registers the code pages provider for its whole domain (see TextAdapterTests): a domain of its own.
        [Fact]
        public void VendorAdapterStartsOnlyWithASessionNameThenItsSessionAndDll()
        {
            AppDomain domain = AppDomain.CreateDomain("vendor", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(VendorAdapterValidation); } finally { AppDomain.Unload(domain); }
        }

        private static void VendorAdapterValidation()
        {
            var adapter = new RUMBAWinHllapiAdapter { DllName = "ehlapi32.dll", SessionID = HostSessionId.A };

            Assert.False(adapter.ValidateProperties(out string errors));
            Assert.Equal("SessionName cannot be blank", errors);
            Assert.True(adapter.ValidateProperties(false, out errors));   // the session file is not checked here

            adapter.SessionName = "payroll.wdu";
            adapter.DllName = " ";
            Assert.False(adapter.ValidateProperties(out errors));
            Assert.Equal("DllName cannot be blank", errors);
            adapter.DllName = "ehlapi32.dll";
            adapter.SessionID = HostSessionId.None;
            Assert.False(adapter.ValidateProperties(out errors));
            Assert.Equal("SessionID cannot be 'None'", errors);
        }
    }
}
