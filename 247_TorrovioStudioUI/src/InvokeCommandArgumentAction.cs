/*
 * A XAML behavior action that runs the bound Command when its trigger fires, passing the trigger's
 * argument straight through as the command parameter. Nothing happens while the action is
 * detached, the command is null, or CanExecute refuses.
 */
#region Namespace

using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

#endregion

namespace Torrovio.Studio.UI
{
    /// <summary>
    /// Controls behaviors.
    /// </summary>
    public class InvokeCommandArgumentAction : TriggerAction<DependencyObject>
    {
        /// <summary>
        /// Identifies the Command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register
            (
                nameof(Command),
                typeof(ICommand),
                typeof(InvokeCommandArgumentAction),
                new UIPropertyMetadata(null)
            );

        /// <summary>
        /// This method is for internal use only.
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter)
        {
            // AssociatedObject is null before attachment and after detachment, so triggers firing
            // then are ignored.
            if (AssociatedObject != null)
            {
                // Read once into a local so that CanExecute and Execute act on the same command
                // even if the binding changes between them.
                ICommand command = Command;
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Command dependency property.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
