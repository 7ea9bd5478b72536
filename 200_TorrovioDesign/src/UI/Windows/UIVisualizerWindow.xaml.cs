using Torrovio.Core.UI.Controls;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Shows a value through its UI visualizer (see <see cref="UIVisualizerViewModel"/>).
    /// </summary>
    [Service(typeof(UIVisualizerWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class UIVisualizerWindow : TorrovioWindow
    {
        public UIVisualizerWindow(UIVisualizerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
