/*
 * Extends the Telerik RadComboBox with dependency properties that describe one extra action
 * command: its template, text, command, parameter, tooltip and visibility, whether it is placed
 * last, and whether its separator is hidden. The class stores these values but never reads them,
 * so whatever shows or runs the command must bind to them, for instance from the control's style
 * or template. Each wrapper property passes straight through to GetValue and SetValue, so the
 * getters return whatever bindings, styles or animations have set on the registered properties.
 */
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Controls
{
    public class CommandComboBox : RadComboBox
    {
        /// <summary>
        /// Registered with null metadata, so the template defaults to null and changing it raises
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty CommandTemplateProperty = DependencyProperty.Register(
            "CommandTemplate", typeof(DataTemplate), typeof(CommandComboBox), null
        );

        public static readonly DependencyProperty ActionCommandTextProperty =
            DependencyProperty.Register("ActionCommandText", typeof(string), typeof(CommandComboBox));

        public static readonly DependencyProperty ActionCommandProperty =
            DependencyProperty.Register("ActionCommand", typeof(ICommand), typeof(CommandComboBox));

        public static readonly DependencyProperty ActionCommandParameterProperty =
            DependencyProperty.Register("ActionCommandParameter", typeof(object), typeof(CommandComboBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ActionCommandToolTipProperty =
            DependencyProperty.Register("ActionCommandToolTip", typeof(string), typeof(CommandComboBox));

        /// <summary>
        /// Registered without metadata, so until it is set it holds default(Visibility), which is
        /// Visible, and the action command is shown.
        /// </summary>
        public static readonly DependencyProperty ActionCommandVisibilityProperty =
            DependencyProperty.Register("ActionCommandVisibility", typeof(Visibility), typeof(CommandComboBox));

        /// <summary>
        /// This flag and HideCommandSeparator below both default to false when unset.
        /// </summary>
        public static readonly DependencyProperty CommandLastProperty =
            DependencyProperty.Register("CommandLast", typeof(bool), typeof(CommandComboBox));

        public static readonly DependencyProperty HideCommandSeparatorProperty =
            DependencyProperty.Register(nameof(HideCommandSeparator), typeof(bool), typeof(CommandComboBox));

        public bool CommandLast
        {
            get { return (bool)GetValue(CommandLastProperty); }
            set { SetValue(CommandLastProperty, value); }
        }

        public bool HideCommandSeparator
        {
            get { return (bool)GetValue(HideCommandSeparatorProperty); }
            set { SetValue(HideCommandSeparatorProperty, value); }
        }

        public DataTemplate CommandTemplate
        {
            get { return (DataTemplate)GetValue(CommandTemplateProperty); }
            set { SetValue(CommandTemplateProperty, value); }
        }

        public string ActionCommandText
        {
            get { return (string)GetValue(ActionCommandTextProperty); }
            set { SetValue(ActionCommandTextProperty, value); }
        }

        public ICommand ActionCommand
        {
            get { return (ICommand)GetValue(ActionCommandProperty); }
            set { SetValue(ActionCommandProperty, value); }
        }

        public object ActionCommandParameter
        {
            get { return GetValue(ActionCommandParameterProperty); }
            set { SetValue(ActionCommandParameterProperty, value); }
        }

        public string ActionCommandToolTip
        {
            get { return (string)GetValue(ActionCommandToolTipProperty); }
            set { SetValue(ActionCommandToolTipProperty, value); }
        }

        public Visibility ActionCommandVisibility
        {
            get { return (Visibility)GetValue(ActionCommandVisibilityProperty); }
            set { SetValue(ActionCommandVisibilityProperty, value); }
        }

        /// <summary>
        /// Empty, because every default comes from the property registrations above.
        /// </summary>
        public CommandComboBox()
        {

        }
    }
}
