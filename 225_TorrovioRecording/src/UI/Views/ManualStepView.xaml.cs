using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Recording.ViewModels;

namespace Torrovio.Recording.UI.Views
{
    /// <summary>
    /// Adds or edits a step the user writes by hand, on a control of the recorded applications (see <see cref="ManualStepViewModel"/>).
    /// </summary>
    [Service(typeof(ManualStepView), ServiceType.View, SupportedContainers.Recording)]
    public partial class ManualStepView : TorrovioWindow
    {
        public ManualStepView(ManualStepViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void Action_SelectionChanged(object sender, SelectionChangedEventArgs e) => StepView.Run((DataContext as StepViewModel)?.ShowActionCommand, e);

        private void ValueSource_SelectionChanged(object sender, SelectionChangedEventArgs e) => StepView.Run((DataContext as StepViewModel)?.ShowValueSourceCommand, e);

        private void ValueTarget_SelectionChanged(object sender, SelectionChangedEventArgs e) => StepView.Run((DataContext as StepViewModel)?.ShowValueTargetCommand, e);
    }
}
