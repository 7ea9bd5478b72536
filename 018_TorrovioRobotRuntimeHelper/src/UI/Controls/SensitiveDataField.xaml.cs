/*
 * User control around a PasswordBox that exposes the password as the ITextField Text property and
 * relays the box's focus events to outside subscribers.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public partial class SensitiveDataField : UserControl, ITextField
{
	public event EventHandler<RoutedEventArgs> PasswordGotFocus;
	public event EventHandler<RoutedEventArgs> PasswordLostFocus;

	public string Text
	{
		get { return passwordBox.Password; }
		set { passwordBox.Password = value; }
	}

	public SensitiveDataField()
	{
		InitializeComponent();
	}

	private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
	{
		// The original sender, the inner password box, is passed on unchanged rather than this
		// control.
		PasswordGotFocus?.Invoke(sender, e);
	}

	private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
	{
		PasswordLostFocus?.Invoke(sender, e);
	}

    /// <summary>
    /// Explicit ITextField member that maps onto the control's own FrameworkElement Tag.
    /// </summary>
    object ITextField.Tag
    {
        get { return base.Tag; }
        set { base.Tag = value; }
    }
}
