namespace Torrovio.Autopilot.Design.UI.Behaviors
{
    using System.Drawing;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.Xaml.Behaviors;
    using Torrovio.Autopilot.Design.ViewModels;

    /// <summary>
    /// Behavior to adjust the autopilot steps based on scaling.
    /// </summary>
    /// <remarks>
    /// This behavior is used to adjust the autopilot steps based on the scaling of the screen.
    /// </remarks>
    public class AutopilotStepBoxScalingAndPositioningBehavior : Behavior<Window>
    {
        /// <summary>
        /// The radius of the circle to be drawn around the step.
        /// </summary>
        internal const int StepCircleRadius = 12;

        /// <summary>
        /// This method will be invoked when the behavior is applied to the window.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject == null)
            {
                return;
            }

            // The DataContext and DPI are read only once the window has loaded.
            this.AssociatedObject.Loaded += this.OnWindowLoaded;
        }

        /// <summary>
        /// This method will be invoked when the window is loaded.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed first so the adjustment runs once. A second pass would divide
            // the already-scaled view model values again.
            this.AssociatedObject.Loaded -= this.OnWindowLoaded;
            if (this.AssociatedObject?.DataContext is not AutopilotStepBoxViewModel viewModel)
            {
                return;
            }

            this.ApplyScalingAndPositioning(viewModel);
        }

        /// <summary>
        /// Applies scaling and positioning to the window based on the view model's rectangle properties.
        /// </summary>
        /// <param name="viewModel">The view model containing the rectangle properties.</param>
        private void ApplyScalingAndPositioning(AutopilotStepBoxViewModel viewModel)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this.AssociatedObject);
            Rectangle rect = new Rectangle(viewModel.RectangleX, viewModel.RectangleY, viewModel.RectangleWidth, viewModel.RectangleHeight);
            // The rectangle is treated as physical pixels and divided by the DPI scale. At 150%
            // (scale 1.5), x = 300 becomes 200.
            Rect adjustedRect = new Rect(rect.X / dpi.DpiScaleX, rect.Y / dpi.DpiScaleY, rect.Width / dpi.DpiScaleX, rect.Height / dpi.DpiScaleY);
            // Casting to int truncates, e.g. 101 / 1.5 = 67.33 becomes 67. The scaled values
            // overwrite the view model's originals.
            viewModel.RectangleX = (int)adjustedRect.Left;
            viewModel.RectangleY = (int)adjustedRect.Top;
            viewModel.RectangleWidth = (int)adjustedRect.Width;
            viewModel.RectangleHeight = (int)adjustedRect.Height;
            // The window is moved up and left by the circle radius and grown by it. A 80x40 box at
            // (200,100) gives a 92x52 window at (188,88).
            this.AssociatedObject.Left = viewModel.RectangleX - StepCircleRadius;
            this.AssociatedObject.Top = viewModel.RectangleY - StepCircleRadius;
            this.AssociatedObject.Width = viewModel.RectangleWidth + StepCircleRadius;
            this.AssociatedObject.Height = viewModel.RectangleHeight + StepCircleRadius;
        }
    }
}
