using System.ComponentModel;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Tabs;
using RaltaRix.Adapters.Virtual.Design.Tabs;
using RaltaRix.Adapters.Web.WebBase.Controls;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
    /// <summary>
    /// The WEB CONTROLS tab of the browser's adapter designer: lists the web controls (pages and elements) of the
    /// adapter's container.
    /// </summary>
    [ToolboxItem(false)]
    public class WebControlsTab : VirtualControlsTab
    {
        public override string GetTabText(IAdapter adapter) => TabConsts.WEB_CONTROLS_TAB;

        protected override bool Lists(IComponent component) => component is WebControl || component is WebPage;
    }
}
