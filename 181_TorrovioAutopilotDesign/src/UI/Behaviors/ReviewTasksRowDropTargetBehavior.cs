/*
 * Turns a row element into a drop target by delegating to the IDragDropTarget exposed as the
 * DataContext of the nearest ItemsControl above the row. Preview drag handlers are attached on
 * Loaded and removed on Unloaded and on detaching. The target is looked up again on each Loaded.
 * Each drag event asks the target whether the row's own DataContext can accept the dragged data,
 * sets the allowed effects accordingly, and marks the event handled. A drop is forwarded only when
 * that check passes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.DragDrop;

namespace Torrovio.Autopilot.Design.UI.Behaviors
{
    public class ReviewTasksRowDropTargetBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op, so this also works when Loaded never
        /// fired.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
            Unsubscribe();
            base.OnDetaching();
        }

        /// <summary>
        /// Handlers follow Loaded and Unloaded, so an element that is unloaded and loaded again
        /// holds only one subscription at a time. The target is resolved again because the row's
        /// ancestors may have changed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Subscribe();
            mDropTarget = ResolveDropTarget();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            AssociatedObject.PreviewDragEnter += OnPreviewDragEnterOrOver;
            AssociatedObject.PreviewDragOver += OnPreviewDragEnterOrOver;
            AssociatedObject.PreviewDrop += OnPreviewDrop;
        }

        private void Unsubscribe()
        {
            AssociatedObject.PreviewDragEnter -= OnPreviewDragEnterOrOver;
            AssociatedObject.PreviewDragOver -= OnPreviewDragEnterOrOver;
            AssociatedObject.PreviewDrop -= OnPreviewDrop;
        }

        private IDragDropTarget ResolveDropTarget()
        {
            DependencyObject current = AssociatedObject;
            while (current != null)
            {
                // The step to the parent comes before the test, so the associated element itself
                // is never considered. The search stops at the first ItemsControl ancestor, even
                // when that ancestor's DataContext is not an IDragDropTarget, and then yields
                // null.
                current = VisualTreeHelper.GetParent(current);
                if (current is ItemsControl itemsControl)
                {
                    return itemsControl.DataContext as IDragDropTarget;
                }
            }

            // Reached when there is no ItemsControl ancestor; with a null target, the drag
            // handlers below do nothing.
            return null;
        }

        private void OnPreviewDragEnterOrOver(object sender, DragEventArgs e)
        {
            IDragDropTarget target = mDropTarget;
            if (target == null)
            {
                return;
            }

            object targetData = AssociatedObject.DataContext;
            // Enter and over both ask the target again on every event, so the effects follow the
            // current row and data.
            if (target.CanDropData(targetData, e.Data))
            {
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            // Marked handled in both branches, so elements further along the route do not run
            // their own handlers for this event unless those handlers are registered for handled
            // events.
            e.Handled = true;
        }

        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            IDragDropTarget target = mDropTarget;
            if (target == null)
            {
                return;
            }

            object targetData = AssociatedObject.DataContext;
            // CanDropData is checked again at drop time, and the event is marked handled even when
            // nothing is dropped.
            if (target.CanDropData(targetData, e.Data))
            {
                target.DropData(targetData, e.Data);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Null until the first Loaded, and null whenever resolution finds no target; every drag
        /// handler reads it.
        /// </summary>
        private IDragDropTarget mDropTarget;
    }
}
