/*
 * Drives the Applications tab, which holds a dropdown of adapters, a tree of the selected
 * adapter's controls and a Start/Stop button. InitializeAdapters fills the dropdown once and
 * subscribes to each adapter's lifecycle events. Selecting an adapter clears the tree, rebuilds it
 * through RefreshAdapters and the recursive AddOrUpdateNode, and resets the button. Start and stop
 * requests go through background workers, and the Started and Stopped handlers marshal back to the
 * UI thread to update mLiveAdaptersList and the button. Tree nodes are looked up by name, so a
 * refresh updates existing nodes in place instead of adding duplicates.
 */
#region Using Directives

using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.UI.Controls;
using Torrovio.RobotRuntimeHelper.UI.Util;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix.Utils.Extensions;
using RaltaRix.Utils;
using System.Diagnostics;
using RaltaRix.RobotInspector;
using System.ComponentModel.Design;
using RaltaRix.Extension.Design;
using System.Linq;

#endregion

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    public partial class RobotRuntimeHelperWindow
    {
        /// <summary>
        /// Creates the start and stop workers and the tree's four context-menu items. The dropdown
        /// stays disabled until InitializeAdapters has added at least one adapter.
        /// </summary>
        private void InitializeApplicationsControls()
        {
            mStartAdapterWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            mStopAdapterWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            mStartAdapterWorker.DoWork += StartAdapterWorker_DoWork;
            mStopAdapterWorker.DoWork += StopAdapterWorker_DoWork;

            mTsExpandAll = new MenuItemExtended("Expand All", TsExpandAll_Click);
            mTsExpandParent = new MenuItemExtended("Expand", TsExpandParent_Click);
            mTsCollapseAll = new MenuItemExtended("Collapse All", TsCollapseAll_Click);
            mTsCollapseParent = new MenuItemExtended("Collapse", TsCollapseParent_Click);
            trvAdapter.ContextMenu.Add(mTsExpandAll);
            trvAdapter.ContextMenu.Add(mTsExpandParent);
            trvAdapter.ContextMenu.Add(mTsCollapseAll);
            trvAdapter.ContextMenu.Add(mTsCollapseParent);

            cbAdapters.IsEnabled = false;

            //Side thread that refreshes the adapter's ObjectView on user demand,
            //keeps the user from immediately getting blocked if the refresh takes too long.
            mManualRefreshWorker = new BackgroundWorker();
            // The refresh touches controls, so the work is posted to the dispatcher. The worker
            // thread waits in Invoke until the rebuild finishes, and only then does
            // RunWorkerCompleted re-enable the button.
            mManualRefreshWorker.DoWork += (object s, DoWorkEventArgs evt) =>
            {
                Dispatcher.Invoke(new Action(() => 
                {
                    btnRefreshAdapter.IsEnabled = false;
                    RefreshAdapters();
                }));
            };
            mManualRefreshWorker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs evt) =>
            {
                Dispatcher.Invoke(new Action(() => btnRefreshAdapter.IsEnabled = true));
            };
        }

        /// <summary>
        /// Initialize / Refresh the Applications Tab
        /// </summary>
        private void InitializeAdapterTreeView()
        {
            try
            {
                // With no adapters, the empty-state control replaces the application panel.
                if (mRobotRuntimeHelperService.Adapters.Count == 0)
                {
                    dckPnlApplication.Visibility = Visibility.Collapsed;
                    CntrlNoApplications.Visibility = Visibility.Visible;
                    return;
                }

                // Returns once the dropdown holds items, so adapters are added and their events
                // subscribed only on the first visit to the tab.
                if (cbAdapters.Items.Count > 0 || mRobotRuntimeHelperService.Adapters.Count == 0)
                    return;

                InitializeAdapters();
            }
            catch (Exception ex)
            {
                mRobotRuntimeHelperService.TraceVerbose(ex.StackTrace);
                MessageBox.Show(this, ex.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Load the selected adapter ObjectView.
        /// </summary>
        private void LoadObjectView()
        {
            // An empty dropdown means there is nothing to load.
            if (cbAdapters.Items.Count == 0)
                return;

            RefreshAdapters();
            // The tree is fully expanded after every rebuild triggered by a selection change.
            trvAdapter.ExpandAll();
        }

        /// <summary>
        /// Initialize all the Adapters.
        /// </summary>
        private void InitializeAdapters()
        {
            foreach (IDesignComponent adapter in mRobotRuntimeHelperService.Adapters)
            {
                // IsMatched records the running state at load time; RefreshAdapters rewrites it on
                // each refresh.
                AdapterItemModel item = new AdapterItemModel { DesignComponent = adapter, IsMatched = adapter.IsRunning };
                cbAdapters.Items.Add(item);

                if (adapter.IsRunning)
                    mLiveAdaptersList.Add(adapter);

                mRobotRuntimeHelperService.TraceVerbose("Adding adapter's events: " + adapter.Name);
                // These are the same four handlers that ReleaseAdapterEvents later removes.
                adapter.Starting += Adapter_Starting;
                adapter.Stopping += Adapter_Stopping;
                adapter.Started += Adapter_Started;
                adapter.Stopped += Adapter_Stopped;
            }

            if (cbAdapters.Items.Count > 0)
            {
                // Setting SelectedIndex raises CbAdapters_SelectionChanged, which builds the first
                // adapter's tree and sets the button text.
                cbAdapters.SelectedIndex = 0;
                cbAdapters.IsEnabled = true;
            }
            else
            {
                dckPnlApplication.Visibility = System.Windows.Visibility.Collapsed;
                CntrlNoApplications.Visibility = System.Windows.Visibility.Visible;
            }

            // Refreshes the items so their display reflects the IsMatched values set above.
            cbAdapters.Items.Refresh();
        }

        /// <summary>
        /// Release the event handle of the Adapter Starting,Stopping, Started and Stopped events.
        /// </summary>
        private void ReleaseAdapterEvents()
        {
            // Walks the same service list that InitializeAdapters subscribed to. Each adapter is
            // unhooked before it is stopped, so its Stopping and Stopped events no longer reach
            // this window.
            foreach (IDesignComponent adapter in mRobotRuntimeHelperService.Adapters)
            {
                adapter.Starting -= Adapter_Starting;
                adapter.Stopping -= Adapter_Stopping;
                adapter.Started -= Adapter_Started;
                adapter.Stopped -= Adapter_Stopped;

                if (adapter.IsRunning)
                    adapter.Stop();
            }
        }

        /// <summary>
        /// Refreshes the selected adapter.
        /// </summary>
        private void RefreshAdapters()
        {
            // Both the manual refresh and a selection change end up here, and the lock keeps their
            // tree edits from interleaving.
            lock (mLock)
            {
                if (cbAdapters == null || cbAdapters.SelectedItem == null || trvAdapter == null)
                {
                    return;
                }

                // Items come only from InitializeAdapters, which adds AdapterItemModel instances,
                // so the cast matches every item in the dropdown.
                AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
                IDesignComponent adapter = selectedAdapter.DesignComponent;
                mRobotRuntimeHelperService.TraceVerbose("LoadAdapterTree started execution, Adapter: " + adapter.Name);
                // The root node is found by adapter name, so it is created only on the first
                // refresh after the tree was cleared.
                TreeViewItemExtended adapterRootNode = trvAdapter.Find(adapter.Name);
                if (adapterRootNode == null)
                {
                    mRobotRuntimeHelperService.TraceVerbose("LoadAdapterTree adding root node for Adapter: " + adapter.Name);
                    adapterRootNode = new TreeViewItemExtended(adapter.Name) { Name = adapter.Name, Tag = adapter };
                    trvAdapter.Items.Add(adapterRootNode);
                }

                //This is here because when it was in the worker thread the dropdown 
                //was not repopulating the isMatched Property.
                foreach (AdapterItemModel item in cbAdapters.Items)
                    item.IsMatched = item.DesignComponent.IsRunning;

                // The root node's match state follows the adapter's running state.
                adapterRootNode.IsMatched = adapter.IsRunning;
                // Fills or updates the children beneath the root, recursing through the whole
                // control hierarchy.
                AddOrUpdateNode(adapter, adapterRootNode, adapter.Name);
                trvAdapter.Refresh();
            }
        }

        /// <summary>
        /// Populate the Adapter ObjectView.
        /// </summary>
        /// <param name="iComponent">Adapter</param>
        /// <param name="inTreeNode">Root level tree node representing the iComponent.</param>
        /// <param name="adapterName">Adapter name</param>
        private void AddOrUpdateNode(IComponent iComponent, TreeViewItemExtended inTreeNode, string adapterName)
        {
            string sInComponentName;
            try
            {
                // The cast throws for components that are not IRobotInspectorControl, and the
                // catch then uses the runtime type name. The name is only used in the trace line
                // below.
                IRobotInspectorControl nInControl = (IRobotInspectorControl)iComponent;
                sInComponentName = nInControl.Name;
            }
            catch
            {
                sInComponentName = iComponent.GetType().ToString();
            }

            mRobotRuntimeHelperService.TraceVerbose("AddNode started execution, IComponent: " + sInComponentName + ", TreeNode: " + inTreeNode.Name);
            // Children that are not IRobotInspectorControl are skipped together with their whole
            // subtree, because recursion happens only for the children that are kept.
            IComponent[] components = HierarchyHelper.GetChildren(iComponent);
            foreach (IComponent component in components)
            {
                IRobotInspectorControl childControl = component as IRobotInspectorControl;

                if (childControl == null)
                    continue;

                mRobotRuntimeHelperService.TraceVerbose($"AddNode processing child control, IControl: {childControl.Name}, Created: {childControl.IsCreated}");
                // A node found by name is reused as it stands. Only when Find returns null is a
                // new node created under inTreeNode, so repeated refreshes update IsMatched
                // without duplicating nodes.
                TreeViewItemExtended childTreeViewItem = trvAdapter.Find(childControl.Name);

                if (childTreeViewItem == null)
                {
                    mRobotRuntimeHelperService.TraceVerbose($"AddNode processing child control as an ADD, IControl: {childControl.Name}, IsCreated: {childControl.IsCreated}");
                    childTreeViewItem = new TreeViewItemExtended(childControl.Name) { Name = childControl.Name, Tag = childControl };
                    inTreeNode.Items.Add(childTreeViewItem);
                }

                // A control that is not yet created shows as unmatched; once IsCreated turns true,
                // the next refresh marks it matched.
                childTreeViewItem.IsMatched = childControl.IsCreated;
                // Recursion depth follows the depth of the control hierarchy.
                AddOrUpdateNode(component, childTreeViewItem, adapterName);
            }
        }
        #region Event Handlers

        /// <summary>
        /// Event handler when the ADAPTER Starts
        /// </summary>
        private void Adapter_Started(object sender, EventArgs e)
        {
            IDesignComponent adapter = sender as IDesignComponent;

            if (adapter == null)
            {
                return;
            }

            // The list edit and the button update run through Dispatcher.Invoke, which keeps every
            // mLiveAdaptersList change on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The Contains check avoids a duplicate entry when the adapter was already
                // recorded as running at load time.
                if (!mLiveAdaptersList.Contains(adapter))
                    mLiveAdaptersList.Add(adapter);

                //Update the Application Tab Start Stop button
                UpdateStartStopButton();
            }));
            
            mRobotRuntimeHelperService.TraceVerbose(adapter.Name + " adapter started.");
        }

        /// <summary>
        /// Event handler when the ADAPTER Stopping
        /// </summary>
        private void Adapter_Stopping(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IDesignComponent adapter = sender as IDesignComponent;
            if (adapter == null)
            {
                return;
            }
            
            // Only traces the event. e.Cancel is never set, so this handler never vetoes a stop;
            // the same holds for Adapter_Starting.
            mRobotRuntimeHelperService.TraceVerbose(adapter.Name + " adapter stopping...");
        }

        /// <summary>
        /// Event handler when the ADAPTER Starting
        /// </summary>
        private void Adapter_Starting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IDesignComponent adapter = sender as IDesignComponent;

            if (adapter == null)
            {
                return;
            }

            mRobotRuntimeHelperService.TraceVerbose(adapter.Name + " adapter starting...");
        }

        /// <summary>
        /// Event handler when the ADAPTER Stopped
        /// </summary>    
        private void Adapter_Stopped(object sender, EventArgs e)
        {
            IDesignComponent adapter = sender as IDesignComponent;

            if (adapter == null)
            {
                return;
            }

            this.Dispatcher.Invoke(new Action(() => 
            {
                // Remove does nothing when the adapter is not in the list.
                mLiveAdaptersList.Remove(adapter);

                //Update the Application Tab Start Stop button
                UpdateStartStopButton();
            }));

            mRobotRuntimeHelperService.TraceVerbose(adapter.Name + " adapter stopped.");
        }

        /// <summary>
        /// Background worker to start the ADAPTER in a thread.
        /// </summary>
        private void StartAdapterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                mRobotRuntimeHelperService.TraceVerbose($"bStartAdapter_DoWork started execution, Argument: {e.Argument}");
                // The argument is the adapter that StartAdapter passed to RunWorkerAsync, so the
                // start runs on the worker thread.
                IDesignComponent adapter = e.Argument as IDesignComponent;
                if (adapter == null)
                {
                    return;
                }

                // IsRunning is checked again because the adapter may have started between the
                // click and the moment the worker runs.
                if (!adapter.IsRunning)
                {
                    adapter.Start();
                }
            }
            catch (Exception ex)
            {
                mRobotRuntimeHelperService.TraceVerbose($"Exception in started adapter {((cbAdapters.SelectedItem as AdapterItemModel).DesignComponent)}: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Background worker to stop the ADAPTER in a thread.
        /// </summary>
        private void StopAdapterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The stop is posted to the UI thread, so adapter.Stop runs there. The adapter is
            // resolved from the dropdown selection at that moment, because the stop worker
            // receives no argument.
            this.Dispatcher.Invoke(new Action(() =>
            {
                IDesignComponent adapter = mRobotRuntimeHelperService.GetAdapter((cbAdapters.SelectedItem as AdapterItemModel).DesignComponent.UniqueId);
                if (adapter.IsRunning)
                {
                    adapter.Stop();
                }
            }));
        }

        /// <summary>
        /// Event handler for the Start/Stop button click event.
        /// </summary>
        private void BtnStartStopAdapter_Click(object sender, RoutedEventArgs e)
        {
            // The button's current text picks the action; UpdateStartStopButton keeps that text at
            // either "Start" or "Stop".
            if (btnStartStopAdapter.Content.Equals("Start"))
                StartAdapter();
            else
                StopAdapter();
        }

        /// <summary>
        /// Main function to start the ADAPTER 
        /// </summary>
        private void StartAdapter()
        {
            try
            {
                AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
                if (selectedAdapter == null || selectedAdapter.DesignComponent == null)
                {
                    return;
                }

                IDesignComponent component = selectedAdapter.DesignComponent;

                if (component == null)
                {
                    return;
                }

                // The adapter is resolved through the service by UniqueId instead of using the
                // dropdown's component directly; if the service no longer knows it, nothing
                // happens.
                IDesignComponent adapter = mRobotRuntimeHelperService.GetAdapter(component.UniqueId);
                if (adapter == null)
                {
                    return;
                }

                // Already running: the request ends with an information message and the button is
                // left as it is.
                if (adapter.IsRunning)
                {
                    MessageBox.Show(this, adapter.Name + " adapter is already running.", "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // After the request is queued the button stays disabled. It is enabled again only
                // by UpdateStartStopButton, which the Started and Stopped handlers and a selection
                // change call.
                if (!mStartAdapterWorker.IsBusy)
                    mStartAdapterWorker.RunWorkerAsync(adapter);

                btnStartStopAdapter.IsEnabled = false;
            }
            catch (Exception ex)
            {
                mRobotRuntimeHelperService.TraceVerbose("Exception in started adapter " + (cbAdapters.SelectedItem as AdapterItemModel).DesignComponent + ": " + ex.StackTrace);
                MessageBox.Show(this, ex.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Main function to stop the ADAPTER 
        /// </summary>
        private void StopAdapter()
        {
            try
            {
                AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
                if (selectedAdapter == null || selectedAdapter.DesignComponent == null)
                {
                    return;
                }

                IDesignComponent component = selectedAdapter.DesignComponent;

                if (component == null)
                {
                    return;
                }

                IDesignComponent adapter = mRobotRuntimeHelperService.GetAdapter(component.UniqueId);

                if (adapter == null)
                {
                    return;
                }

                // Mirrors StartAdapter: an adapter that is not running ends with an information
                // message.
                if (!adapter.IsRunning)
                {
                    MessageBox.Show(this, adapter.Name + " adapter is not running, cannot stop.", "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The stop worker is run without an argument; StopAdapterWorker_DoWork reads the
                // selection itself.
                if (!mStopAdapterWorker.IsBusy)
                    mStopAdapterWorker.RunWorkerAsync();

                btnStartStopAdapter.IsEnabled = false;
            }
            catch (Exception ex)
            {
                mRobotRuntimeHelperService.TraceVerbose("Exception in stopping adapter " + (cbAdapters.SelectedItem as AdapterItemModel).DesignComponent + ": " + ex.StackTrace);
                MessageBox.Show(this, ex.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Event handler for the Refresh Button.
        /// </summary>
        private void BtnRefreshAdapter_Click(object sender, RoutedEventArgs e)
        {
            AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
            if (selectedAdapter == null || selectedAdapter.DesignComponent == null)
            {
                return;
            }

            IDesignComponent component = selectedAdapter.DesignComponent;

            if (component == null)
            {
                return;
            }

            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException on a busy worker;
            // the refresh disables this button while the work runs.
            mManualRefreshWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Event handler When a new adapter selected in Adapter dropdown.
        /// </summary>
        private void CbAdapters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
            if (selectedAdapter == null || selectedAdapter.DesignComponent == null)
            {
                return;
            }

            // Clearing the tree forces the new adapter's root and children to be built from
            // scratch. The context menu is closed because the nodes it targeted are gone.
            trvAdapter.Items.Clear();
            trvAdapter.IsContextMenuOpen = false;

            LoadObjectView();
            UpdateStartStopButton();
        }

        /// <summary>
        /// Update the Start/STop button based on the state of the selected adapter in Adapter dropdown.
        /// </summary>
        private void UpdateStartStopButton()
        {
            AdapterItemModel selectedAdapter = cbAdapters.SelectedItem as AdapterItemModel;
            if (selectedAdapter == null || selectedAdapter.DesignComponent == null)
            {
                return;
            }

            // Every state update re-enables the button that StartAdapter or StopAdapter disabled.
            btnStartStopAdapter.IsEnabled = true;
            if (selectedAdapter.DesignComponent.IsRunning)
            {
                btnStartStopAdapter.Content = "Stop";
            }
            else
            {
                btnStartStopAdapter.Content = "Start";
            }
        }

        /// <summary>
        /// Event handler for the Expand All menu event
        /// </summary>    
        private void TsExpandAll_Click(object sender, EventArgs e)
        {
            trvAdapter.ExpandAll();
        }

        /// <summary>
        /// Event handler for the Expand menu event
        /// </summary>    
        private void TsExpandParent_Click(object sender, EventArgs e)
        {
            // Expand and Collapse act only on the selected node and do nothing when no node is
            // selected.
            if (trvAdapter.SelectedItem == null)
                return;
            trvAdapter.Expand(trvAdapter.SelectedItem);
        }

        /// <summary>
        /// Event handler for the Collapse All menu event
        /// </summary>    
        private void TsCollapseAll_Click(object sender, EventArgs e)
        {
            trvAdapter.CollapseAll();
        }

        /// <summary>
        /// Event handler for the Collapse menu event
        /// </summary>    
        private void TsCollapseParent_Click(object sender, EventArgs e)
        {
            if (trvAdapter.SelectedItem == null)
                return;
            trvAdapter.Collapse(trvAdapter.SelectedItem);
        }

        /// <summary>
        /// Clears the automation selection when a click lands on empty space in the list. The loop
        /// walks up the visual tree from OriginalSource, stopping at lvAutomations, and keeps the
        /// selection if any ancestor is a ListViewItem. For example, a click on the scrollbar thumb
        /// reaches lvAutomations without passing a ListViewItem, so the selection is cleared.
        /// </summary>
        private void LvAutomations_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sender != originalsender as Listview also injects events into controls internally, this can also be the thumb of the scrollbar for example.
            if (!(e.OriginalSource is System.Windows.Media.Visual originalSource))
            {
                return;
            }

            DependencyObject parent = originalSource;
            while (parent != null && parent != lvAutomations)
            {
                if (parent is ListViewItem)
                {
                    return;
                }

                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            lvAutomations.SelectedItem = null;
        }


        #endregion
    }
}
