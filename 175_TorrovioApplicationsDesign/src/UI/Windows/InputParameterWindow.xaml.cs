/*
 * Code-behind for a WPF window that defines no members beyond a constructor, which loads the
 * window's XAML layout.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for InputParameterWindow.xaml
    /// </summary>
    [Service(typeof(InputParameterWindow),ServiceType.Prototype,SupportedContainers.Design)]
    public partial class InputParameterWindow : TorrovioWindow
    {
        /// <summary>
        /// Public and parameterless, so it can be created without arguments.
        /// </summary>
        public InputParameterWindow()
        {
            InitializeComponent();
        }
    }
}
