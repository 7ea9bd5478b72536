using Torrovio.Core.UI.Controls;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Adds and removes the references of the project (see <see cref="ManageReferencesViewModel"/>).
    /// </summary>
    [Service(typeof(ManageReferencesWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class ManageReferencesWindow : TorrovioWindow
    {
        public ManageReferencesWindow(ManageReferencesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
