using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a button on a Virtual Win32 window; its members are those of VirtualControl.
    ///</summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Button))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualButtonDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualButton : VirtualControl, IButtonTarget
    {
    }
}
