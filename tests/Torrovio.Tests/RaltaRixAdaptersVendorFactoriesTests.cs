using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Facets;
using RaltaRix.Adapters.FarpointOCX;
using RaltaRix.Adapters.TclTk;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.MatchRules;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersVendorFactoriesTests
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
        public void FacetsFarpointAndTclTkFactoriesAreCreatedFromTheirRegistrationAndTakeTheirModulesOnly()
        {
            Assert.True(Takes(typeof(FacetsCerlCtlTargetFactory), "CerlCtl32.dll"));
            Assert.False(Takes(typeof(FacetsCerlCtlTargetFactory), "mycerlctl.dll"));
            Assert.True(Takes(typeof(FacetsCerlDlgTargetFactory), "CERLDLG0.DLL"));
            Assert.True(Takes(typeof(Farpoint30Factory), "spr32x30.ocx"));
            Assert.False(Takes(typeof(Farpoint30Factory), "ss32x25.ocx"));
            Assert.True(Takes(typeof(Farpoint70Factory), "FPSPR70.OCX"));
            Assert.True(Takes(typeof(TclTkTargetFactory), "tk86t.dll"));
            Assert.False(Takes(typeof(TclTkTargetFactory), "tcl86t.dll"));
        }
    }
}
