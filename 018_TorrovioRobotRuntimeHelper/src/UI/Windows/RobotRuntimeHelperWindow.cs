/*
 * Hosts the helper's main window, whose two tabs list automations and adapters; the other partial
 * parts of the class fill those tabs. The constructor subscribes to the runtime's ProjectStopped
 * event before building the UI, and that event sets mIsRuntimeClosing, which decides whether
 * closing the window only hides it or tears it down. Until the project stops, every close request
 * minimizes and hides the window so it can be shown again with its state intact. After the project
 * stops, Window_Closed releases the workers, the context-menu items, the adapter tree and the
 * adapter event subscriptions.
 */
#region Using Directives

using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.Services;
using Torrovio.RobotRuntimeHelper.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

#endregion

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    /// <summary>
    /// The main window of the Robot Runtime Helper.
    /// </summary>
    public partial class RobotRuntimeHelperWindow : Window
    {
        # region Private Variables

        /// <summary>
        /// Serializes RefreshAdapters, so only one rebuild of the adapter tree runs at a time.
        /// </summary>
        private readonly object mLock = new object();
        private MenuItemExtended mTsExpandAll;
        private MenuItemExtended mTsExpandParent;
        private MenuItemExtended mTsCollapseAll;
        private MenuItemExtended mTsCollapseParent;
        private BackgroundWorker mStartAdapterWorker;
        private BackgroundWorker mStopAdapterWorker;
        private BackgroundWorker mManualRefreshWorker;

        /// <summary>
        /// Adapters known to be running: seeded when the dropdown is first filled, then kept
        /// current by the Started and Stopped handlers on the UI thread.
        /// </summary>
        private List<IDesignComponent> mLiveAdaptersList = new List<IDesignComponent>();
        private AutomationItemModel mInProgressAutomation;
        /// <summary>
        /// Volatile so that a write from whichever thread raises ProjectStopped is seen by the
        /// close handlers running on the UI thread.
        /// </summary>
        private volatile bool mIsRuntimeClosing;
        private Torrovio.RaltaRix.IRuntimeEvents mRuntimeEvents;
        private readonly IServiceProvider mServiceProvider;
        private readonly RobotRuntimeHelperService mRobotRuntimeHelperService;

        #endregion

        public const string SENSITIVE_DATA_VALUE_COVER = "HIDDEN";

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotRuntimeHelperWindow"/> class.
        /// </summary>
        public RobotRuntimeHelperWindow(RobotRuntimeHelperService robotRuntimeHelperService, IServiceProvider serviceProvider)
        {
            DataContext = new object();
            mRobotRuntimeHelperService = robotRuntimeHelperService;
            mServiceProvider = serviceProvider;
            mRuntimeEvents = serviceProvider.GetService<Torrovio.RaltaRix.IRuntimeEvents>(true);
            // Hooked before InitializeComponent, so the stop notification is in place before any
            // UI exists.
            mRuntimeEvents.ProjectStopped += this.RuntimeHost_ProjectStopped;
            this.InitializeComponent();
            
            // The automation worker must be wired before the automation list is loaded, because a
            // run can start as soon as the list shows items.
            InitializeAutomationControls();
            InitializeApplicationsControls();            
            InitializeAutomationTreeView();
        }

        private void RuntimeHost_ProjectStopped(object sender, EventArgs e)
        {
            // Unsubscribes on the first notification, so this handler runs at most once; from then
            // on a close request really closes the window.
            mRuntimeEvents.ProjectStopped -= RuntimeHost_ProjectStopped;
            mIsRuntimeClosing = true;
        }

        #region Event Handlers
        private void Window_Closing(Object sender, CancelEventArgs e)
        {
            // While the project is still running, the close is cancelled and the window is
            // minimized and hidden, keeping all its loaded state.
            if (!mIsRuntimeClosing)
            {
                this.WindowState = WindowState.Minimized;
                Hide();
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Resources are released only on the real close that follows ProjectStopped.
            if (mIsRuntimeClosing)
            {
                ReleaseResources();
            }
        }

        private void ReleaseResources()
        {
            mStartAdapterWorker = null;
            mStopAdapterWorker = null;
            mAutomationWorker = null;

            mTsExpandAll.Dispose();
            mTsExpandParent.Dispose();
            mTsCollapseAll.Dispose();
            mTsCollapseParent.Dispose();

            trvAdapter.Dispose();
            // Besides unhooking the handlers, this also stops every adapter that is still running.
            ReleaseAdapterEvents();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;

            if (tabControl == null)
                return;

            TabItem tabItem = tabControl.SelectedItem as TabItem;

            if (tabItem == null)
                return;

            // Each tab is filled when it is selected, and both initializers return early once
            // their list holds items, so reselecting a tab does not reload it.
            if (tabItem == tabAutomations)
            {
                InitializeAutomationTreeView();
            }
            else if (tabItem == tabApplications)
            {
                InitializeAdapterTreeView();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => this.WindowState = WindowState.Minimized);
        }
        #endregion
    }
}
