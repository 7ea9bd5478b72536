using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// The text box the quick add window searches its palette and toolbox with.
    /// </summary>
    public class TorrovioSearchBox : TextBox
    {
    }
}
