using System.Windows.Controls;


namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {

        public HomeView()
        {
            InitializeComponent();
        }

    }
}
