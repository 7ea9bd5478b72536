using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a group box on a Virtual Win32 window; its members are those of VirtualControl.
    ///</summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.GroupBox))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualGroupBoxDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualGroupBox : VirtualControl, IGroupBoxTarget
    {
    }
}
