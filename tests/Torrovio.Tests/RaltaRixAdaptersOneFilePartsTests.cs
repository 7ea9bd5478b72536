using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Garvidor;
using RaltaRix.Adapters.QuickBooks;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.MatchRules;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersOneFilePartsTests
    {
        private static bool Takes(Type factoryType, string moduleName)
        {
            var data = new TargetFactoryConfigurationData(factoryType);
            var factory = (IMatchControl)Activator.CreateInstance(Type.GetType(data.Type, true));
            Assert.IsType(factoryType, factory);
            var module = new Mock<IWindowsModule>();
            module.Setup(m => m.Name).Returns(moduleName);
            var rule = new ModuleNameMatchRule { Control = factory };
            rule.Initialize(null, module.Object, data);
            return rule.IsMatch(module.Object);
        }

        [Fact]
        public void GarvidorAndQuickBooksFactoriesAreCreatedFromTheirRegistrationAndTakeTheirModulesOnly()
        {
            Assert.True(Takes(typeof(DamagePageFactory), "DamagePage.ocx"));
            Assert.False(Takes(typeof(DamagePageFactory), "qbform32.dll"));
            Assert.True(Takes(typeof(QuickBooksTargetFactory), "qbform32.dll"));
            Assert.False(Takes(typeof(QuickBooksTargetFactory), "DamagePage.ocx"));
        }

        [Fact]
        public void DamagePageFactoryLeavesWindowsThatAreNoGridListChildToOthers()
        {
            var factory = new DamagePageFactory();
            var form = new Mock<IWindow>();
            form.Setup(w => w.WindowType).Returns(WindowType.Form);
            form.Setup(w => w.WindowClassName).Returns("GridList");
            var edit = new Mock<IWindow>();
            edit.Setup(w => w.WindowType).Returns(WindowType.Child);
            edit.Setup(w => w.WindowClassName).Returns("Edit");

            Assert.Null(factory.CreateTarget(typeof(IWindow), form.Object));
            Assert.Null(factory.CreateTarget(typeof(IWindow), edit.Object));
            Assert.Null(factory.CreateTarget(typeof(ITarget), edit.Object));
        }

        private delegate string CellValue(ref global::RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column);

        [Fact]
        public void MauiTableAsksItsGridForACellByTheTablesOwnId()
        {
            var grid = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualGrid>();
            grid.Setup(g => g.GetCellValue(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny, 1, 2))
                .Returns(new CellValue((ref global::RaltaRix.Virtual.Interfaces.ObjectUri o, int row, int column) => o.Id == 42 ? "Ann" : "none"));
            var table = new global::RaltaRix.Adapters.QuickBooks.Targets.MauiTableTagTarget();
            table.Initialize(new global::Torrovio.Remoting.IpcUri(1, 2, 42), new object[] { grid.Object }, new Mock<global::RaltaRix.Adapters.Virtual.IVirtualControlContainer>().Object);

            Assert.Equal("Ann", table.GetCellValue(1, 2));
        }
    }
}
