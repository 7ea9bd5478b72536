using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Tabs;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Virtual.Design.Tabs
{
    /// <summary>
    /// The VIRTUAL CONTROLS tab of the adapter designer: lists the virtual controls of the adapter's container.
    /// </summary>
    [ToolboxItem(false)]
    public class VirtualControlsTab : UserControl, IAdapterDesignerControlTab
    {
        private readonly ListView mList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public VirtualControlsTab()
        {
            mList.Columns.Add("Name", 200);
            mList.Columns.Add("Type", 200);
            Controls.Add(mList);
        }

        public virtual string GetTabText(IAdapter adapter) => TabConsts.VIRTUAL_CONTROLS_TAB;

        /// <summary>Whether the tab lists a component of the container.</summary>
        protected virtual bool Lists(IComponent component) => component is VirtualControl;

        public void Initialize(IAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            mList.Items.Clear();
            var container = ((IComponent)adapter).Site?.Container;
            if (container == null)
            {
                return;
            }

            foreach (IComponent component in container.Components)
            {
                if (Lists(component))
                {
                    mList.Items.Add(new ListViewItem(new[] { component.Site?.Name, component.GetType().Name }));
                }
            }
        }
    }
}
