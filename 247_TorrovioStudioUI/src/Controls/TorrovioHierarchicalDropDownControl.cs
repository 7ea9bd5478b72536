/*
 * A Telerik RadDropDownButton that carries the settings for picking an item from a hierarchy: the
 * source items, the selected item, a template for tree items, commands for item expansion and
 * selection changes, and a watermark. The class stores these as dependency properties but reads
 * none of them, so the drop-down content in its style or template must bind to them.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioHierarchicalDropDownControl : RadDropDownButton
    {
        /// <summary>
        /// Registered without metadata, so SelectedItem starts as null and bindings to it are
        /// one-way unless set to two-way.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TorrovioHierarchicalDropDownControl));
        /// <summary>
        /// Registered as ItemSource (singular), so bindings must use that name rather than
        /// ItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemSourceProperty =
            DependencyProperty.Register(nameof(ItemSource), typeof(IEnumerable), typeof(TorrovioHierarchicalDropDownControl));
        public static readonly DependencyProperty TreeViewItemTemplateProperty =
            DependencyProperty.Register(nameof(TreeViewItemTemplate), typeof(DataTemplate), typeof(TorrovioHierarchicalDropDownControl), new PropertyMetadata(null));

        public static readonly DependencyProperty PreviewExpandedCommandProperty =
            DependencyProperty.Register(
                nameof(PreviewExpandedCommand), typeof(ICommand), typeof(TorrovioHierarchicalDropDownControl), null);

        /// <summary>
        /// The field is called SelectionChangedProperty, but the registered name is
        /// SelectionChangedCommand, and that is the name bindings and styles see.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty =
            DependencyProperty.Register(
                nameof(SelectionChangedCommand), typeof(ICommand), typeof(TorrovioHierarchicalDropDownControl), null);

        /// <summary>
        /// Until it is set, the watermark is the literal text given in this metadata.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(TorrovioHierarchicalDropDownControl),
            new PropertyMetadata("Select..."));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public IEnumerable ItemSource
        {
            get { return (IEnumerable)GetValue(ItemSourceProperty); }
            set { SetValue(ItemSourceProperty, value); }
        }
        public DataTemplate TreeViewItemTemplate
        {
            get { return (DataTemplate)GetValue(TreeViewItemTemplateProperty); }
            set { SetValue(TreeViewItemTemplateProperty, value); }
        }

        public ICommand PreviewExpandedCommand
        {
            get { return (ICommand)GetValue(PreviewExpandedCommandProperty); }
            set { SetValue(PreviewExpandedCommandProperty, value); }
        }

        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedProperty); }
            set { SetValue(SelectionChangedProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }
}
