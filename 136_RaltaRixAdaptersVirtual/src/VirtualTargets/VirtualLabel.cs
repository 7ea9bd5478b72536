using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a label on a Virtual Win32 window; its members are those of VirtualControl.
    ///</summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Label))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualLabelDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualLabel : VirtualControl, ILabelTarget
    {
    }
}
