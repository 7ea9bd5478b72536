/*
 * Backs a WPF window whose constructor only builds the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Runtime.UI.Windows
{
    /// <summary>
    /// Interaction logic for RuntimeWindow.xaml
    /// </summary>
    public partial class RuntimeWindow : Window
    {
        public RuntimeWindow()
        {
            // Named XAML elements stay null until this call loads the markup.
            InitializeComponent();
        }
    }
}
