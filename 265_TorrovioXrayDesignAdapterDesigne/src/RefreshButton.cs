using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// Interaction logic for RefreshButton.xaml
    /// </summary>
    public partial class RefreshButton : UserControl
    {
        /// <summary>
        /// Raised when the user clicks the refresh button.
        /// </summary>
        public event EventHandler<EventArgs> Refreshing;

        #region Constructor (s)

        public RefreshButton()
        {
            InitializeComponent();
        }

        #endregion
        #region Event handler (s)

        /// <summary>
        /// Handles the click event of the refresh button.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Data about the event.</param>
        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            this.ToggleRefreshWorking(true);

            // A synchronous Invoke at Render priority first runs pending work of that priority and
            // higher. This lets the working image paint before OnRefreshing holds the UI thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, mEmptyDelegate);
            // Handlers run synchronously on the UI thread, so the working image stays shown until
            // all of them return.
            this.OnRefreshing();

            // Runs only if no Refreshing handler throws. Otherwise the working image remains
            // visible.
            this.ToggleRefreshWorking(false);
        }
        /// <summary>
        /// A shared no-op. Only the dispatcher round trip matters, not the delegate's body.
        /// </summary>
        private static Action mEmptyDelegate = delegate () { };

        /// <summary>
        /// Raises the refreshing event.
        /// </summary>
        private void OnRefreshing()
        {
            Refreshing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Toggles showing/hding the images indicating whether work is being performed or not.
        /// </summary>
        /// <param name="isWorking">true to show the working image and hide the refresh image.</param>
        private void ToggleRefreshWorking(Boolean isWorking)
        {
            // Exactly one of the two images is visible at any time.
            this.imgRefreshDiagnostics.Visibility = (!isWorking ? Visibility.Visible : Visibility.Collapsed);
            this.imgRefreshDiagnosticsWorking.Visibility = (isWorking ? Visibility.Visible : Visibility.Collapsed);
        }

        #endregion
    }
}
