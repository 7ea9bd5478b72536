using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// A combo box of a virtual (translated) control: the list members are those of VirtualListControl, and
    /// Count is read from the remote IVirtualComboBox.
    /// </summary>
    [ToolboxBitmap(typeof(ComboBox))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualComboBoxDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualComboBox : VirtualListControl, IComboBoxTarget
    {
        private IVirtualComboBox mVirtualComboBox;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualComboBox = (IVirtualComboBox)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        [Description("Gets the number of items in the combo box.")]
        public virtual int Count
        {
            get { return mVirtualComboBox.GetCount(ref mObjectId); }
        }
    }
}
