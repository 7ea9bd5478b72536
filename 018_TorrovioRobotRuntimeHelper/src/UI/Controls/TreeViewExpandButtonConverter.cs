/*
 * One-way converter that turns a TreeViewItem into a width for its expand button: 0 when the
 * item's logical parent is another TreeViewItem, otherwise 20.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

class TreeViewExpandButtonConverter : IValueConverter
{
	const int STANDARD_WIDTH = 20;
	
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// A value that is not a TreeViewItem throws InvalidCastException here.
		TreeViewItem item = (TreeViewItem)value;
		ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
		
		if (item.Parent is TreeViewItem)
			return 0;
		
		return STANDARD_WIDTH;
	}
	
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Always returns 20, whatever the input.
		return STANDARD_WIDTH;
	}
}
