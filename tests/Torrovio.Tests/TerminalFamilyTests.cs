using System;
using Attachmate.Reflection.Emulation.IbmHosts;
using Attachmate.Reflection.Framework;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using Torrovio.Exceptions;
using Xunit;

namespace Torrovio.Tests
{
    // The terminal jobs through the emulator families of the text host adapters that reach their emulator through a .NET/COM assembly
    // whose stub holds a screen made here. A text adapter registers the code pages provider for its whole domain
    // (see TextAdapterTests): each test runs in a domain of its own.
    public class TerminalFamilyTests
    {
        private static void InFreshDomain(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("family", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(test); } finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void Reflection2007DotNetReadsTheLogonFieldsTypesTheUserAndFollowsEnterToTheMenu() => InFreshDomain(Reflection2007DotNetHere);

        private static void Reflection2007DotNetHere()
        {
            // A 3270 model 2 logon screen: labels protected, the user field modifiable with "GUEST" in it.
            var screen = new IbmScreen(24, 80);
            screen.AddField(1, 1, 5, "LOGON", true);
            screen.AddField(3, 1, 5, "USER:", true);
            screen.AddField(3, 7, 8, "GUEST", false);
            screen.AddField(4, 1, 5, "PASS:", true);
            screen.AddField(4, 7, 8, "", false);
            string typedUser = null;
            screen.Host = (shown, key) =>
            {
                typedUser = shown.GetText(3, 7, 8).Trim();
                shown.Clear();
                shown.AddField(1, 1, 12, key == ControlKeyCode.Enter ? "MENU " + typedUser : "LOGON", true);
                shown.Show();
            };
            var workspace = new Workspace(5101);
            workspace.AddSessionFile(@"C:\hosts\payroll.rd3x", new IbmTerminal(screen));

            var adapter = new Reflection2007DotNetAdapter { SessionName = @"C:\hosts\payroll.rd3x", PortNumber = 5101 };
            Assert.True(adapter.ValidateProperties(out string errors), errors);
            var session = new Reflection2007DotNetSession(adapter) { Adapter = adapter, Designing = true };
            // The host initializes the extension helper at startup; the screen's events reach the session through it.
            global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(new Moq.Mock<global::Torrovio.Shared.IDIContainer>().Object);
            // It has Windows Forms running too (its display open in this domain), so the monitor form starts within its 5 s on a
            // loaded machine as well
            _ = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            session.Start();
            try
            {
                Assert.True(session.Connected);
                Assert.StartsWith("LOGON", session.Screen.GetScreenText());
                Assert.Equal(24 * 80, session.Screen.GetScreenText().Length);

                FieldCollection fields = session.Screen.QueryFields();
                Assert.Equal(2, fields.Count);
                Assert.Equal(2 * 80 + 7, fields.GetFieldByIndex(0).Position);
                Assert.Equal(8, fields.GetFieldByIndex(0).Length);
                Assert.False(fields.GetFieldByIndex(0).Protected);

                session.Screen.CopyTextToScreen(2 * 80 + 7, "JOE     ");
                Assert.Equal(2 * 80 + 15, session.Screen.GetCursorPosition());
                session.Screen.WaitForRefreshReset();
                session.SendKey(HostKeys.ENTER);
                Assert.True(session.Screen.WaitForRefresh(5000));
                Assert.Equal("JOE", typedUser);
                Assert.StartsWith("MENU JOE", session.Screen.GetScreenText());
            }
            finally
            {
                session.Stop();
            }
        }

        [Fact]
        public void Reflection2007DotNetReportsTheKeysTheUserTypesNotTheOnesItSendsItself() => InFreshDomain(Reflection2007DotNetInterceptHere);

        private static void Reflection2007DotNetInterceptHere()
        {
            var screen = new IbmScreen(24, 80);
            screen.AddField(1, 1, 5, "USER:", true);
            screen.AddField(1, 7, 8, "", false);
            var workspace = new Workspace(5102);
            workspace.AddSessionFile(@"C:\hosts\orders.rd3x", new IbmTerminal(screen));

            var adapter = new Reflection2007DotNetAdapter { SessionName = @"C:\hosts\orders.rd3x", PortNumber = 5102 };
            var session = new Reflection2007DotNetSession(adapter) { Adapter = adapter, Designing = true };
            global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(new Moq.Mock<global::Torrovio.Shared.IDIContainer>().Object);
            _ = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            session.Start();
            try
            {
                var ownKeysReported = new System.Threading.ManualResetEvent(false);
                var userKeysReported = new System.Threading.ManualResetEvent(false);
                session.KeystrokeIntercepted += (sender, args) => (args.KeyString == "JOE" ? ownKeysReported : userKeysReported).Set();

                session.SendKeyString("JOE");
                screen.SendKeys("X");   // the user types in the emulator's window

                Assert.True(userKeysReported.WaitOne(5000));
                Assert.False(ownKeysReported.WaitOne(1000));
            }
            finally
            {
                session.Stop();
            }
        }

        [Fact]
        public void Reflection2007DotNetRefusesABlankSessionFileAndAKeyReflectionHasNot() => InFreshDomain(Reflection2007DotNetMistakesHere);

        private static void Reflection2007DotNetMistakesHere()
        {
            var adapter = new Reflection2007DotNetAdapter { SessionName = "  " };
            Assert.False(adapter.ValidateProperties(out string errors));
            Assert.Equal("SessionName cannot be blank", errors);

            var converter = new Reflection2007DotNetHostKeysConverter();
            Assert.Equal(ControlKeyCode.PA1, converter.ConvertTo(HostKeys.PA1, typeof(ControlKeyCode)));
            Assert.Equal(ControlKeyCode.F3, converter.ConvertTo(HostKeys.F3, typeof(ControlKeyCode)));
            Assert.Throws<BaseApplicationException>(() => converter.ConvertTo(HostKeys.SHIFT, typeof(ControlKeyCode)));
        }
    }
}
