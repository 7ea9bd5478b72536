/*
 * Wraps an inner TextBox and exposes its text, read-only flag, enabled flag and foreground through
 * Dispatcher.Invoke, so any thread can read or write them and wait for the result. The constructor
 * forwards the inner box's focus and text-change events, re-raised with this control as sender.
 * The GotFocus and LostFocus events hide the inherited UIElement events, so code holding a
 * TextBoxExtended reference hears the inner box. Dispose removes all focus-event subscribers and
 * then unhooks the two focus forwarders.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public partial class TextBoxExtended : UserControl, ITextField
{
	public string Text
	{
		get
		{
			string text = string.Empty;
			Dispatcher.Invoke(() => text = TextBox.Text);
			return text;
		}
		set
		{
			Dispatcher.Invoke(() => TextBox.Text = value);
		}
	}
	
	public bool IsReadOnly
	{
		get
		{
			bool isReadOnly = false;
			Dispatcher.Invoke(() => isReadOnly = TextBox.IsReadOnly);
			return isReadOnly;
		}
		set
		{
			Dispatcher.Invoke(() => TextBox.IsReadOnly = value);
		}
	}
	
	/// <summary>
	/// Maps to the inner TextBox's IsEnabled, not to this control's own IsEnabled.
	/// </summary>
	public bool Enabled
	{
		get
		{
			bool enabled = false;
			Dispatcher.Invoke(() => enabled = TextBox.IsEnabled);
			return enabled;
		}
		set
		{
			Dispatcher.Invoke(() => TextBox.IsEnabled = value);
		}
	}
	
	public Brush ForeColor
	{
		get
		{
			Brush forecolor = null;
			Dispatcher.Invoke(() => forecolor = TextBox.Foreground);
			return forecolor;
		}
		set
		{
			Dispatcher.Invoke(() => TextBox.Foreground = value);
		}
	}

	public event EventHandler<RoutedEventArgs> GotFocus;
	public event EventHandler<RoutedEventArgs> LostFocus;
	public event EventHandler<RoutedEventArgs> TextChanged;
	
	public TextBoxExtended()
	{
		InitializeComponent();
		
		this.TextBox.GotFocus += TextBox_GotFocus;
		this.TextBox.LostFocus += TextBox_LostFocus;
		this.TextBox.TextChanged += TextBox_TextChanged;
	}
	
	void TextBox_TextChanged(object sender, TextChangedEventArgs e)
	{
		// The TextChangedEventArgs is passed on as plain RoutedEventArgs, so subscribers must cast
		// it to read the changes.
		TextChanged?.Invoke(this, e);
	}
	
	void TextBox_LostFocus(object sender, RoutedEventArgs e)
	{
		LostFocus?.Invoke(this, e);
	}
	
	void TextBox_GotFocus(object sender, RoutedEventArgs e)
	{
		GotFocus?.Invoke(this, e);
	}
	
	public void Dispose()
	{
		// The loop walks a copied invocation list, so it can unsubscribe each outside handler
		// while iterating.
		if (GotFocus != null)
			foreach (Delegate d in GotFocus.GetInvocationList())
				GotFocus -= (EventHandler<RoutedEventArgs>)d;

		if (LostFocus != null)
			foreach (Delegate d in LostFocus.GetInvocationList())
				LostFocus -= (EventHandler<RoutedEventArgs>)d;
		
		this.TextBox.GotFocus -= TextBox_GotFocus;
		this.TextBox.LostFocus -= TextBox_LostFocus;
	}

    object ITextField.Tag
    {
        get { return base.Tag; }
        set {base.Tag = value; }
    }
}
