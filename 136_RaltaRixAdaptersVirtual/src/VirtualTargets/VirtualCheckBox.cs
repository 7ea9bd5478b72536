using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a CheckBox on a Virtual Win32 window.
    ///</summary>
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualCheckBoxDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualCheckBox : VirtualCheckControl,
        ICheckBoxTarget
    {
    }
}
