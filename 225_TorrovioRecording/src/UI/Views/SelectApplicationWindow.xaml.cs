using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Recording.ViewModels;

namespace Torrovio.Recording.UI.Views
{
    /// <summary>
    /// Asks which of the automation's applications to record on (see <see cref="SelectApplicationViewModel"/>).
    /// </summary>
    [Service(typeof(SelectApplicationWindow), ServiceType.View, SupportedContainers.Recording)]
    public partial class SelectApplicationWindow : TorrovioWindow
    {
        public SelectApplicationWindow(SelectApplicationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
