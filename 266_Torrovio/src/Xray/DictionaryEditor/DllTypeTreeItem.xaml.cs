/*
 * Code-behind for one row of the type tree: a checkbox beside a type's full name, with an optional
 * yellow highlight. The checkbox's check events are passed on through this item's own Checked and
 * Unchecked events. The checkbox's Tag points back to the item, so a handler can find the row from
 * the event sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torrovio.Xray.DictionaryEditor;

/// <summary>
/// Interaction logic for DllTypeTreeItem.xaml
/// </summary>
public partial class DllTypeTreeItem
{
    public event RoutedEventHandler Checked;
    public event RoutedEventHandler Unchecked;

    public bool IsChecked
    {
        // A checkbox in the indeterminate (null) state reads as unchecked.
        get { return chkSelected.IsChecked.GetValueOrDefault(); }
        set
        {
            if (chkSelected != null)
            {
                chkSelected.IsChecked = value;
            }
        }
    }

    public bool IsCheckboxVisible
    {
        get { return chkSelected.Visibility == Visibility.Visible; }
        set { chkSelected.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
    }

    public string Text
    {
        get { return txtName.Text; }
        set { txtName.Text = value; }
    }

    private bool mIsHighlighted;
    public bool IsHighlighted
    {
        get { return mIsHighlighted; }
        set
        {
            // Returning early on an unchanged value avoids reassigning the header brush.
            if (value == mIsHighlighted)
            {
                return;
            }
            mIsHighlighted = value;
            pnlHeader.Background = mIsHighlighted ? Brushes.Yellow : Brushes.Transparent;
        }
    }

    public Type DllType { get; private set; }

    public DllTypeTreeItem(Type type)
    {
        DllType = type;

        InitializeComponent();
        // Handlers receive the checkbox as sender, so the Tag is their only route back to this
        // item and its DllType.
        chkSelected.Tag = this;
        txtName.Text = type.FullName;
    }

    private void ChkSelected_Checked(object sender, RoutedEventArgs e)
    {
        // The original sender, the checkbox, is forwarded unchanged rather than this item.
        Checked?.Invoke(sender, e);
    }

    private void chkSelected_Unchecked(object sender, RoutedEventArgs e)
    {
        Unchecked?.Invoke(sender, e);
    }
}
