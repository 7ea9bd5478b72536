using System.ComponentModel.Design;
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

        private sealed class MadeSession : NativeSession
        {
            public MadeSession(TextScreenDefinition definition) : base(definition, false) { }
            protected override NativeScreen CreateNativeScreen(NativeSession session) => new MadeScreen(session);
        }

        private sealed class MadeAdapter : TextAdapter
        {
            protected override void BuildScreenDefinitions() =>
                ScreenDefinitions["Made"] = new TextScreenDefinition(3, 20, "Made", false, false, true);
            protected override NativeSession CreateSession() => new MadeSession(ScreenDefinition);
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

        [Fact]
        public void ScreenMatchedByItsRegionRuleReadsAndWritesItsRegionAndStopsMatchingOnAnotherScreen()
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
        public void PartialScreenStandsAtTheRowItsRuleMatchesAndLeavesWhenNoRowMatches()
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

        [Fact]
        public void RegionRuleRefusesTargetsOtherThanTextAndDoesNotMatchPastTheScreenEnd()
        {
            var native = Show(Rows("LOGON", "USER: JOE", "PASS:"));
            var rule = Rule(45, 20, "PASS");
            Sited(new Screen()).MatchRules.Add(rule);

            Assert.Throws<BaseApplicationException>(() => rule.IsMatch(new Mock<ITarget>().Object));
            Assert.False(rule.IsMatch(Adapter.CreateTextTarget(native, 0, null)));
            Assert.True(Rule(41, 4, "PASS").IsMatch(Adapter.CreateTextTarget(native, 0, null)));
        }
    }
}
