using Torrovio.Core.UI.Controls;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Edits a copy of an object in a property grid; OK gives the edited copy back (see <see cref="PropertyGridEditorViewModel"/>).
    /// </summary>
    [Service(typeof(PropertyGridEditorWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class PropertyGridEditorWindow : TorrovioWindow
    {
        public PropertyGridEditorWindow(PropertyGridEditorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
