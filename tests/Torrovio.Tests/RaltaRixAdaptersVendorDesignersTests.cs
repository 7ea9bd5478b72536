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
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.CheckBox), typeof(global::RaltaRix.Adapters.Windows.Design.CheckBoxDesigner), typeof(global::RaltaRix.Adapters.Controls.CheckBox));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.ComboBox), typeof(global::RaltaRix.Adapters.Windows.Design.ComboBoxDesigner), typeof(global::RaltaRix.Adapters.Controls.ComboBox));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.ContextMenuItem), typeof(global::RaltaRix.Adapters.Windows.Design.ContextMenuItemDesigner), typeof(global::RaltaRix.Adapters.Controls.ContextMenuItem));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.ControlRegion), typeof(global::RaltaRix.Adapters.Windows.Design.ControlRegionDesigner), typeof(global::RaltaRix.Adapters.Windows.Controls.ControlRegion));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.DateTimePicker), typeof(global::RaltaRix.Adapters.Windows.Design.DateTimePickerDesigner), typeof(global::RaltaRix.Adapters.Controls.DateTimePicker));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.TabStrip), typeof(global::RaltaRix.Adapters.Windows.Design.TabStripDesigner), typeof(global::RaltaRix.Adapters.Controls.TabStrip));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.TextBox), typeof(global::RaltaRix.Adapters.Windows.Design.TextBoxDesigner), typeof(global::RaltaRix.Adapters.Controls.TextBox));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.RichTextBox), typeof(global::RaltaRix.Adapters.Windows.Design.RichEditDesigner), typeof(global::RaltaRix.Adapters.Controls.RichTextBox));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.ToolBar), typeof(global::RaltaRix.Adapters.Windows.Design.ToolBarDesigner), typeof(global::RaltaRix.Adapters.Controls.ToolBar));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.Dialog), typeof(global::RaltaRix.Adapters.Windows.Design.DialogDesigner), typeof(global::RaltaRix.Adapters.Controls.Form));
            Check(typeof(global::RaltaRix.Adapters.Windows.Targets.ToolBarButton), typeof(global::RaltaRix.Adapters.Windows.Design.ToolBarButtonDesigner), typeof(global::RaltaRix.Adapters.Controls.ToolBarButton));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WindowsForms.LinkLabel), typeof(global::RaltaRix.Adapters.DotNet.WindowsForms.Design.LinkLabelDesigner), typeof(global::RaltaRix.Adapters.DotNet.WindowsForms.Controls.LinkLabel));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WindowsForms.MenuStrip), typeof(global::RaltaRix.Adapters.DotNet.WindowsForms.Design.MenuStripDesigner), typeof(global::RaltaRix.Adapters.Virtual.VirtualControls.VirtualMenuBar));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.DataGrid), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.DataGridDesigner), typeof(global::RaltaRix.Adapters.DotNet.WPF.Controls.WPFGrid));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.TextBlock), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.LabelDesigner), typeof(global::RaltaRix.Adapters.Controls.Label));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.Menu), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.MenuDesigner), typeof(global::RaltaRix.Adapters.Virtual.VirtualControls.VirtualMenuBar));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.RadioButton), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.RadioButtonDesigner), typeof(global::RaltaRix.Adapters.Controls.RadioButton));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.RichTextBox), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.RichTextBoxDesigner), typeof(global::RaltaRix.Adapters.Controls.RichTextBox));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.TabControl), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.TabControlDesigner), typeof(global::RaltaRix.Adapters.Controls.TabStrip));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.TextBox), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.TextBoxDesigner), typeof(global::RaltaRix.Adapters.Controls.TextBox));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.ToolBar), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.ToolBarDesigner), typeof(global::RaltaRix.Adapters.Controls.ToolBar));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.TreeView), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.TreeViewDesigner), typeof(global::RaltaRix.Adapters.DotNet.WPF.Controls.WPFTreeView));
            Check(typeof(global::RaltaRix.Adapters.DotNet.WPF.Visual), typeof(global::RaltaRix.Adapters.DotNet.WPF.Design.VisualDesigner), typeof(global::RaltaRix.Adapters.Controls.Panel));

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
