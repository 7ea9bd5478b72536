/*
 * Wraps an inner DatePicker and exposes its display date and text through properties that run on
 * the control's dispatcher, so other threads can read and write them synchronously. The
 * constructor starts the picker at January 1 of the current year and forwards the picker's
 * CalendarClosed and SelectedDateChanged events, re-raised with this control as sender. Dispose
 * drops every outside subscriber and unhooks the forwarders. SetValue writes the same pair as the
 * DisplayDate setter, but on the calling thread.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public partial class DatePickerExtended : UserControl, IDisposable
{
	public DateTime DisplayDate
	{
		get
		{
			DateTime retval = default;
			// Dispatcher.Invoke blocks until the lambda has run on the UI thread, so retval is
			// filled before it is returned.
			Dispatcher.Invoke(() => retval = DatePicker.DisplayDate);
			return retval;
		}
		set
		{
			Dispatcher.Invoke(() => {
				DatePicker.DisplayDate = value;
				// Text is kept in step with DisplayDate, formatted with the current culture's
				// default DateTime format.
				DatePicker.Text = value.ToString();
			});
		}
	}

	public string Text
	{
		get
		{
			string retval = null;
			Dispatcher.Invoke(() => retval = DatePicker.Text);
			return retval;
		}
		set
		{
			Dispatcher.Invoke(() => DatePicker.Text = value);
		}
	}
	
	public event RoutedEventHandler CalendarClosed;
	public event SelectionChangedEventHandler SelectedDateChanged;
	
	public DatePickerExtended()
	{
		InitializeComponent();

		// Replaces the control's Style with one whose only setter keeps IsEnabled true; a locally
		// set IsEnabled still takes precedence over a style setter.
		this.Style = new System.Windows.Style()
		{
			Setters =
			{
				new Setter {
					Property = UIElement.IsEnabledProperty,
					Value = true
				}
			}
		};

		DatePicker.DisplayDate = new DateTime(DateTime.Now.Year, 01, 01);
		DatePicker.Text = DatePicker.DisplayDate.ToString();;
		DatePicker.CalendarClosed += DatePicker_CalendarClosed;
		DatePicker.SelectedDateChanged += DatePicker_SelectedDateChanged;
	}
	
	void DatePicker_CalendarClosed(object sender, RoutedEventArgs e)
	{
		// Re-raised with this control as sender, so subscribers never see the inner picker.
		CalendarClosed?.Invoke(this, e);
	}
		
	void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
	{
		SelectedDateChanged?.Invoke(this, e);
	}

	public void Dispose()
	{
		// GetInvocationList returns a separate array, so removing handlers while looping over it
		// is allowed.
		if (CalendarClosed != null)
			foreach (Delegate d in CalendarClosed.GetInvocationList())
				CalendarClosed -= (RoutedEventHandler)d;

		if (SelectedDateChanged != null)
			foreach (Delegate d in SelectedDateChanged.GetInvocationList())
				SelectedDateChanged -= (SelectionChangedEventHandler)d;
		
		DatePicker.CalendarClosed -= DatePicker_CalendarClosed;
		DatePicker.SelectedDateChanged -= DatePicker_SelectedDateChanged;
	}
	
	public void SetValue(DateTime value)
	{
		// There is no Dispatcher.Invoke here, so callers must already be on the UI thread.
		DatePicker.DisplayDate = value;
		DatePicker.Text = value.ToString();
	}
}
