/*
 * TorrovioWindow subclass marked as a TorrovioStudio presentation service; the constructor only
 * loads the XAML markup that defines the window's content and behaviour.
 */
#pragma warning disable CS0101

namespace Torrovio.Toolbox.UI.Windows
{
    using Torrovio.Core.UI.Controls;
    using Torrovio.RaltaRix;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ManageToolboxWindow.xaml
    /// </summary>
    [Service(typeof(ManageToolboxWindow), ServiceType.Presentation, SupportedContainers.TorrovioStudio)]
    public partial class ManageToolboxWindow : TorrovioWindow
    {
        public ManageToolboxWindow()
        {
            this.InitializeComponent();
        }
    }
}
