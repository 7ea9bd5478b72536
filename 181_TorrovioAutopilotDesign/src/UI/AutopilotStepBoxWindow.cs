using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using Torrovio.Autopilot.Design.UI.Behaviors;
using Torrovio.Autopilot.Design.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design
{
    /// <summary>
    /// The transparent, borderless overlay window the step highlighter shows over the control of a step:
    /// a border of the highlight color and the step number in a circle at its top-left corner.
    /// It is placed by <see cref="AutopilotStepBoxScalingAndPositioningBehavior"/> from its view model's rectangle.
    /// </summary>
    [Service(typeof(AutopilotStepBoxWindow), ServiceType.Transient)]
    public class AutopilotStepBoxWindow : Window
    {
        public AutopilotStepBoxWindow(AutopilotStepBoxViewModel viewModel)
        {
            DataContext = viewModel;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowActivated = false;
            Topmost = true;

            int radius = AutopilotStepBoxScalingAndPositioningBehavior.StepCircleRadius;
            var box = new Border { BorderThickness = new Thickness(2), Margin = new Thickness(radius, radius, 0, 0) };
            box.SetBinding(Border.BorderBrushProperty, new Binding(nameof(AutopilotStepBoxViewModel.HighlightBrush)));

            var circle = new Ellipse { Width = radius * 2, Height = radius * 2 };
            circle.SetBinding(Shape.FillProperty, new Binding(nameof(AutopilotStepBoxViewModel.HighlightBrush)));
            var number = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold };
            number.SetBinding(TextBlock.TextProperty, new Binding(nameof(AutopilotStepBoxViewModel.StepNumber)));
            number.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(AutopilotStepBoxViewModel.TextBrush)));
            var step = new Grid { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            step.Children.Add(circle);
            step.Children.Add(number);

            var root = new Grid();
            root.Children.Add(box);
            root.Children.Add(step);
            Content = root;

            Interaction.GetBehaviors(this).Add(new AutopilotStepBoxScalingAndPositioningBehavior());
        }
    }
}
