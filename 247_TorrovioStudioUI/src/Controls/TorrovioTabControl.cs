/*
 * Extends the Telerik tab control with two opt-in behaviours: shrinking tab text to share the
 * width whenever the main window resizes, and pinning the selected tab while IsSelectionLocked is
 * true. Resizing hooks the main window's SizeChanged between Loaded and Unloaded and runs
 * AdjustTabs on each change. Locking captures SelectedIndex when the flag turns on, and
 * OnSelectionChanged reverts any other selection until the flag is cleared. Items are wrapped in
 * TorrovioTabItem containers, and AdjustTabs writes their TextMaxWidth.
 */
namespace Torrovio.Studio.UI.Controls {

    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.UI.Behaviors;
    using System.Windows;
    using Telerik.Windows.Controls;

    public class TorrovioTabControl : RadTabControl, IRdpSessionAwareControl {
        /// <summary>
        /// When false, AdjustTabs returns at once, so window resizes leave tab text widths alone.
        /// </summary>
        public static readonly DependencyProperty ResizeOverflowingTabsProperty =
            DependencyProperty.Register("ResizeOverflowingTabs",
            typeof(bool),
            typeof(TorrovioTabControl),
            new PropertyMetadata(default(bool))
        );

        public static readonly DependencyProperty IsSelectionLockedProperty =
            DependencyProperty.Register("IsSelectionLocked",
            typeof(bool),
            typeof(TorrovioTabControl),
            new PropertyMetadata(false, OnIsSelectionLockedChanged)
        );

        public bool ResizeOverflowingTabs {
            get {
                return (bool)GetValue(ResizeOverflowingTabsProperty);
            }

            set {
                SetValue(ResizeOverflowingTabsProperty, value);
            }
        }

        public bool IsSelectionLocked {
            get {
                return (bool)GetValue(IsSelectionLockedProperty);
            }
            set {
                SetValue(IsSelectionLockedProperty, value);
            }
        }

        /// <summary>
        /// Index restored while locked. A value of -1 means nothing was captured, which turns the
        /// revert in OnSelectionChanged off. While unlocked it follows SelectedIndex.
        /// </summary>
        private int mLockedSelectedIndex = -1;

        public TorrovioTabControl() {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Opts this control into RdpSessionSupport. RdpRemoteDisconnect below belongs to the
            // IRdpSessionAwareControl contract.
            RdpSessionSupport.SetEnabled(this, true);
        }

        public bool RdpRemoteDisconnect {
            get;
            set;
        }

        protected virtual void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if (System.Windows.Application.Current?.MainWindow != null) {
                System.Windows.Application.Current.MainWindow.SizeChanged += TorrovioTabControl_SizeChanged;
            }
        }

        /// <summary>
        /// Detaches the same handler added in OnLoaded, so the main window's event stops holding a
        /// reference to this control once it leaves the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) {
            if (System.Windows.Application.Current?.MainWindow != null) {
                System.Windows.Application.Current.MainWindow.SizeChanged -= TorrovioTabControl_SizeChanged;
            }
        }

        private void TorrovioTabControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            AdjustTabs();
        }

        private static void OnIsSelectionLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is TorrovioTabControl control && (bool)e.NewValue) {
                // When locking, capture the current selection so we can restore it
                // if something tries to change the selection while locked.
                control.mLockedSelectedIndex = control.SelectedIndex;
            }
        }

        /// <summary>
        /// Splits ActualWidth evenly over all items and caps each tab's text at that share minus
        /// 55. For example, 600 wide with 4 tabs gives 150 each and a text limit of 95. The first
        /// tab, at index 0, is skipped and keeps its own width.
        /// </summary>
        public void AdjustTabs() {
            if (!this.ResizeOverflowingTabs) {
                return;
            }

            double tabWidth = this.ActualWidth / this.Items.Count;
            for (int i = 0; i < this.Items.Count; i++) {
                if (i != 0) {
                    var item = this.Items[i];
                    TorrovioTabItem tabItem = (TorrovioTabItem)this.ItemContainerGenerator.ContainerFromItem(item);
                    tabItem.TextMaxWidth = tabWidth - 55;
                }
            }
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e) {
            // A reverted change sets SelectedIndex back, which raises this method again. That
            // second pass matches the captured index and falls through to the base call.
            if (IsSelectionLocked && mLockedSelectedIndex >= 0 && SelectedIndex != mLockedSelectedIndex) {
                // Revert the selection change by restoring the previous item
                e.Handled = true;
                SelectedIndex = mLockedSelectedIndex;
                return;
            }

            // allow selection changes to track index/item bindings while unlocked
            if (!IsSelectionLocked) {
                mLockedSelectedIndex = SelectedIndex;
            }

            base.OnSelectionChanged(e);
        }

        protected override DependencyObject GetContainerForItemOverride() {
            return new TorrovioTabItem(this);
        }

        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is TorrovioTabItem;
        }
    }

}
