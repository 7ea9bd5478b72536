using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.PowerBuilder;
using RaltaRix.Adapters.PowerBuilder.MatchRules;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.MatchRules;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersPowerBuilderTests
    {
        private class WindowClasses : PowerBuilderFactory
        {
            public static Type TargetTypeFor(string className) => GetPowerBuilderType(className);
        }

        private static IWindowsModule Module(string name)
        {
            var module = new Mock<IWindowsModule>();
            module.Setup(m => m.Name).Returns(name);
            return module.Object;
        }

        [Fact]
        public void FactoryIsCreatedFromItsRegistrationAndTakesThePowerBuilderRuntimesOnly()
        {
            var data = new TargetFactoryConfigurationData(typeof(PowerBuilderFactory));
            Assert.Equal("PowerBuilder Factory", data.Description);
            var factory = (ITargetFactory)Activator.CreateInstance(Type.GetType(data.Type, true));
            Assert.IsType<PowerBuilderFactory>(factory);

            var rule = new ModuleNameMatchRule { Control = (IMatchControl)factory };
            rule.Initialize(null, Module("pbvm190.dll"), data);
            Assert.True(rule.IsMatch(Module("PBVM190.DLL")));
            Assert.True(rule.IsMatch(Module("pbvm.dll")));
            Assert.False(rule.IsMatch(Module("pbvm999.dll")));
            Assert.False(rule.IsMatch(Module("notepad.exe")));

            Assert.Equal(typeof(PowerBuilderDataWindow), WindowClasses.TargetTypeFor("pbdw190"));
            Assert.Equal(typeof(PowerBuilderDataWindow), WindowClasses.TargetTypeFor("PBDW"));
            Assert.Equal(typeof(PowerBuilderToolBarTarget), WindowClasses.TargetTypeFor("FNFIXEDBAR12"));
            Assert.Equal(typeof(PowerBuilderTabControlTarget), WindowClasses.TargetTypeFor("pbtabcontrol32_100"));
            Assert.Null(WindowClasses.TargetTypeFor("pbdw190x"));
            Assert.Null(WindowClasses.TargetTypeFor("Edit"));
        }

        private static IToolBarItemTarget Item(int group, int menu, string text)
        {
            var item = new Mock<IToolBarItemTarget>();
            item.Setup(i => i.GroupId).Returns(group);
            item.Setup(i => i.MenuId).Returns(menu);
            item.Setup(i => i.Text).Returns(text);
            return item.Object;
        }

        [Fact]
        public void ToolBarItemRulesTakeGroupMenuAndTextFromTheItemTheyWereMadeFor()
        {
            IToolBarItemTarget save = Item(3, 41, "Save");
            var group = new PowerBuilderToolBarItemGroupIdMatchRule();
            var menu = new PowerBuilderToolBarItemMenuIdMatchRule();
            var text = new PowerBuilderToolBarItemTextMatchRule();
            group.Initialize(null, save);
            menu.Initialize(null, save);
            text.Initialize(null, save);

            Assert.Equal(3, group.GroupId);
            Assert.Equal(41, menu.MenuId);
            Assert.True(group.IsMatch(Item(3, 7, "Print")) && menu.IsMatch(Item(9, 41, "Print")) && text.IsMatch(Item(9, 7, "Save")));
            Assert.False(group.IsMatch(Item(4, 41, "Save")));
            Assert.False(menu.IsMatch(Item(3, 42, "Save")));
            Assert.False(text.IsMatch(Item(3, 41, "save")));
        }

        [Fact]
        public void DataWindowGivesEachCellClickOnceToEachHandlerAndKeepsTheOneLeft()
        {
            var grid = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualDataGrid>();
            var window = new PowerBuilderDataWindow();
            typeof(PowerBuilderDataWindow).GetField("mVirtualDataGrid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(window, grid.Object);
            int first = 0, second = 0;
            global::RaltaRix.Adapters.Targets.DataGridTargetEventHandler one = (s, e) => first++;
            window.CellClicked += one;
            window.CellClicked += (s, e) => second++;

            grid.Raise(g => g.CellClicked += null, 1, 2, "Name", "Ann");
            Assert.Equal((1, 1), (first, second));

            window.CellClicked -= one;
            grid.Raise(g => g.CellClicked += null, 1, 2, "Name", "Ann");
            Assert.Equal((1, 2), (first, second));
        }

        [Fact]
        public void DataWindowRuleMatchesTheControlNameExactlyAndLeavesOtherTargets()
        {
            var window = new Mock<ITarget>();
            window.As<IProvideVBControlName>().Setup(t => t.VBControlName).Returns("dw_orders");
            var other = new Mock<ITarget>();
            other.As<IProvideVBControlName>().Setup(t => t.VBControlName).Returns("DW_ORDERS");
            var rule = new PowerBuilderDataGridMatchRule { Control = new Mock<IMatchControl>().Object };

            rule.Initialize(null, window.Object);
            Assert.Equal("dw_orders", rule.VBControlName);
            Assert.True(rule.IsMatch(window.Object));
            Assert.False(rule.IsMatch(other.Object));
            Assert.False(rule.IsMatch(new Mock<ITarget>().Object));
        }
    }
}
