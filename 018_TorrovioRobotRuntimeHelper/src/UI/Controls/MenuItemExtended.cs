/*
 * Menu item built in code from a header and an optional click handler, with a fixed look: font
 * size 12, Tahoma, centred vertically. Dispose removes the click handler that the constructor
 * added.
 */
using System.Windows;
using System.Windows.Media;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public class MenuItemExtended : System.Windows.Controls.MenuItem, IDisposable
{
	/// <summary>
	/// Kept so Dispose can remove the exact delegate that was added.
	/// </summary>
	private RoutedEventHandler mHandle;
	
	public MenuItemExtended(string header, RoutedEventHandler handler)
	{
		this.Header = header;
		
		if (handler != null)
		{
			mHandle = handler;
			this.Click += mHandle;
		}

		this.FontSize = 12;
		this.VerticalContentAlignment = VerticalAlignment.Center;
		this.VerticalAlignment = VerticalAlignment.Center;
		this.FontFamily = new FontFamily("Tahoma");
	}

	public void Dispose()
	{
		if (mHandle != null)
		{
			this.Click -= mHandle;
			mHandle = null;
		}
	}
}
