using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// A combo box whose translator also offers IVirtualListControlEx: its count, items and selected item are
    /// read through that interface, as VirtualListBoxEx does for a list box.
    /// </summary>
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualComboBoxDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualComboBoxEx : VirtualComboBox, IListControlExTarget
    {
        protected IVirtualListControlEx mVirtualComboBoxEx;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            base.Initialize(uri, virtualControls, container);

            foreach (object virtualControl in virtualControls)
            {
                mVirtualComboBoxEx = virtualControl as IVirtualListControlEx;

                if (mVirtualComboBoxEx != null)
                {
                    break;
                }
            }

            if (mVirtualComboBoxEx == null)
            {
                throw new Exception("IVirtualListControlEx Not Found");
            }
        }

        public override int Count
        {
            get { return CountEx(mVirtualComboBoxEx); }
        }

        public override string[] Items
        {
            get { return ItemsEx(mVirtualComboBoxEx); }
        }

        public string SelectedItem
        {
            get { return GetSelectedItemEx(mVirtualComboBoxEx); }
            set { SetSelectedItemEx(mVirtualComboBoxEx, value); }
        }
    }
}
