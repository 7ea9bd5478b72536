using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Xunit;
using PB = RaltaRix.Adapters.PowerBuilder;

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

            Check(typeof(PB.ButtonTarget), typeof(PB.Design.PowerBuilderButtonDesigner), typeof(global::RaltaRix.Adapters.DataGrid.Button));
            Check(typeof(PB.ToolBarItemTarget), typeof(PB.Design.ToolBarItemTargetDesigner), typeof(PB.ToolBarItemControl));
            Check(typeof(global::RaltaRix.Adapters.SAP.Targets.SapButtonTarget), typeof(global::RaltaRix.Adapters.SAP.Design.SapButtonDesigner), typeof(global::RaltaRix.Adapters.SAP.Controls.SapButton));
            Check(typeof(global::RaltaRix.Adapters.Siebel.SiebelCommon.SiebelNavElement), typeof(global::RaltaRix.Adapters.Siebel.Design.SiebelNavElementDesigner), typeof(global::RaltaRix.Adapters.Siebel.SiebelNavControl));
            Check(typeof(global::RaltaRix.Adapters.Facets.Targets.FmtTextTarget), typeof(global::RaltaRix.Adapters.Facets.Design.FmtTextDesigner), typeof(global::RaltaRix.Adapters.Controls.Grid));
            Check(typeof(global::RaltaRix.Adapters.FarpointOCX.FarpointSpread25Target), typeof(global::RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread25Designer), typeof(global::RaltaRix.Adapters.FarpointOCX.Controls.FarPointSpread25));
            Check(typeof(global::RaltaRix.Adapters.TclTk.Targets.TkCanvasTarget), typeof(global::RaltaRix.Adapters.TclTk.Design.TkCanvasDesigner), typeof(global::RaltaRix.Adapters.TclTk.Controls.TkCanvas));
            Check(typeof(global::RaltaRix.Adapters.QuickBooks.Targets.MauiFormTaget), typeof(global::RaltaRix.Adapters.QuickBooks.Design.MauiFormDesigner), typeof(global::RaltaRix.Adapters.Controls.GroupBox));
            Check(typeof(global::RaltaRix.Adapters.Crescent.Targets.SitxEditTarget), typeof(global::RaltaRix.Adapters.Crescent.Design.SitxEditDesigner), typeof(global::RaltaRix.Adapters.Controls.TextBox));
            Check(typeof(global::RaltaRix.Adapters.Java.Targets.LinkLabelTarget), typeof(global::RaltaRix.Adapters.Java.Design.LinkLabelDesigner), typeof(global::RaltaRix.Adapters.Java.Controls.LinkLabel));
            Check(typeof(global::RaltaRix.Adapters.InfragisticsOCX.UltraGridTarget), typeof(global::RaltaRix.Adapters.InfragisticsOCX.Design.UltraGridDesigner), typeof(global::RaltaRix.Adapters.InfragisticsOCX.UltraGridControl));

            // A PowerBuilder data window child is matched by its name; one without a name gets no rule.
            var host = new Mock<IDesignerHost>();
            host.Setup(h => h.CreateComponent(It.IsAny<Type>())).Returns((Type type) => (IComponent)Activator.CreateInstance(type));
            services.AddService(typeof(IDesignerHost), host.Object);
            var control = new Mock<IMatchControl>();
            var rules = new MatchRuleList(control.Object);
            control.Setup(c => c.MatchRules).Returns(rules);
            control.Setup(c => c.IsMatch(It.IsAny<ITarget>())).Returns(true);
            ITarget Child(string name)
            {
                // a data window child as its data window's translator (in the PowerBuilder program, absent here) reports it
                var translator = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualControl>();
                translator.Setup(t => t.GetName(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny)).Returns(name);
                var child = (PB.ButtonTarget)container.CreateTarget(typeof(PB.ButtonTarget));
                child.Initialize(new global::Torrovio.Remoting.IpcUri(1, 2, 3), new object[] { translator.Object }, new Mock<global::RaltaRix.Adapters.Virtual.IVirtualControlContainer>().Object);
                return child;
            }
            ITarget named = Child("cb_ok"), unnamed = Child(" ");

            Assert.False(container.GetDesigner(unnamed).CreateControlMatchRules(control.Object, null, MatchRuleOption.CreateTorrovioId));
            Assert.True(container.GetDesigner(named).CreateControlMatchRules(control.Object, null, MatchRuleOption.CreateTorrovioId));
            Assert.Equal("cb_ok", Assert.IsType<PB.MatchRules.DataGridChildNameMatchRule>(Assert.Single(rules)).ControlName);
        }
    }
}
