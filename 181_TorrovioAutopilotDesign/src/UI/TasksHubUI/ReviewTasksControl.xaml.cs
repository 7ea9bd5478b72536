using System.Windows;
using System.Windows.Input;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.UI.TasksHubUI
{
    /// <summary>
    /// The tasks the autopilot found, for the user to edit, reorder, submit or cancel (its view model is ReviewTasksViewModel).
    /// </summary>
    [Service(typeof(IReviewTasksControl), ServiceType.User, SupportedContainers.Workbench)]
    public partial class ReviewTasksControl : TorrovioUserControl, IReviewTasksControl
    {
        public ReviewTasksControl()
        {
            InitializeComponent();
        }

        // the row is dragged in the format the view model's drop takes
        private void Grip_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var grip = (FrameworkElement)sender;
                System.Windows.DragDrop.DoDragDrop(grip, new DataObject(DragDropFormats.REVIEW_TASK, grip.DataContext), DragDropEffects.Move);
            }
        }
    }
}
