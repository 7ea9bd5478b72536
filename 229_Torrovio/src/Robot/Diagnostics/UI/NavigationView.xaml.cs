using System.Windows;
using System.Windows.Controls;
using Torrovio.Diagnostics.Common;
using System.Windows.Media.Animation;
using Torrovio.Robot.Diagnostics.Navigation;


namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl
    {
        public NavigationView()
        {
            InitializeComponent();
        }
    }
}
