using System.Windows.Controls;
using System.Windows.Input;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Recording.ViewModels;

namespace Torrovio.Recording.UI.Views
{
    /// <summary>
    /// Edits one recorded step: its action, where its value comes from and where its result goes (see <see cref="StepViewModel"/>).
    /// </summary>
    [Service(typeof(StepView), ServiceType.View, SupportedContainers.Recording)]
    public partial class StepView : TorrovioWindow
    {
        public StepView(StepViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void Action_SelectionChanged(object sender, SelectionChangedEventArgs e) => Run((DataContext as StepViewModel)?.ShowActionCommand, e);

        private void ValueSource_SelectionChanged(object sender, SelectionChangedEventArgs e) => Run((DataContext as StepViewModel)?.ShowValueSourceCommand, e);

        private void ValueTarget_SelectionChanged(object sender, SelectionChangedEventArgs e) => Run((DataContext as StepViewModel)?.ShowValueTargetCommand, e);

        /// <summary>
        /// The view model's selection commands read the chosen description from the event's added items.
        /// </summary>
        internal static void Run(ICommand command, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && command != null && command.CanExecute(e))
            {
                command.Execute(e);
            }
        }
    }
}
