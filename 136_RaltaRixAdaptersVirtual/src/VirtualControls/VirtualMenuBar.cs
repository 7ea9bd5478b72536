using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Recording.NativeMethods;
using RaltaRix.Adapters.Recording.Tracing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Targets.Pointers;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

using static RaltaRix.Adapters.Windows.WindowMethods;
namespace RaltaRix.Adapters.Virtual.VirtualControls
{
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.MenuStrip))]
    public class VirtualMenuBar : MatchControl
    {
    }
}
