using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// The studio's separator line between the parts of a control.
    /// </summary>
    public class TorrovioSeparator : Separator
    {
    }
}
