using Torrovio.Core.UI.Controls;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Asks the user for one text value (see <see cref="TextInputWindowViewModel"/>).
    /// </summary>
    [Service(typeof(TextInputWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class TextInputWindow : TorrovioWindow
    {
        public TextInputWindow(TextInputWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
