using System.Windows;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// Base of the product's windows.
    /// </summary>
    public class TorrovioWindow : System.Windows.Window
    {
    }
}
