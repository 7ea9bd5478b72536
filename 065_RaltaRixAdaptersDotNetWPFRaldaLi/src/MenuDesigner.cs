using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.Menu"/> targets: a menu bar whose items are added
    /// from the menu item editor, as for any virtual menu bar.
    /// </summary>
    public class MenuDesigner : VirtualMenuBarDesigner
    {
    }
}
