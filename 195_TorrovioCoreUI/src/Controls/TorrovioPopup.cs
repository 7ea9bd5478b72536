using System.Windows.Controls.Primitives;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// The popup of the product's control templates.
    /// </summary>
    public class TorrovioPopup : Popup
    {
    }
}
