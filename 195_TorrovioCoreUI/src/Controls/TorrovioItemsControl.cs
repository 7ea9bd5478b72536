using System.Windows.Controls;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// The items control of the product's control templates.
    /// </summary>
    public class TorrovioItemsControl : ItemsControl
    {
    }
}
