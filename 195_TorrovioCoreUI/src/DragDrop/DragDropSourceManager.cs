/*
 * Makes any FrameworkElement a drag source through the attached Source property, which holds an
 * IDragDropSource. A static dictionary keyed by element keeps each element's source and its
 * mouse-down point. The property change registers the element, Loaded wires the mouse and drag
 * events, and Unloaded unwires them. A press records the point, and a move past the system drag
 * distance with the button held fetches format and data from the source and runs DoDragDrop. Only
 * a completed Move is reported through IDragDropSourceCallback, and releasing the button or
 * cancelling resets the point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Core.UI.DragDrop
{
    /// <summary>
    /// https://stackoverflow.com/questions/2474891/is-there-a-way-to-cancel-a-drag
    /// Left mouse button pressed to select the item and move the mouse for DoDelegatedDrop, then
    /// tap Esc to trigger the application continue to drag
    /// </summary>
    public static class DragDropSourceManager
    {
        /// <summary>
        /// Dictionary keys hold registered elements alive; entries are removed only in OnUnloaded,
        /// and not while IsRdpRemoteDisconnect returns true.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, DragDropInfo> mElements = new Dictionary<FrameworkElement, DragDropInfo>();
        /// <summary>
        /// (0,0) means no press is pending, and IsEmpty tests for exactly that value.
        /// </summary>
        private static Point mEmptyPoint = new Point(0, 0);
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached
            (
            "Source", typeof(IDragDropSource), typeof(DragDropSourceManager), new PropertyMetadata(null, SourcePropertyChanged)
            );

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static IDragDropSource GetSource(DependencyObject obj)
        {
            return (IDragDropSource)obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, IDragDropSource value)
        {
            obj.SetValue(SourceProperty, value);
        }

        private static void SourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // A first non-null source on a non-designer element registers it and subscribes
            // Loaded; a later change on an already registered element only swaps the source; null
            // changes nothing.
            if (e.NewValue is IDragDropSource source)
                if (dependencyObject is FrameworkElement element && !mElements.ContainsKey(element) && !DesignerProperties.GetIsInDesignMode(element))
                {
                    //avoid multiple events
                    element.Loaded -= OnLoaded;
                    element.Loaded += OnLoaded;
                    mElements.Add(element, new DragDropInfo { Source = source });
                }
                else if (dependencyObject is FrameworkElement registered && mElements.TryGetValue(registered, out DragDropInfo registeredInfo))
                    registeredInfo.Source = source;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            // After Unloaded removed the entry, a reload re-registers the element from its
            // still-attached Source before events are wired again.
            if (sender is FrameworkElement loaded && !mElements.ContainsKey(loaded) && GetSource(loaded) is IDragDropSource loadedSource)
                mElements.Add(loaded, new DragDropInfo { Source = loadedSource });

            if (sender is FrameworkElement element && mElements.ContainsKey(element))
            {
                //signal up/down are not good for multiple selection ListView
                element.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
                element.PreviewMouseMove += OnMouseMove;
                element.QueryContinueDrag += OnQueryContinueDrag;

                element.DragLeave += OnDragLeave;
                element.Unloaded += OnUnloaded;
            }
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (!info.Source.CanDragData())
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && mElements.ContainsKey(element))
            {
                element.Unloaded -= OnUnloaded;
                element.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp -= OnMouseLeftButtonUp;
                element.PreviewMouseMove -= OnMouseMove;
                element.QueryContinueDrag -= OnQueryContinueDrag;

                element.DragLeave -= OnDragLeave;

                // When IsRdpRemoteDisconnect returns true the entry is kept though handlers are
                // detached, and the next Loaded rewires them from it.
                if (!element.IsRdpRemoteDisconnect())
                {
                    mElements.Remove(element);
                }
            }
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (info == null)
                return;

            // Here and in OnMouseMove GetPosition(null) is used, so start and current points share
            // one coordinate space.
            info.StartingPoint = e.GetPosition(null);
        }

        private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (info == null)
                return;

            info.StartingPoint = mEmptyPoint;
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            DragDropInfo info = GetDragDropInfo(sender);
            if (info == null)
                return;

            if (info.StartingPoint.IsEmpty())
                return;

            Point position = e.GetPosition(null);
            // A press at (100,50) and move to (103,58) give vector (-3,-8); with minimum drag
            // distances of 4, |-8| exceeds, so the drag starts, since either axis alone suffices.
            Vector vector = info.StartingPoint - position;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(vector.X) > SystemParameters.MinimumHorizontalDragDistance
                   || Math.Abs(vector.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // A refusing source, empty format or null data returns without clearing the
                    // point, so the next move asks again.
                    if (!info.Source.CanDragData())
                        return;

                    info.Source.GetData(out string format, out object data);
                    if (string.IsNullOrEmpty(format) || data == null)
                        return;

                    DataObject dataObject = new DataObject(format, data);
                    // DoDragDrop blocks until the drop completes or is cancelled and returns the
                    // effect the target chose.
                    DragDropEffects dragDropEffects = System.Windows.DragDrop.DoDragDrop((FrameworkElement)sender, dataObject, DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move);
                    // Copy, Scroll and None end here; only Move reaches the callback.
                    if (dragDropEffects != DragDropEffects.Move)
                        return;

                    if (info.Source is IDragDropSourceCallback dragCallback)
                        dragCallback.OnDropData(format, data);
                }
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                //cancel the starting point because of (Mouse up -> left button down)
                info.StartingPoint = mEmptyPoint;
            }
        }

        private static void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            //Cancelled drag
            if (e.Action == DragAction.Cancel || e.EscapePressed)
            {
                DragDropInfo info = GetDragDropInfo(sender);
                if (info == null)
                    return;

                info.StartingPoint = mEmptyPoint;
                // Clearing the point stops the next move from restarting a drag, and the cursor
                // override is dropped.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns null for non-elements and for elements not registered or already removed.
        /// </summary>
        private static DragDropInfo GetDragDropInfo(object sender)
        {
            if (sender is FrameworkElement element)
                if (!mElements.ContainsKey(element))
                    return null;
                else
                    return mElements[element];

            return null;
        }

        private static bool IsEmpty(this Point point)
        {
            return point.X == 0d && point.Y == 0d;
        }

        /// <summary>
        /// Per-element state: the current source and the last left-press point, or mEmptyPoint when
        /// none.
        /// </summary>
        private class DragDropInfo
        {
            public IDragDropSource Source { get; set; }
            public Point StartingPoint { get; set; } = mEmptyPoint;
        }
    }
}
