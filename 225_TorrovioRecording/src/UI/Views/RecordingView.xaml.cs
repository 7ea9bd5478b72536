using System;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Recording.ViewModels;

namespace Torrovio.Recording.UI.Views
{
    /// <summary>
    /// The recording window: the recorded steps of the session and the commands on them (see <see cref="RecordingViewModel"/>).
    /// </summary>
    [Service(typeof(RecordingView), ServiceType.View, SupportedContainers.Recording)]
    public partial class RecordingView : TorrovioWindow
    {
        public RecordingView(RecordingViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Edits the current step; the edit window opens below the steps list, whose screen bounds the command is given.
        /// </summary>
        private void StepsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Func<Rect> bounds = () => new Rect(stepsList.PointToScreen(new Point()), stepsList.RenderSize);
            var command = (DataContext as RecordingViewModel)?.StepEditCommand;
            if (command != null && command.CanExecute(bounds))
            {
                command.Execute(bounds);
            }
        }
    }
}
