/*
 * Gives a visual target a settable bounds rectangle of the System.Drawing Rectangle type.
 */
using System.Drawing;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IVisualTarget
    {
        Rectangle WPFUnitBounds { get; set; }
    }
}
