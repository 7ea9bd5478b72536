/*
 * A WPF window, registered through the Service attribute as a Personal service for World
 * containers, whose code-behind only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Container.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for CreateInterfaceMemberWindow.xaml
    /// </summary>
    [Service(typeof(CreateInterfaceMemberWindow), ServiceType.Personal, SupportedContainers.World)]
    public partial class CreateInterfaceMemberWindow : TorrovioWindow
    {
        public CreateInterfaceMemberWindow()
        {
            // Builds the controls declared in the XAML; without this call the window shows no
            // content.
            InitializeComponent();
        }
    }
}
