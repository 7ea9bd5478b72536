/*
 * Keeps the first column of the splitter's parent grid within width limits and stores its width in
 * the view model. On load the grid is found, the limits are applied and the saved ExplorerWidth is
 * restored. A finished drag writes the column's rendered width back. Main window resizes and
 * ExplorerVisibility changes reapply the limits, and a collapsed explorer shrinks the column to
 * zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using Torrovio.Design.ViewModels;
using Torrovio.Studio.UI.Controls;
using Telerik.Windows.Controls;

namespace Torrovio.Design.UI.UI.Behaviors
{
    public class DesignViewGridSplitterColumnsResizeBehavior : Behavior<TorrovioGridSplitter>
    {
        /// <summary>
        /// Lower bound for column 0 whenever the explorer is not collapsed.
        /// </summary>
        private const double MIN_WIDTH = 300;
        private Grid mGrid;
        /// <summary>
        /// Copy of ExplorerVisibility that ResizeColumns reads; it is set even while mGrid is null,
        /// so a change that arrives before load still takes effect in OnLoaded.
        /// </summary>
        private Visibility mVisibiity = Visibility.Visible;

        public static readonly DependencyProperty ExplorerVisibilityProperty =
            DependencyProperty.Register(nameof(ExplorerVisibility),
                typeof(Visibility),
                typeof(DesignViewGridSplitterColumnsResizeBehavior),
                new PropertyMetadata(Visibility.Visible, OnExplorerVisibilityChanged));

        public Visibility ExplorerVisibility
        {
            get { return (Visibility)GetValue(ExplorerVisibilityProperty); }
            set { SetValue(ExplorerVisibilityProperty, value); }
        }
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
            AssociatedObject.DragCompleted += AssociatedObject_DragCompleted;
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            mGrid = AssociatedObject.GetVisualParent<Grid>();
            ResizeColumns();
            if (AssociatedObject.DataContext is DesignerViewModel viewModel)
            {
                // Restores the width saved by the last drag; the column still renders within the
                // MinWidth and MaxWidth set just above.
                mGrid.ColumnDefinitions[0].Width = new GridLength(viewModel.ExplorerWidth);
            }
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // While RdpRemoteDisconnect is true the handlers stay subscribed, so a later Loaded
            // still runs OnLoaded; otherwise all four subscriptions made in OnAttached are
            // removed.
            if (AssociatedObject.RdpRemoteDisconnect)
            {
                return;
            }
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
            AssociatedObject.DragCompleted -= AssociatedObject_DragCompleted;
            Application.Current.MainWindow.SizeChanged -= MainWindow_SizeChanged;
        }

        private static void OnExplorerVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DesignViewGridSplitterColumnsResizeBehavior behavior)
            {
                behavior.mVisibiity = (Visibility)e.NewValue;
                behavior.ResizeColumns();
            }
        }

        private void AssociatedObject_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (mGrid == null || mGrid.ColumnDefinitions.Count < 1)
            {
                return;
            }
            if (AssociatedObject.DataContext is DesignerViewModel viewModel)
            {
                // Saves the rendered width of column 0 so OnLoaded can restore it.
                viewModel.ExplorerWidth = mGrid.ColumnDefinitions[0].ActualWidth;
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeColumns();
        }

        private void ResizeColumns()
        {
            if (mGrid == null || mGrid.ColumnDefinitions.Count < 1)
            {
                return;
            }

            if (mVisibiity == Visibility.Collapsed)
            {
                // With both limits at 0 the column is hidden whatever its Width is.
                mGrid.ColumnDefinitions[0].MinWidth = 0;
                mGrid.ColumnDefinitions[0].MaxWidth = 0;
                return;
            }

            mGrid.ColumnDefinitions[0].MinWidth = MIN_WIDTH;
            // The upper bound follows the window: a main window 1100 pixels wide gives 1100 / 2.75
            // = 400, so column 0 ranges from 300 to 400.
            mGrid.ColumnDefinitions[0].MaxWidth = Application.Current.MainWindow.ActualWidth / 2.75;
        }
    }
}
