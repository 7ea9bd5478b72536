using System.ComponentModel;
using Torrovio.Core.UI.Controls;
using Torrovio.Options.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Options.UI.Windows
{
    /// <summary>
    /// The dialog that edits the custom values of a violation type; it closes when its view model asks to.
    /// </summary>
    [Service(typeof(ViolationTypeFieldEditorWindow))]
    public partial class ViolationTypeFieldEditorWindow : TorrovioWindow
    {
        public ViolationTypeFieldEditorWindow(ViolationTypeFieldEditorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViolationTypeFieldEditorViewModel.CloseWindow) && ((ViolationTypeFieldEditorViewModel)sender).CloseWindow)
            {
                ((ViolationTypeFieldEditorViewModel)sender).PropertyChanged -= OnViewModelPropertyChanged;
                Close();
            }
        }
    }
}
