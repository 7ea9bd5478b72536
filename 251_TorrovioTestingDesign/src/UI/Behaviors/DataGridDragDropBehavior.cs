/*
 * Starts a drag-and-drop from the rows of a DataGrid. Three preview mouse handlers share the press
 * position and a dragging flag. Button-down arms the flag only on a data row, and a move past the
 * system drag threshold then asks the grid's DataContext, as an IDragDropSource, for a format and
 * payload and starts DoDragDrop. Button-up, or a move without the button pressed, disarms the
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.DragDrop;

namespace Torrovio.Testing.Design.UI.Behaviors
{
    public class DataGridDragDropBehavior : Behavior<DataGrid>
    {
        private Point mStartPoint;
        private bool mIsDragging;

        /// <summary>
        /// Handlers are kept in fields so OnDetaching removes the same delegate instances that
        /// OnAttached added.
        /// </summary>
        private readonly MouseButtonEventHandler mMouseDownHandler;
        private readonly MouseEventHandler mMouseMoveHandler;
        private readonly MouseButtonEventHandler mMouseUpHandler;

        public DataGridDragDropBehavior()
        {
            mMouseDownHandler = OnPreviewMouseLeftButtonDown;
            mMouseMoveHandler = OnPreviewMouseMove;
            mMouseUpHandler = OnPreviewMouseLeftButtonUp;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Use previews so we can start a drag before the grid's default selection behavior cancels it.
            AssociatedObject.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, mMouseDownHandler, true);
            // Passing true also delivers events already marked handled by the grid or its cells.
            AssociatedObject.AddHandler(UIElement.PreviewMouseMoveEvent, mMouseMoveHandler, true);
            AssociatedObject.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, mMouseUpHandler, true);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, mMouseDownHandler);
            AssociatedObject.RemoveHandler(UIElement.PreviewMouseMoveEvent, mMouseMoveHandler);
            AssociatedObject.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, mMouseUpHandler);
            base.OnDetaching();
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mIsDragging = false;

            if (!IsOnDataRow(e.OriginalSource))
            {
                return;
            }

            // Press and move positions are both taken relative to null, so subtracting them gives
            // the pointer's travel between the two events.
            mStartPoint = e.GetPosition(null);
            mIsDragging = true;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mIsDragging = false;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A move with the button released also disarms, which covers a button-up that never
            // reached this grid.
            if (!mIsDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                mIsDragging = false;
                return;
            }

            var currentPoint = e.GetPosition(null);
            var diff = mStartPoint - currentPoint;

            // The move is ignored only while both axes stay within the system minimum. With a
            // minimum of 4, a move of (3, 3) is ignored while a move of (5, 0) starts the drag.
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            if (AssociatedObject.DataContext is not IDragDropSource dragDropSource || !dragDropSource.CanDragData())
            {
                mIsDragging = false;
                return;
            }

            // An empty format or a null payload cancels the drag instead of building a DataObject
            // without usable content.
            dragDropSource.GetData(out var format, out var data);
            if (string.IsNullOrWhiteSpace(format) || data is null)
            {
                mIsDragging = false;
                return;
            }

            var dataObject = new DataObject(format, data);
            // DoDragDrop runs until the drop completes or is cancelled. The flag stays set
            // afterwards, so it is cleared by the next button-up or the next move with the button
            // released.
            DragDrop.DoDragDrop(AssociatedObject, dataObject, DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy);
        }

        // Drag only starts for actual data rows to avoid hijacking header sorting/reordering.
        private bool IsOnDataRow(object originalSource)
        {
            if (originalSource is not DependencyObject dependencyObject)
            {
                return false;
            }

            return ItemsControl.ContainerFromElement(AssociatedObject, dependencyObject) is DataGridRow;
        }
    }
}
