using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.Visual"/> targets: a panel, designed as any
    /// virtual panel (which may be turned into a logical grid).
    /// </summary>
    public class VisualDesigner : VirtualPanelDesigner
    {
    }
}
