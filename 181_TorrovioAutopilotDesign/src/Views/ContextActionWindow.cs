using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Torrovio.Autopilot.Design.ContextActions;
using Torrovio.Autopilot.Design.UI.Behaviors;
using Torrovio.Autopilot.Design.ViewModels;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Views
{
    /// <summary>
    /// The window <see cref="Services.ContextActionWindowManagementService"/> shows next to the selected blocks:
    /// how many blocks are selected, the context actions to pick from, and once one is picked its content with a
    /// back button. It is placed, and closed when it loses focus, by <see cref="ContextActionWindowPositioningBehavior"/>.
    /// </summary>
    [Service(typeof(ContextActionWindow), ServiceType.Transient)]
    public class ContextActionWindow : TorrovioWindow
    {
        public ContextActionWindow(ContextActionViewModel viewModel)
        {
            DataContext = viewModel;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            SetBinding(TitleProperty, new Binding(nameof(ContextActionViewModel.HeaderText)) { Mode = BindingMode.OneWay });
            var visible = new BooleanToVisibilityConverter();

            var action = new FrameworkElementFactory(typeof(Button));
            action.SetBinding(ContentControl.ContentProperty, new Binding(nameof(IContextAction.DisplayName)));
            action.SetBinding(Button.CommandProperty, new Binding("DataContext." + nameof(ContextActionViewModel.CapabilitySelectedCommand)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
            action.SetBinding(Button.CommandParameterProperty, new Binding());
            action.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            var actions = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = action }, MinWidth = 200 };
            actions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ContextActionViewModel.Capabilities)));
            actions.SetBinding(VisibilityProperty, new Binding(nameof(ContextActionViewModel.ShowCapabilitiesList)) { Converter = visible });

            var back = new Button { Content = "Back", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2) };
            back.SetBinding(Button.CommandProperty, new Binding(nameof(ContextActionViewModel.BackCommand)));
            var selected = new ContentPresenter();
            selected.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ContextActionViewModel.SelectedCapabilityContent)));
            var capability = new StackPanel();
            capability.Children.Add(back);
            capability.Children.Add(selected);
            capability.SetBinding(VisibilityProperty, new Binding(nameof(ContextActionViewModel.ShowSelectedCapabilityContent)) { Converter = visible });

            var root = new StackPanel { Margin = new Thickness(4) };
            root.Children.Add(actions);
            root.Children.Add(capability);
            Content = root;

            // Closing by any means (the behavior on deactivation, the caption button) runs the close command, which
            // calls back the one who opened the window; hooked once shown, after the dialog service's own Closed handler.
            System.EventHandler closed = (s, e) => viewModel.CloseCommand.Execute(null);
            Loaded += (s, e) => { Closed -= closed; Closed += closed; };
            Interaction.GetBehaviors(this).Add(new ContextActionWindowPositioningBehavior());
        }
    }
}
