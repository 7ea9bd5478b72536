/*
 * Code-behind for the utility window, which does nothing beyond loading its XAML markup.
 */
using System.Windows;

namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for UtilityMainWindow.xaml
    /// </summary>
    public partial class UtilityMainWindow : Window
    {
        public UtilityMainWindow()
        {
            InitializeComponent();
        }
    }
}
