using System.Drawing;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF visual of the remote application, served by the WPF translators; the WPF targets read and
    /// set its bounds in WPF units (96 DPI), relative to its nearest supported parent.
    /// </summary>
    public interface IWPFVisual : IVirtualControl
    {
        Rectangle GetWPFUnitsBounds(ref ObjectUri o);
        void SetWPFUnitsBounds(ref ObjectUri o, ref Rectangle value);
    }
}
