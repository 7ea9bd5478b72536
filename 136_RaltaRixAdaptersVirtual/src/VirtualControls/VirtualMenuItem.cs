using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Virtual.VirtualControls
{
    /// <summary>
    /// The control a project holds for a menu item of a virtual menu bar (VirtualMenuItemDesigner creates it);
    /// VirtualMenuBar hands it all its items to match against.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.ToolStripMenuItem))]
    public class VirtualMenuItem : MatchControl
    {
    }
}
