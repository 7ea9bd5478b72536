/*
 * This is an attached property that, once set to true on a Control, waits for the control's Loaded
 * event. It then gives a named separator in that control a fixed height, but only when the
 * control's item has PriorityCompare true and the next item in the owning ItemsControl has it
 * false. That marks the boundary where the priority-compared run ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Automation.Design.Models;
using Torrovio.Core.UI.Utils;
using Torrovio.Studio.UI.Controls;

namespace Torrovio.Automation.Design.UI.Behaviors;

public partial class ItemPrioritySeparatorBehavior
{
    /// <summary>
    /// Nothing here sets the height back, so separators that are not matched keep the height from
    /// their template.
    /// </summary>
    private const int SEPARATOR_HEIGHT = 3;

    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ItemPrioritySeparatorBehavior),
            new PropertyMetadata(false, OnEnableValueChanged));

    [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
    [AttachedPropertyBrowsableForType(typeof(Control))]
    public static bool GetEnabled(DependencyObject dependencyObject)
    {
        return (bool)dependencyObject.GetValue(EnabledProperty);
    }

    public static void SetEnabled(DependencyObject dependencyObject, bool value)
    {
        dependencyObject.SetValue(EnabledProperty, value);
    }

    private static void OnEnableValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // Setting Enabled back to false does not remove a Loaded handler that was already
        // attached.
        if (!Convert.ToBoolean(e.NewValue))
        {
            return;
        }

        var item = dependencyObject as System.Windows.Controls.Control;
        if (item == null)
        {
            return;
        }

        item.Loaded += OnItemLoaded;
    }

    private static void OnItemLoaded(object sender, RoutedEventArgs e)
    {
        var item = sender as Control;
        if (item == null)
        {
            return;
        }

        // Unsubscribing first means the check runs once for each time Enabled is set to true, even
        // if the control loads again later.
        item.Loaded -= OnItemLoaded;

        var currentDataContext = item.DataContext as IPriorityCompareItem;
        if (currentDataContext == null)
        {
            return;
        }

        if (!currentDataContext.PriorityCompare)
        {
            return;
        }

        var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);

        // Check next item
        var currentIndex = itemsControl.Items.IndexOf(currentDataContext);
        // For example, with 4 items and the current one at index 3, 3+1 >= 4, so the last item
        // never gets a separator.
        if (currentIndex + 1 >= itemsControl.Items.Count)
        {
            return;
        }
        
        var nextDataContext = itemsControl.Items.GetItemAt(currentIndex + 1) as IPriorityCompareItem;
        if (nextDataContext == null)
        {
            return;
        }

        // For example, with flags true, true, false, index 0 stops here and only index 1 gets the
        // separator.
        if (nextDataContext.PriorityCompare)
        {
            return;
        }
        
        //If we got here, the next item is the first item with priority compare = false.
        var separatorControl = UIHelper.FindVisualChild<TorrovioSeparator>(item, "PART_Separator");
        // The separator is found by type and by the name PART_Separator among the item's visual
        // children.
        if (separatorControl == null)
        {
            return;
        }
            
        separatorControl.Height = SEPARATOR_HEIGHT;
    }
}
