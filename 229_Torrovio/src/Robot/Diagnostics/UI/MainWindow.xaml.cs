/*
 * Code-behind for the main window, which only loads its content from the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;



namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
