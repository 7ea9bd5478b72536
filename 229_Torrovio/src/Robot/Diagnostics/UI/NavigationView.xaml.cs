/*
 * Code-behind for the navigation control, which adds no logic beyond loading its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Diagnostics.Common;
using System.Windows.Media.Animation;


namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl
    {
        public NavigationView()
        {
            // This must run before any named XAML element is used, since it creates them.
            InitializeComponent();
        }
    }
}
