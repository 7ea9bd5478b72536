using System.Windows.Controls;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// Base of the product's user controls.
    /// </summary>
    public class TorrovioUserControl : System.Windows.Controls.UserControl
    {
    }
}
