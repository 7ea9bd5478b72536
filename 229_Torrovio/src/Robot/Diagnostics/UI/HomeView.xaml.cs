/*
 * Code-behind that relays filter text edits in the home view to the bound view model's command.
 */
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

        /// <summary>
        /// Sends null as the command parameter, and does nothing if DataContext is not a
        /// HomeViewModel or has no command.
        /// </summary>
        private void ViewFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as ViewModels.HomeViewModel)?.TextChangedCommand?.Execute(null);
        }

    }
}
