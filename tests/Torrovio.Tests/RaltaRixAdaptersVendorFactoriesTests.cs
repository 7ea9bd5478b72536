using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.ActBar2;
using RaltaRix.Adapters.Facets;
using RaltaRix.Adapters.FarpointOCX;
using RaltaRix.Adapters.FlexCell;
using RaltaRix.Adapters.InfragisticsOCX;
using RaltaRix.Adapters.MhTab;
using RaltaRix.Adapters.SELDENOR;
using RaltaRix.Adapters.TclTk;
using RaltaRix.Adapters.TeamCenterMockup;
using RaltaRix.Adapters.TeamCenterMockup.VPProcessTree.Targets;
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
        public void VendorFactoriesAreCreatedFromTheirRegistrationAndTakeTheirModulesOnly()
        {
            Assert.True(Takes(typeof(FacetsCerlCtlTargetFactory), "CerlCtl32.dll"));
            Assert.False(Takes(typeof(FacetsCerlCtlTargetFactory), "mycerlctl.dll"));
            Assert.True(Takes(typeof(FacetsCerlDlgTargetFactory), "CERLDLG0.DLL"));
            Assert.True(Takes(typeof(Farpoint30Factory), "spr32x30.ocx"));
            Assert.False(Takes(typeof(Farpoint30Factory), "ss32x25.ocx"));
            Assert.True(Takes(typeof(Farpoint70Factory), "FPSPR70.OCX"));
            Assert.True(Takes(typeof(TclTkTargetFactory), "tk86t.dll"));
            Assert.False(Takes(typeof(TclTkTargetFactory), "tcl86t.dll"));
            Assert.True(Takes(typeof(UltraGridFactory), "IGUltraGrid20.ocx"));
            Assert.True(Takes(typeof(HPTreeTargetFactory), "HPTree.dll"));
            Assert.True(Takes(typeof(VPProcessTreeCtrlTargetFactory), "VPProcessDef.dll") && Takes(typeof(VPProcessTreeCtrlTargetFactory), "vpproc2.dll"));
            Assert.False(Takes(typeof(VPProcessTreeCtrlTargetFactory), "HPTree.dll"));
            Assert.True(Takes(typeof(MhTabTargetFactory), "mhtab.ocx"));
            Assert.True(Takes(typeof(SELDENORAppManTargetFactory), "AppMan.exe") && Takes(typeof(SELDENOROpsManClientTargetFactory), "OpsMan.exe"));
            Assert.True(Takes(typeof(CRIFDFileManClientTargetFactory), "DFileMan.exe"));
            Assert.False(Takes(typeof(CRIFDFileManClientTargetFactory), "AppMan.exe"));
            Assert.True(Takes(typeof(ActiveBar2TargetFactory), "ActBar2.ocx"));
            Assert.True(Takes(typeof(FlexCellFactory), "uocx.dll"));
        }

        private static IWindow Window(string className, WindowType type = WindowType.Child)
        {
            var window = new Mock<IWindow>();
            window.Setup(w => w.WindowClassName).Returns(className);
            window.Setup(w => w.RealWindowClassName).Returns(className);
            window.Setup(w => w.WindowType).Returns(type);
            return window.Object;
        }

        // Each factory leaves to others, before asking the control's translator anything, the windows that are not its control's.
        [Fact]
        public void VendorFactoriesLeaveWindowsThatAreNotTheirControlsToOthers()
        {
            Assert.Null(new HPTreeTargetFactory().CreateTarget(typeof(IWindow), Window("SysTreeView32")));
            Assert.Null(new VPProcessTreeCtrlTargetFactory().CreateTarget(typeof(IWindow), Window("HPTreeView")));
            Assert.Null(new MhTabTargetFactory().CreateTarget(typeof(IWindow), Window("MhTab", WindowType.Form)));
            Assert.Null(new SELDENORAppManTargetFactory().CreateTarget(typeof(IWindow), Window("AfxWnd140")));
            Assert.Null(new CRIFDFileManClientTargetFactory().CreateTarget(typeof(ITarget), Window("AfxWnd120")));
            Assert.Null(new FlexCellFactory().CreateTarget(typeof(IWindow), Window("UOcxWidget2")));
            Assert.Null(new UltraGridFactory().CreateTarget(typeof(ITarget), Window("UltraGrid")));
            Assert.Null(new ActiveBar2TargetFactory().CreateTarget(typeof(ITarget), Window("ABSDynaBarCls")));
        }

        // An assigned selection replaces the one before: what it leaves out is deselected, what it keeps is left as it is.
        [Fact]
        public void RendabexListsTakeAnAssignedSelectionInPlaceOfTheOldOne()
        {
            void Check(global::RaltaRix.Adapters.Targets.IListBoxTarget list)
            {
                var box = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualListBox>();
                box.Setup(b => b.GetSelectedIndices(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny)).Returns(new[] { 0, 2 });
                list.GetType().GetField("mVirtualListBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(list, box.Object);

                list.SelectedIndices = new[] { 2, 3 };
                box.Verify(b => b.SetSelected(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny, 0, false), Times.Once());
                box.Verify(b => b.SetSelected(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny, 2, false), Times.Never());
                box.Verify(b => b.SetSelected(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny, 3, true), Times.Once());
            }
            Check(new global::RaltaRix.Adapters.RENDABEX.Targets.RENDABEXListCtrlTarget());
            Check(new global::RaltaRix.Adapters.RENDABEX.Targets.RENDABEXCommonListCtrlTarget());
        }
    }
}
