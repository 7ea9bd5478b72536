using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Recording.ViewModels;

namespace Torrovio.Recording.UI.Views
{
    /// <summary>
    /// Adds an input or output parameter to the recorded automation (see <see cref="ParameterViewModel"/>).
    /// </summary>
    [Service(typeof(ParameterView), ServiceType.View, SupportedContainers.Recording)]
    public partial class ParameterView : TorrovioWindow
    {
        public ParameterView(ParameterViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
