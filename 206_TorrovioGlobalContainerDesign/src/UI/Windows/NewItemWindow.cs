/*
 * Code-behind for a Torrovio window registered as a Studio service; its visible content comes from
 * its XAML markup.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.GlobalContainer.Design.UI.Windows
{
    /// <summary>
    ///  This Window enables the user to create a new item
    /// </summary>
    [Service(typeof(NewItemWindow), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    public partial class NewItemWindow : TorrovioWindow
    {
        public NewItemWindow()
        {
            // Loads the window's XAML-defined content.
            InitializeComponent();
        }
    }
}
