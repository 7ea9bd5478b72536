/*
 * Makes any FrameworkElement a drop target through the attached Target property, which holds an
 * IDragDropTarget. Setting the property enables AllowDrop and registers the element in a static
 * dictionary; Loaded wires the drag events and Unloaded unwires them. DragOver asks the target
 * whether the data fits the DataContext under the pointer and sets the effects, and Drop asks
 * again before handing the data over.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Core.UI.DragDrop
{
    public static class DragDropTargetManager
    {
        /// <summary>
        /// Entries are removed only in OnUnloaded, and kept while IsRdpRemoteDisconnect returns
        /// true.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, DragDropInfo> mElements = new Dictionary<FrameworkElement, DragDropInfo>();
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached
            (
                "Target", typeof(IDragDropTarget), typeof(DragDropTargetManager), new PropertyMetadata(null, TargetPropertyChanged)
            );

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static IDragDropTarget GetTarget(DependencyObject obj)
        {
            return (IDragDropTarget)obj.GetValue(TargetProperty);
        }

        public static void SetTarget(DependencyObject obj, IDragDropTarget value)
        {
            obj.SetValue(TargetProperty, value);
        }

        private static void TargetPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null target on an unregistered, non-designer element enables AllowDrop
            // and registers it; for a registered element a new target just replaces the old one;
            // null changes nothing.
            if (e.NewValue is IDragDropTarget target)
                if (dependencyObject is FrameworkElement element && !mElements.ContainsKey(element) && !DesignerProperties.GetIsInDesignMode(element))
                {
                    element.AllowDrop = true;
                    //1. avoid multiple events
                    //2. ItemSource value set later than load
                    element.Loaded -= OnLoaded;
                    element.Loaded += OnLoaded;
                    mElements.Add(element, new DragDropInfo { Target = target });
                }
                else if (dependencyObject is FrameworkElement registered && mElements.TryGetValue(registered, out DragDropInfo registeredInfo))
                    registeredInfo.Target = target;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            // An element whose entry Unloaded removed is re-registered from its attached Target,
            // so a reloaded element accepts drops again.
            if (sender is FrameworkElement reloaded && !mElements.ContainsKey(reloaded) && GetTarget(reloaded) is IDragDropTarget target)
                mElements.Add(reloaded, new DragDropInfo { Target = target });

            if (sender is FrameworkElement element && mElements.ContainsKey(element))
            {
                element.DragEnter += OnDragEnter;
                element.DragLeave += OnDragLeave;
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;

                element.Unloaded += OnUnloaded;
            }
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && mElements.ContainsKey(element))
            {
                element.DragEnter -= OnDragEnter;
                element.DragLeave -= OnDragLeave;
                element.DragOver -= OnDragOver;
                element.Drop -= OnDrop;

                element.Unloaded -= OnUnloaded;

                // When IsRdpRemoteDisconnect returns true the entry is kept though handlers are
                // detached, and a later Loaded rewires them from it.
                if (!element.IsRdpRemoteDisconnect())
                {
                    mElements.Remove(element);
                }
            }
        }

        private static void OnDragEnter(object sender, DragEventArgs e)
        {
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (info == null)
                return;

            // The DataContext of the element directly under the pointer, such as a row or cell,
            // lets the target decide per item.
            if (info.Target.CanDropData(GetDataContext(e.OriginalSource), e.Data))
                e.Effects = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;
            else
            {
                e.Effects = DragDropEffects.None;
                // Handled stops the event from bubbling, so outer handlers cannot override the
                // None effect.
                e.Handled = true;
            }
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (info == null)
                return;

            // The check repeats on drop because the item under the pointer may differ from the
            // last DragOver; the drop is marked handled whether or not data was taken.
            if (info.Target.CanDropData(GetDataContext(e.OriginalSource), e.Data))
                info.Target.DropData(GetDataContext(e.OriginalSource), e.Data);

            e.Handled = true;
        }

        private static DragDropInfo GetDragDropInfo(object sender)
        {
            if (sender is FrameworkElement element)
                if (!mElements.ContainsKey(element))
                    return null;
                else
                    return mElements[element];

            return null;
        }

        /// <summary>
        /// Returns null when OriginalSource is null.
        /// </summary>
        private static object GetDataContext(object source)
        {
            //List View Item , DataGrid Cell, Grid, ToggleButton, 
            return ((FrameworkElement)source)?.DataContext;
        }

        /// <summary>
        /// Holds only the element's current target; being registered means having a dictionary
        /// entry.
        /// </summary>
        private class DragDropInfo
        {
            public IDragDropTarget Target { get; set; }
        }
    }
}
