/*
 * Runs an ICommand when a TreeViewItem expands. The attached Command property subscribes the item
 * to its Expanded event. The handler reads the command back from the item, checks CanExecute with
 * null, and executes it with the event arguments as parameter.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class TreeViewItemExpanded
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command",
                typeof(ICommand),
                typeof(TreeViewItemExpanded),
                new UIPropertyMetadata(CommandPropertyChanged));

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TreeViewItem))]
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        private static void CommandPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is TreeViewItem view)
            {
                if (DesignerProperties.GetIsInDesignMode(view) == false &&
                    e.NewValue != null)
                {
                    // Removing before adding keeps a single subscription when the command is
                    // replaced; setting null keeps the handler, which then finds no command.
                    view.Expanded -= TreeViewItem_Expanded;
                    view.Expanded += TreeViewItem_Expanded;
                }
            }
        }

        private static void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
           // Expanded bubbles and is not marked handled here, so expanding a child item also runs
           // the command of each ancestor item that has one, with the child's event arguments.
           if (sender is TreeViewItem item && item.GetValue(CommandProperty) is ICommand command)
           {
               if (command.CanExecute(null))
               {
                   command.Execute(e);
               }
           }
        }
    }
}
