using System;
using System.ComponentModel.Design;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.Matching;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using Torrovio.Exceptions;
using Xunit;

namespace Torrovio.Tests
{
    public class TextAdapterTests
    {
        // A terminal of 3 rows by 20 columns whose screen text the test sets; text written to it lands in it.
        private sealed class MadeScreen : NativeScreen
        {
            public string Shown;
            public MadeScreen(NativeSession session) : base(session) { }
            public override string GetScreenText() => Shown;
            public override void CopyTextToScreen(int position, string text) =>
                Shown = Shown.Remove(position - 1, text.Length).Insert(position - 1, text);
        }

        // The host: typed text lands at the cursor; Enter shows the next screen of the made ones.
        private sealed class MadeSession : NativeSession
        {
            public readonly System.Collections.Generic.Queue<string> Next = new System.Collections.Generic.Queue<string>();
            public int Cursor = 1;
            public MadeSession(TextScreenDefinition definition) : base(definition, false) { }
            public System.Threading.Thread MonitorThread => mMonitorFormThread;
            protected override NativeScreen CreateNativeScreen(NativeSession session) => new MadeScreen(session);
            public override void InternalConnect() { }
            public override void SendKeyString(string key)
            {
                Screen.CopyTextToScreen(Cursor, key);
                Cursor += key.Length;
            }
            public override void SendKey(HostKeys key)
            {
                if (key == HostKeys.Enter && Next.Count > 0)
                    ((MadeScreen)Screen).Shown = Next.Dequeue();
            }
        }

        private sealed class MadeAdapter : TextAdapter
        {
            protected override void BuildScreenDefinitions() =>
                ScreenDefinitions["Made"] = new TextScreenDefinition(3, 20, "Made", false, false, true);
            public MadeSession Made;
            // The adapter's own start (session, monitor thread, first screen match), without the design component's.
            public bool StartSession() => StartAdapter();
            protected override NativeSession CreateSession() => Made;
        }

        private static MadeAdapter Adapter;

        private static string Rows(params string[] rows) => string.Concat(System.Array.ConvertAll(rows, row => row.PadRight(20)));

        private static MadeScreen Show(string text)
        {
            Adapter = new MadeAdapter();
            var services = new ServiceContainer();
            services.AddService(typeof(IServiceContainer), services);
            services.AddService(typeof(global::RaltaRix.Automation.IClonedInstanceBroker),
                new global::RaltaRix.Automation.Runtime.ClonedInstanceBroker(services, null));
            services.AddService(typeof(IControlKeyManager), new ControlKeyManager(Adapter));
            Adapter.Site = new global::RaltaRix.Design.ComponentSite(Adapter, "Terminal", services, null);
            var session = new MadeSession(Adapter.ScreenDefinition) { Adapter = Adapter };
            var screen = (MadeScreen)session.Screen;
            screen.Shown = text;
            Assert.True(screen.DidScreenTextChange());
            return screen;
        }

        // Controls find the services they ask for (clones of screens) through their adapter.
        private static T Sited<T>(T control) where T : MatchControl
        {
            control.Adapter = Adapter;
            return control;
        }

        private static RegionMatchRule Rule(int position, int length, string text)
        {
            var rule = new RegionMatchRule { Position = position, Length = length };
            rule.Text.Text = text;
            return rule;
        }

        // The adapter registers the code pages provider for the whole domain, whose default code page Mono cannot answer:
        // each test runs in a domain of its own, so that the log files of other tests can still pick their encoding.
        private static void InFreshDomain(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("terminal", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(test); } finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void ScreenMatchedByItsRegionRuleReadsAndWritesItsRegionAndStopsMatchingOnAnotherScreen() => InFreshDomain(ScreenMatchedByItsRegionRuleReadsAndWritesItsRegionAndStopsMatchingOnAnotherScreenHere);

        private static void ScreenMatchedByItsRegionRuleReadsAndWritesItsRegionAndStopsMatchingOnAnotherScreenHere()
        {
            var native = Show(Rows("LOGON", "USER: JOE", "PASS:"));
            var logon = Sited(new Screen());
            logon.MatchRules.Add(Rule(1, 5, "LOGON"));
            var user = new Region { Position = 27, Length = 4 };
            logon.Controls.Add(user);

            Assert.True(logon.Attach(Adapter.CreateTextTarget(native, 0, logon)));
            Assert.Equal("JOE", user.Text);

            user.Text = "ANN";
            Assert.Equal(Rows("LOGON", "USER: ANN", "PASS:"), native.Shown);

            native.Shown = Rows("MENU", "1. ORDERS", "2. EXIT");
            Assert.True(native.DidScreenTextChange());
            Assert.False(logon.IsMatch(Adapter.CreateTextTarget(native, 0, logon)));
        }

        [Fact]
        public void StartedAdapterMatchesTheScreenTypesIntoItAndFollowsTheHostToTheNextScreen() => InFreshDomain(StartedAdapterMatchesTheScreenTypesIntoItAndFollowsTheHostToTheNextScreenHere);

        private static void StartedAdapterMatchesTheScreenTypesIntoItAndFollowsTheHostToTheNextScreenHere()
        {
            Show(Rows("LOGON", "USER:", "PASS:"));
            Adapter.Made = new MadeSession(Adapter.ScreenDefinition);
            ((MadeScreen)Adapter.Made.Screen).Shown = Rows("LOGON", "USER:", "PASS:");
            Adapter.Made.Next.Enqueue(Rows("MENU", "1. ORDERS", "2. EXIT"));
            var logon = Sited(new Screen());
            logon.MatchRules.Add(Rule(1, 5, "LOGON"));
            var menu = Sited(new Screen());
            menu.MatchRules.Add(Rule(1, 4, "MENU"));
            Adapter.Controls.Add(logon);
            Adapter.Controls.Add(menu);

            // The host initializes the extension helper at startup; the monitor form is closed through it.
            global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(new Mock<global::Torrovio.Shared.IDIContainer>().Object);
            // It has Windows Forms running too (its display open in this domain), so the monitor form starts within its 5 s on a
            // loaded machine as well
            _ = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            Assert.True(Adapter.StartSession());
            try
            {
                Assert.True(Adapter.Connected);
                Assert.Same(logon, Adapter.CurrentScreen);

                Adapter.Made.Cursor = 27;
                Adapter.Session.Screen.WaitForRefreshReset();
                Adapter.SendKeyStringToHostPlusEnter("JOE");
                Assert.True(Adapter.Session.Screen.WaitForRefresh(5000));
                Assert.Same(menu, Adapter.CurrentScreen);
                Assert.StartsWith("MENU", Adapter.Text);
            }
            finally
            {
                Adapter.Stop();
            }
        }

        [Fact]
        public void SessionStartedAgainAfterAStopClosesItsNewMonitorFormOnTheNextStop() => InFreshDomain(SessionStartedAgainAfterAStopClosesItsNewMonitorFormOnTheNextStopHere);

        private static void SessionStartedAgainAfterAStopClosesItsNewMonitorFormOnTheNextStopHere()
        {
            Show(Rows("LOGON", "USER:", "PASS:"));
            var session = new MadeSession(Adapter.ScreenDefinition) { Adapter = Adapter };
            ((MadeScreen)session.Screen).Shown = Rows("LOGON", "USER:", "PASS:");
            global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(new Mock<global::Torrovio.Shared.IDIContainer>().Object);
            _ = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;

            session.Start();
            session.Stop();
            session.Start();
            System.Threading.Thread monitor = session.MonitorThread;
            session.Stop();

            Assert.False(monitor.IsAlive);
        }

        [Fact]
        public void PartialScreenStandsAtTheRowItsRuleMatchesAndLeavesWhenNoRowMatches() => InFreshDomain(PartialScreenStandsAtTheRowItsRuleMatchesAndLeavesWhenNoRowMatchesHere);

        private static void PartialScreenStandsAtTheRowItsRuleMatchesAndLeavesWhenNoRowMatchesHere()
        {
            var native = Show(Rows("ORDERS", "ITEM  42", "TOTAL  42"));
            var item = Sited(new PartialScreen());
            item.MatchRules.Add(Rule(1, 4, "ITEM"));
            var quantity = new Region { Position = 7, Length = 3 };
            item.Controls.Add(quantity);
            var orders = Sited(new Screen());
            orders.Controls.Add(item);

            BaseScreen.MatchPartialScreens(orders, Adapter.CreateTextTarget(native, 0, orders));
            Assert.Equal(1, item.MatchedScreenCount);
            Assert.Equal(20, item.CurrentOffset);
            Assert.Equal("42", quantity.Text);

            native.Shown = Rows("ORDERS", "NO ITEMS", "TOTAL   0");
            native.DidScreenTextChange();
            BaseScreen.MatchPartialScreens(orders, Adapter.CreateTextTarget(native, 0, orders));
            Assert.Equal(0, item.MatchedScreenCount);
        }

        // A partial screen whose clones are made here, as the cloned instance broker of a running project makes them.
        private sealed class MadePartialScreen : PartialScreen
        {
            protected override PartialScreen CreateClone()
            {
                var clone = Sited(new MadePartialScreen());
                clone.MatchRules.Add(Rule(1, 4, "ITEM"));
                Clones.Add(clone);
                clone.Prototype = this;
                return clone;
            }
        }

        [Fact]
        public void EachPartialScreenInstanceIsFoundAgainByTheKeyItGives() => InFreshDomain(EachPartialScreenInstanceIsFoundAgainByTheKeyItGivesHere);

        private static void EachPartialScreenInstanceIsFoundAgainByTheKeyItGivesHere()
        {
            var native = Show(Rows("ORDERS", "TOTAL  42", "ITEM  42"));
            var item = Sited(new MadePartialScreen());
            item.MatchRules.Add(Rule(1, 4, "ITEM"));
            var orders = Sited(new Screen());
            orders.Controls.Add(item);
            BaseScreen.MatchPartialScreens(orders, Adapter.CreateTextTarget(native, 0, orders));

            // A row above the first one matches later: its instance is made after the first and stands before it.
            native.Shown = Rows("ORDERS", "ITEM   7", "ITEM  42");
            native.DidScreenTextChange();
            BaseScreen.MatchPartialScreens(orders, Adapter.CreateTextTarget(native, 0, orders));
            Assert.Equal(2, item.MatchedScreenCount);

            foreach (PartialScreen instance in item.MatchedScreens)
                Assert.Same(instance, item.GetKeyInstance(instance.GetKeyContext().Pop()));
        }

        [Fact]
        public void RegionRuleRefusesTargetsOtherThanTextAndDoesNotMatchPastTheScreenEnd() => InFreshDomain(RegionRuleRefusesTargetsOtherThanTextAndDoesNotMatchPastTheScreenEndHere);

        private static void RegionRuleRefusesTargetsOtherThanTextAndDoesNotMatchPastTheScreenEndHere()
        {
            var native = Show(Rows("LOGON", "USER: JOE", "PASS:"));
            var rule = Rule(45, 20, "PASS");
            Sited(new Screen()).MatchRules.Add(rule);

            Assert.Throws<BaseApplicationException>(() => rule.IsMatch(new Mock<ITarget>().Object));
            Assert.False(rule.IsMatch(Adapter.CreateTextTarget(native, 0, null)));
            Assert.True(Rule(41, 4, "PASS").IsMatch(Adapter.CreateTextTarget(native, 0, null)));
        }

        [Fact]
        public void NewRegionRuleAndItsTextListTheirPropertiesToTheFirstPropertyGridRequest()
        {
            var grid = new Attribute[] { System.ComponentModel.BrowsableAttribute.Yes };

            Assert.Contains(new RegionMatchRule().GetProperties(grid).Cast<System.ComponentModel.PropertyDescriptor>(), p => p.Name == "Length");
            Assert.Contains(new global::RaltaRix.Adapters.Text.MatchRules.RegionTextMatchData().GetProperties(grid).Cast<System.ComponentModel.PropertyDescriptor>(), p => p.Name == "Text");
        }
    }
}
