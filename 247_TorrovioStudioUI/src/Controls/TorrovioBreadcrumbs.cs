/*
 * Shows a breadcrumb trail that keeps the last entries visible and moves earlier ones into an
 * overflow list when the control is too narrow. ItemsSource is the input. Whenever that collection
 * raises change notifications, or the control's size changes, ArrangeBreadcrumbs rebuilds
 * VisibleItems from it, then measures the bar's item containers from the end backwards and moves
 * each item that no longer fits into OverflowItems. OnLoaded looks up the template parts and
 * creates VisibleItems, so arranging does nothing before the control has loaded. The overflow
 * button in the template toggles the popup part open and closed.
 */
using Torrovio.Core.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioBreadcrumbs : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(TorrovioBreadcrumbs), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(TorrovioBreadcrumbs), new PropertyMetadata(null));

        public static readonly DependencyProperty OverflowTemplateProperty =
            DependencyProperty.Register("OverflowTemplate", typeof(DataTemplate), typeof(TorrovioBreadcrumbs), new PropertyMetadata(null));

        public static readonly DependencyProperty VisibleItemsProperty =
         DependencyProperty.Register("VisibleItems", typeof(ObservableCollection<object>), typeof(TorrovioBreadcrumbs), new PropertyMetadata(null));

        /// <summary>
        /// A plain CLR property rather than a dependency property; only its contents change, and
        /// the ObservableCollection reports those changes to bindings.
        /// </summary>
        public ObservableCollection<object> OverflowItems { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Template parts found by name in OnLoaded; each stays null if the template has no
        /// matching part of that type.
        /// </summary>
        private TorrovioItemsControl mBreadcrumbBar;
        private Button mOverflowButton;
        private TorrovioPopup mOverflowPopup;
        public TorrovioBreadcrumbs()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        public IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }



        public DataTemplate OverflowTemplate
        {
            get { return (DataTemplate)GetValue(OverflowTemplateProperty); }
            set { SetValue(OverflowTemplateProperty, value); }
        }

        public ObservableCollection<object> VisibleItems
        {
            get { return (ObservableCollection<object>)GetValue(VisibleItemsProperty); }
            private set { SetValue(VisibleItemsProperty, value); }
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Find UI parts
            mBreadcrumbBar = GetTemplateChild("PART_BreadcrumbBar") as TorrovioItemsControl;
            // The template must provide PART_OverflowButton as a Button, because its Click event
            // is subscribed below without a null check.
            mOverflowButton = GetTemplateChild("PART_OverflowButton") as Button;
            mOverflowPopup = GetTemplateChild("PART_OverflowPopup") as TorrovioPopup;

            // Initialize collections
            if (VisibleItems == null)
            {
                VisibleItems = new ObservableCollection<object>();
            }

            // Attach event handlers
            SizeChanged += OnSizeChanged;
            mOverflowButton.Click += OverflowButton_Click;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Unloaded stay attached. A control that is unloaded and then loaded again
            // looks up its parts again and re-subscribes to SizeChanged and Click.
            SizeChanged -= OnSizeChanged;
            mOverflowButton.Click -= OverflowButton_Click;
        }

        private void OverflowButton_Click(object sender, RoutedEventArgs e)
        {
            mOverflowPopup.IsOpen = !mOverflowPopup.IsOpen;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recalculate breadcrumb layout when the size changes
            ArrangeBreadcrumbs();
        }

        /// <summary>
        /// Static property-changed callback that moves the collection-changed subscription from the
        /// old source to the new one. It does not rearrange anything itself; that waits for the
        /// next size change or collection change.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TorrovioBreadcrumbs;
            control?.SubscribeToCollectionChanged(e.OldValue, e.NewValue);
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ArrangeBreadcrumbs();
        }

        private void SubscribeToCollectionChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsSourceCollectionChanged;
            }
        }
        private void ArrangeBreadcrumbs()
        {
            // Returns early until OnLoaded has created VisibleItems.
            if (ItemsSource == null || VisibleItems == null)
            {
                return;
            }

            VisibleItems.Clear();
            OverflowItems.Clear();

            foreach (var item in ItemsSource)
            {
                VisibleItems.Add(item);
            }

            // If there are no items, exit
            if (!VisibleItems.Any())
            {
                return;
            }
            var availableWidth = this.ActualWidth;
            var currentWidth = 0.0;

            // Enumerable.Reverse buffers all items before yielding them, so removing from
            // VisibleItems inside the loop does not disturb the iteration. Walking from the last
            // item keeps the most recent crumbs visible. Example: width 300, and containers from
            // the end measure 120, 100 and 90. The running totals are 120, 220 and 310, so the
            // third-from-last item and every earlier item move to OverflowItems, because the total
            // only grows. OverflowItems therefore holds them nearest-first.
            foreach (var item in VisibleItems.Reverse())
            {
                // Items with no generated container are skipped, add no width, and stay visible.
                if (mBreadcrumbBar.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container)
                {
                    container.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    var itemWidth = container.DesiredSize.Width;

                    currentWidth += itemWidth;
                    if (currentWidth > availableWidth)
                    {
                        // Add the item to the overflow items
                        VisibleItems.Remove(item);
                        OverflowItems.Add(item);
                    }
                }
            }
        }
    }
}
