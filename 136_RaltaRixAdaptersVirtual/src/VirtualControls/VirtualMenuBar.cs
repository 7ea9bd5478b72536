/*
 * Declares the virtual menu bar control, which takes all its behaviour unchanged from MatchControl
 * and only sets a MenuStrip toolbox bitmap.
 */
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Virtual.VirtualControls
{
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.MenuStrip))]
    public class VirtualMenuBar : MatchControl
    {
    }
}
