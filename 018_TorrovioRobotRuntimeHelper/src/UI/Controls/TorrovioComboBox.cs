/*
 * ComboBox that adds ExtendedOptions, a bindable collection of UI elements that XAML can fill or
 * bind.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public class TorrovioComboBox : ComboBox
{
	public static readonly DependencyProperty ExtendedOptionsProperty =
		DependencyProperty.Register(nameof(ExtendedOptions), typeof(ObservableCollection<FrameworkElement>), typeof(TorrovioComboBox));
	
	public ObservableCollection<FrameworkElement> ExtendedOptions
	{
		get { return (ObservableCollection<FrameworkElement>)GetValue(ExtendedOptionsProperty);} 
		set { SetValue(ExtendedOptionsProperty, value); }
	}

	public TorrovioComboBox()
	{
		// Each instance gets its own collection here, because a default set in the Register
		// metadata would be one object shared by every combo box.
		ExtendedOptions = new ObservableCollection<FrameworkElement>();
	}
}
