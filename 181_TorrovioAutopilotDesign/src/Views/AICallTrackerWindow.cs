using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ViewModels;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Views
{
    /// <summary>
    /// The window <see cref="Services.AICallTrackerService"/> shows: the AI model to use (saved on selection),
    /// the prompts and answers of the AI calls made, each with a button that copies its JSON, and a close button.
    /// </summary>
    [Service(typeof(AICallTrackerWindow), ServiceType.Transient)]
    public class AICallTrackerWindow : TorrovioWindow
    {
        public AICallTrackerWindow(AICallTrackerViewModel viewModel)
        {
            DataContext = viewModel;
            Title = "AI Call Tracker";
            Width = 700;
            Height = 600;

            var models = new ComboBox { DisplayMemberPath = nameof(AIModel.Name), Margin = new Thickness(4) };
            models.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(AICallTrackerViewModel.AIModels)));
            var selected = new Style(typeof(ComboBoxItem));
            selected.Setters.Add(new Setter(ComboBoxItem.IsSelectedProperty, new Binding(nameof(AIModel.IsSelected)) { Mode = BindingMode.OneWay }));
            models.ItemContainerStyle = selected;
            models.SelectionChanged += (s, e) => viewModel.AIModelSelectionChangedCommand.Execute(models.SelectedItem);

            var sender = new FrameworkElementFactory(typeof(TextBlock));
            sender.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            sender.SetBinding(TextBlock.TextProperty, new Binding(nameof(AICallTrackerMessageModel.Sender)));
            var copy = new FrameworkElementFactory(typeof(Button));
            copy.SetValue(ContentControl.ContentProperty, "Copy JSON");
            copy.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            copy.SetBinding(Button.CommandProperty, new Binding("DataContext." + nameof(AICallTrackerViewModel.CopyJsonCommand)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
            copy.SetBinding(Button.CommandParameterProperty, new Binding());
            var message = new FrameworkElementFactory(typeof(TextBox));
            message.SetValue(TextBox.IsReadOnlyProperty, true);
            message.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
            message.SetBinding(TextBox.TextProperty, new Binding(nameof(AICallTrackerMessageModel.Message)) { Mode = BindingMode.OneWay });
            var entry = new FrameworkElementFactory(typeof(StackPanel));
            entry.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
            entry.AppendChild(sender);
            entry.AppendChild(message);
            entry.AppendChild(copy);

            var history = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = entry } };
            history.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(AICallTrackerViewModel.AIHistory)));

            var close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(4) };
            close.SetBinding(Button.CommandProperty, new Binding(nameof(AICallTrackerViewModel.CloseCommand)));

            var root = new DockPanel();
            DockPanel.SetDock(models, Dock.Top);
            DockPanel.SetDock(close, Dock.Bottom);
            root.Children.Add(models);
            root.Children.Add(close);
            root.Children.Add(new ScrollViewer { Content = history });
            Content = root;

            Closed += (s, e) => viewModel.Dispose();
        }
    }
}
