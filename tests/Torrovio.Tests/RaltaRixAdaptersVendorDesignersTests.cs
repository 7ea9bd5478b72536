using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersVendorDesignersTests
    {
        // The studio asks the design-time container for a target's designer; the target's Designer attribute names it.
        [Fact]
        public void DesignerContainerGivesEachVendorTargetItsFamilysDesignerAndTheControlItCreates()
        {
            var services = new ServiceContainer();
            var adapter = new Mock<IAdapter>();
            adapter.Setup(a => a.Site.DesignMode).Returns(true);
            adapter.Setup(a => a.Site.GetService(It.IsAny<Type>())).Returns((Type type) => services.GetService(type));
            services.AddService(typeof(IAdapter), adapter.Object);
            services.AddService(typeof(IDynamicTabController), new Mock<IDynamicTabController>().Object);
            var container = new TargetDesignerContainer(adapter.Object, services);
            services.AddService(typeof(ITargetContainer), container);
            services.AddService(typeof(ITargetDesignerContainer), container);
            void Check(Type target, Type designer, Type control)
            {
                ITargetDesigner found = container.GetDesigner(container.CreateTarget(target));
                Assert.IsType(designer, found);
                Assert.Equal(control, found.GetControlType());
            }

            Check(typeof(global::RaltaRix.Adapters.PowerBuilder.ButtonTarget), typeof(global::RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderButtonDesigner), typeof(global::RaltaRix.Adapters.DataGrid.Button));
            Check(typeof(global::RaltaRix.Adapters.PowerBuilder.ToolBarItemTarget), typeof(global::RaltaRix.Adapters.PowerBuilder.Design.ToolBarItemTargetDesigner), typeof(global::RaltaRix.Adapters.PowerBuilder.ToolBarItemControl));
            Check(typeof(global::RaltaRix.Adapters.SAP.Targets.SapButtonTarget), typeof(global::RaltaRix.Adapters.SAP.Design.SapButtonDesigner), typeof(global::RaltaRix.Adapters.SAP.Controls.SapButton));
            Check(typeof(global::RaltaRix.Adapters.Siebel.SiebelCommon.SiebelNavElement), typeof(global::RaltaRix.Adapters.Siebel.Design.SiebelNavElementDesigner), typeof(global::RaltaRix.Adapters.Siebel.SiebelNavControl));
            Check(typeof(global::RaltaRix.Adapters.Facets.Targets.FmtTextTarget), typeof(global::RaltaRix.Adapters.Facets.Design.FmtTextDesigner), typeof(global::RaltaRix.Adapters.Controls.Grid));
            Check(typeof(global::RaltaRix.Adapters.FarpointOCX.FarpointSpread25Target), typeof(global::RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread25Designer), typeof(global::RaltaRix.Adapters.FarpointOCX.Controls.FarPointSpread25));
            Check(typeof(global::RaltaRix.Adapters.TclTk.Targets.TkCanvasTarget), typeof(global::RaltaRix.Adapters.TclTk.Design.TkCanvasDesigner), typeof(global::RaltaRix.Adapters.TclTk.Controls.TkCanvas));
            Check(typeof(global::RaltaRix.Adapters.QuickBooks.Targets.MauiFormTaget), typeof(global::RaltaRix.Adapters.QuickBooks.Design.MauiFormDesigner), typeof(global::RaltaRix.Adapters.Controls.GroupBox));
            Check(typeof(global::RaltaRix.Adapters.Crescent.Targets.SitxEditTarget), typeof(global::RaltaRix.Adapters.Crescent.Design.SitxEditDesigner), typeof(global::RaltaRix.Adapters.Controls.TextBox));
            Check(typeof(global::RaltaRix.Adapters.Java.Targets.LinkLabelTarget), typeof(global::RaltaRix.Adapters.Java.Design.LinkLabelDesigner), typeof(global::RaltaRix.Adapters.Java.Controls.LinkLabel));
            Check(typeof(global::RaltaRix.Adapters.InfragisticsOCX.UltraGridTarget), typeof(global::RaltaRix.Adapters.InfragisticsOCX.Design.UltraGridDesigner), typeof(global::RaltaRix.Adapters.InfragisticsOCX.UltraGridControl));
        }
    }
}
