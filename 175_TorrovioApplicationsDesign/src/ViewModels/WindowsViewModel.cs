/*
 * Shows a Windows adapter's processes and windows as a searchable tree, puts the selected node's
 * target into a property grid, and offers commands to expand, copy, create controls, test target
 * methods and exclude processes. Initialize must run first: it takes services from the adapter's
 * site, hands the shared mWindowNodes collection to the process management service and builds the
 * filtered view over it. ListWindowsExecute rebuilds the roots from pending created and destroyed
 * window data and selects the first root. Setting SearchText re-runs the view filter, which marks
 * nodes visible or expanded and records the first match to select. Selecting a node rebuilds the
 * exclusion menus, and running an exclusion prunes matching entries from them.
 */
#region

using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof(WindowsViewModel), ServiceType.Transient, SupportedContainers.Wpf)]
    public class WindowsViewModel : DesignComponentChildViewModel
    {
        private readonly IProcessManagementService mProcessManagementService;
        private readonly IProcessExclusionService mProcessExclusionService;
        private readonly IClipboardService mClipboardService;
        private ITargetDesignerContainer mTargetDesignerContainer;
        private ITargetFactoryService mTargetFactoryService;
        private IWindowsAdapter mWindowsAdapter;
        /// <summary>
        /// Root nodes, one per process data entry; the same instance is given to the process
        /// management service and used as the view source, so it is only cleared and refilled,
        /// never replaced.
        /// </summary>
        private ObservableCollection<WindowTreeNode> mWindowNodes = new ObservableCollection<WindowTreeNode>();
        private CollectionViewSource mWindowNodesViewSource;
        private WindowTreeNode mSelectedNode;
        /// <summary>
        /// First node matched during the latest filter pass; SearchText resets it before refreshing
        /// the view and reads it afterwards.
        /// </summary>
        private WindowTreeNode mFoundTypeItem;
        private object mSelectedObject;
        private string mSearchText;
        private bool mIsProgressVisible;
        private bool mIsProcessNodeSelected;
        private int mProgressValue;
        private int mMaximumProgress;
        private ICollectionView mWindowNodesView;
        private bool mEnableGrouping;
        private PropertyGridViewType mPropertyGridView;
        private bool mIsStandardView;
        /// <summary>
        /// Starts true and gates both CanCreateControl and CanExcludeProcess.
        /// </summary>
        private bool mDesigning = true;

        /// <summary>
        /// Both menus are cleared and rebuilt on every selection change: one entry per factory that
        /// does not yet exclude the selected process, plus a final entry for the adapter.
        /// </summary>
        public ObservableCollection<ProcessExclusionModel> ExcludeByNameMenuItems { get; } = new ObservableCollection<ProcessExclusionModel>();
        public ObservableCollection<ProcessExclusionModel> ExcludeByCommandLineMenuItems { get; } = new ObservableCollection<ProcessExclusionModel>();

        [ExcludeFromCodeCoverage]
        public WindowsViewModel()
        {
            mWindowNodesViewSource = new CollectionViewSource { Source = mWindowNodes };
            WindowNodesView = mWindowNodesViewSource.View;
        }

        /// <summary>
        /// Commands are created here, but the view source is created only in InitializeWithAdapter,
        /// so SearchText must not be set before Initialize has run.
        /// </summary>
        public WindowsViewModel(
            IEventAggregator eventAggregator,
            ICommandFactory commandFactory,
            IProcessManagementService processManagementService,
            IProcessExclusionService processExclusionService,
            IClipboardService clipboardService)
            : base(eventAggregator)
        {
            mProcessManagementService = processManagementService;
            mProcessExclusionService = processExclusionService;
            mClipboardService = clipboardService;

            ListWindowsCommand = commandFactory.CreateCommand(ListWindowsExecute);
            ExpandAllCommand = commandFactory.CreateCommand(ExpandAllExecute, CanExecuteNodeCommand);
            CopySubtreeCommand = commandFactory.CreateCommand(CopySubtreeExecute, CanExecuteNodeCommand);
            CreateControlCommand = commandFactory.CreateCommand(CreateControlExecute, CanCreateControl);
            TestTargetMethodsCommand = commandFactory.CreateCommand(TestTargetMethodsExecute);
            SelectedNodeChangedCommand = commandFactory.CreateCommand(SelectedNodeChangedExecute);
            ViewCommand = commandFactory.CreateCommand(ViewExecute);
            SortCommand = commandFactory.CreateCommand(SortExecute);
            // Typed commands; CanExcludeProcess rejects a null request before the exclusion
            // service is consulted.
            ExcludeProcessByNameCommand = commandFactory.CreateCommand<ProcessExclusionRequest>(ExcludeProcessByNameExecute, CanExcludeProcess);
            ExcludeProcessByCommandLineCommand = commandFactory.CreateCommand<ProcessExclusionRequest>(ExcludeProcessByCommandLineExecute, CanExcludeProcess);
        }

        protected internal Type TabModelType => typeof(WindowsTab);

        protected internal IAdapterDesignerTabManager AdapterDesignerTabManager { get; private set; }

        public string SearchText
        {
            get => mSearchText;
            set
            {
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));

                // Reset so the refresh records the first match of the new text. Refresh runs
                // OnFilter over every root, depth first. Afterwards the first match is selected,
                // or the selection is cleared. Example: roots "explorer" (child "Notepad") and
                // "cmd"; searching "pad" selects "Notepad".
                mFoundTypeItem = null;
                mWindowNodesViewSource.View.Refresh();
                if (mFoundTypeItem != null)
                    SelectedNode = mFoundTypeItem;
                else
                    SelectedNode = null;
            }
        }

        public bool IsProgressVisible
        {
            get => mIsProgressVisible;
            set
            {
                mIsProgressVisible = value;
                RaisePropertyChanged(nameof(IsProgressVisible));
            }
        }

        public int ProgressValue
        {
            get => mProgressValue;
            set
            {
                mProgressValue = value;
                RaisePropertyChanged(nameof(ProgressValue));
            }
        }

        public int MaximumProgress
        {
            get => mMaximumProgress;
            set
            {
                mMaximumProgress = value;
                RaisePropertyChanged(nameof(MaximumProgress));
            }
        }

        public WindowTreeNode SelectedNode
        {
            get => mSelectedNode;
            set
            {
                mSelectedNode = value;
                RaisePropertyChanged(nameof(SelectedNode));
                // Every selection change recomputes SelectedObject, so the property grid gets
                // either a live target or null.
                UpdateSelectedObject();
            }
        }

        public object SelectedObject
        {
            get => mSelectedObject;
            set
            {
                mSelectedObject = value;
                RaisePropertyChanged(nameof(SelectedObject));
            }
        }

        public bool IsProcessNodeSelected
        {
            get => mIsProcessNodeSelected;
            set
            {
                mIsProcessNodeSelected = value;
                RaisePropertyChanged(nameof(IsProcessNodeSelected));
            }
        }

        public ICollectionView WindowNodesView
        {
            get => mWindowNodesView;
            set
            {
                mWindowNodesView = value;
                RaisePropertyChanged(nameof(WindowNodesView));
            }
        }

        public bool EnableGrouping
        {
            get => mEnableGrouping;
            set
            {
                mEnableGrouping = value;
                RaisePropertyChanged(nameof(EnableGrouping));
            }
        }

        public PropertyGridViewType PropertyGridView
        {
            get => mPropertyGridView;
            set
            {
                mPropertyGridView = value;
                RaisePropertyChanged(nameof(PropertyGridView));
            }
        }

        public bool IsStandardView
        {
            get => mIsStandardView;
            set
            {
                mIsStandardView = value;
                // True maps to Standard and false to Advanced; PropertyGridView is raised before
                // IsStandardView.
                PropertyGridView = (IsStandardView) ? PropertyGridViewType.Standard : PropertyGridViewType.Advanced;
                RaisePropertyChanged(nameof(IsStandardView));
            }
        }

        public ICommand ListWindowsCommand { get; private set; }

        public ICommand ExpandAllCommand { get; private set; }

        public ICommand CopySubtreeCommand { get; private set; }

        public ICommand CreateControlCommand { get; private set; }

        public ICommand TestTargetMethodsCommand { get; private set; }

        public ICommand ExcludeProcessByNameCommand { get; private set; }

        public ICommand ExcludeProcessByCommandLineCommand { get; private set; }

        public ICommand SelectedNodeChangedCommand { get; private set; }

        public ICommand ViewCommand { get; }

        public ICommand SortCommand { get; }

        private const string INDENT = "  ";

        protected override void Initialize()
        {
            // DesignComponent must be an IWindowsAdapter: null throws ArgumentNullException, and
            // any other type throws ApplicationException.
            if (DesignComponent == null)
                throw new ArgumentNullException(nameof(DesignComponent));
            if (!(DesignComponent is IWindowsAdapter adapter))
                throw new ApplicationException($"Failed to convert {nameof(DesignComponent)} to {typeof(IAdapter)}.");

            AdapterDesignerTabManager = adapter.Site.GetService<IAdapterDesignerTabManager>(true);
            AdapterDesignerTabManager.SetTabHeader(TabModelType, TabConsts.WINDOWS_TAB);

            // Runs after the tab header is set; it fetches the remaining services and creates the
            // filtered view.
            InitializeWithAdapter(adapter);
        }

        public override void Dispose()
        {
            // Unhooking OnFilter stops the view source from calling back into this instance; the
            // source is then dropped and the nodes cleared.
            if (mWindowNodesViewSource != null)
            {
                mWindowNodesViewSource.Filter -= OnFilter;
                mWindowNodesViewSource = null;
            }

            mWindowsAdapter = null;
            mWindowNodes?.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the tree, then selects and expands the first root. It calls
        /// SelectedNodeChangedExecute directly so the exclusion menus match the new selection.
        /// </summary>
        protected internal void ListWindowsExecute(object parameter)
        {
            RefreshTree();
            if (mWindowNodes.Count > 0)
            {
                WindowTreeNode rootNode = mWindowNodes[0];
                SelectedNodeChangedExecute(rootNode);
                rootNode.IsSelected = true;
                rootNode.IsExpanded = true;
            }
        }

        protected internal void ExpandAllExecute(object obj)
        {
            // Only the selected node's subtree is expanded; with nothing selected it does nothing.
            ExpandItemRecursively(SelectedNode);
        }

        protected internal bool CanExecuteNodeCommand(object obj)
        {
            return SelectedNode != null;
        }

        protected internal void CopySubtreeExecute(object obj)
        {
            // Writes one line per node, two spaces of indent per depth level. Example: "P" with
            // child "W", which has child "C", gives "P\n  W\n    C\n".
            if (SelectedNode != null)
            {
                StringBuilder builder = new StringBuilder();
                CopySubTree(SelectedNode, builder);
                mClipboardService.SetText(builder.ToString());
            }
        }

        protected internal void CreateControlExecute(object obj)
        {
            // Works only when a container exists and the designer it returns is a TargetDesigner;
            // otherwise nothing happens.
            if (SelectedNode?.Target is ITarget target && mTargetDesignerContainer != null)
            {
                if (mTargetDesignerContainer.GetDesigner(target) is TargetDesigner designer)
                    designer.InvokeCreateControl();
            }
        }

        protected internal bool CanCreateControl(object obj)
        {
            // Enabled only while designing and when the selected node's target is an ITarget; it
            // does not check that a designer exists.
            return mDesigning && SelectedNode?.Target != null && SelectedNode.Target is ITarget;
        }

        protected internal void TestTargetMethodsExecute(object obj)
        {
            if (SelectedNode?.Target is ITarget target && mTargetDesignerContainer != null)
            {
                if (mTargetDesignerContainer.GetDesigner(target) is TargetDesigner designer)
                    designer.ShowTestTargetMethods(null);
            }
        }

        protected internal void ExcludeProcessByNameExecute(ProcessExclusionRequest request)
        {
            // Overwrites Mode on the caller's request object, then takes the shared exclusion
            // path.
            request.Mode = ExcludeProcessMode.Name;
            ExcludeProcessExecute(request);
        }

        protected internal void ExcludeProcessByCommandLineExecute(ProcessExclusionRequest request)
        {
            request.Mode = ExcludeProcessMode.CommandLine;
            ExcludeProcessExecute(request);
        }

        protected internal bool CanExcludeProcess(ProcessExclusionRequest request)
        {
            // Disabled when not designing or with no request; otherwise the exclusion service
            // decides.
            if (!mDesigning || request == null)
                return false;

            return mProcessExclusionService.CanExcludeProcess(request, mWindowsAdapter);
        }

        protected internal void SelectedNodeChangedExecute(object parameter)
        {
            // A parameter that is not a WindowTreeNode clears the selection and leaves both menus
            // empty.
            SelectedNode = parameter as WindowTreeNode;
            BuildProcessExclusionMenus(SelectedNode);
        }

        protected internal void ViewExecute(object parameter)
        {
            // The parameter must be a boxed bool. Anything else, including null, throws. For
            // example, true selects the Standard grid view.
            if (!(parameter is bool))
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(bool)} type.");

            IsStandardView = Convert.ToBoolean(parameter);
        }

        protected internal void SortExecute(object parameter)
        {
            if (!(parameter is bool))
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(bool)} type.");

            // Only stores the flag and raises change notification for bindings.
            EnableGrouping = Convert.ToBoolean(parameter);
        }

        /// <summary>
        /// Services are resolved first, then the node list is attached. A new filtered view source
        /// replaces the one from the parameterless constructor. It is refreshed once and published
        /// through WindowNodesView.
        /// </summary>
        private void InitializeWithAdapter(IWindowsAdapter adapter)
        {
            mTargetDesignerContainer = adapter.Site.GetService<ITargetDesignerContainer>(true);
            mWindowsAdapter = adapter;
            mTargetFactoryService = adapter.Site.GetService<ITargetFactoryService>(true);

            mProcessManagementService.AttachToAdapter(mWindowsAdapter, mWindowNodes);

            mWindowNodesViewSource = new CollectionViewSource
            {
                Source = mWindowNodes
            };
            // OnFilter is hooked before the first refresh, so the initial view is already
            // filtered.
            mWindowNodesViewSource.Filter += OnFilter;
            mWindowNodesViewSource.View.Refresh();
            WindowNodesView = mWindowNodesViewSource.View;
        }

        private void RefreshTree()
        {
            // The first pass sums the pending created windows of every entry so progress has a
            // fixed maximum. Example: entries with 3 and 2 created windows give MaximumProgress 5,
            // and ProgressValue ends at 5.
            int progressMaxValue = 0;
            IEnumerable<ProcessNodeData> processDataList = mProcessManagementService.GetAllProcessNodeData();
            foreach (var data in processDataList)
            {
                progressMaxValue += data.CreatedWindows.Count;
            }

            ProgressValue = 0;
            MaximumProgress = progressMaxValue;
            IsProgressVisible = true;

            // Roots are cleared and re-added from each non-null entry's Node, so the root order
            // follows the order of the service's data.
            mWindowNodes.Clear();

            foreach (var data in processDataList)
            {
                if (data != null)
                {
                    // Pending window changes are applied before the entry's node is added back as
                    // a root.
                    ProcessNode(data);
                    mWindowNodes.Add(data.Node);
                }
            }

            IsProgressVisible = false;
        }

        /// <summary>
        /// Consumes the pending lists and then clears them, so the next refresh does not apply the
        /// same changes again.
        /// </summary>
        private void ProcessNode(ProcessNodeData data)
        {
            if (data.CreatedWindows.Count > 0)
            {
                foreach (var window in data.CreatedWindows)
                {
                    // Disposed windows and windows whose handle already has a node are skipped,
                    // but every created window still advances the progress count.
                    if (!window.IsDisposed && mProcessManagementService.GetWindowNode(window.Handle) == null)
                        mProcessManagementService.AddWindowNode(window);
                    ProgressValue++;
                }

                data.CreatedWindows.Clear();
            }

            if (data.DestroyedWindows.Count > 0)
            {
                foreach (var window in data.DestroyedWindows)
                {
                    // Destroyed windows are removed without a disposal or existence check.
                    mProcessManagementService.RemoveWindowNode(window);
                }

                data.DestroyedWindows.Clear();
            }
        }

        private void ExcludeProcessExecute(ProcessExclusionRequest request)
        {
            // After the service call, entries matching both process and component are removed from
            // both menus regardless of Mode. Excluding by name therefore also drops that
            // component's command-line entry.
            mProcessExclusionService.ExcludeProcess(request, mWindowsAdapter);

            // Remove the item from the exclusion menus.
            ProcessExclusionModel nameMenuItem = ExcludeByNameMenuItems.FirstOrDefault(item => item.ExclusionRequest.Process == request.Process && item.ExclusionRequest.Component == request.Component);
            if (nameMenuItem != null)
                ExcludeByNameMenuItems.Remove(nameMenuItem);

            ProcessExclusionModel cmdLineMenuItem = ExcludeByCommandLineMenuItems.FirstOrDefault(item => item.ExclusionRequest.Process == request.Process && item.ExclusionRequest.Component == request.Component);
            if (cmdLineMenuItem != null)
                ExcludeByCommandLineMenuItems.Remove(cmdLineMenuItem);
        }

        private void UpdateSelectedObject()
        {
            // Disposed targets and non-ITarget targets show as null, so the grid never edits them.
            SelectedObject = SelectedNode?.Target is ITarget target && !target.IsDisposed ? target : null;
        }

        /// <summary>
        /// Expands all the nodes of the Tree starting from the current node
        /// </summary>
        /// <param name="item">Current <see cref="WindowTreeNode"/> to be expanded recursively</param>
        private void ExpandItemRecursively(WindowTreeNode item)
        {
            // Leaf nodes are never marked expanded; the recursion goes as deep as the tree.
            if (item == null || item.Children.Count == 0)
                return;

            item.IsExpanded = true;

            item.Children.ForEach(eachItem =>
            {
                ExpandItemRecursively(eachItem);
            });
        }

        private void BuildProcessExclusionMenus(WindowTreeNode node)
        {
            ExcludeByNameMenuItems.Clear();
            ExcludeByCommandLineMenuItems.Clear();

            // Entries are built only for process nodes whose process the adapter does not already
            // exclude; any other selection leaves the menus empty and clears
            // IsProcessNodeSelected.
            if (node?.Target is IWindowsProcess process && mWindowsAdapter != null && !mWindowsAdapter.ExcludesProcess(process))
            {
                foreach (ITargetFactory factory in mTargetFactoryService.Factories)
                {
                    // Every factory is cast to WindowsTargetFactory; a factory of any other type
                    // would throw InvalidCastException.
                    var windowsFactory = (WindowsTargetFactory)factory;
                    if (!windowsFactory.ExcludedProcesses.IsExcluded(process))
                    {
                        // Each factory gets a paired name request and command-line request that
                        // share its Name as the menu header. Example: with two factories, one of
                        // them already excluding the process, each menu holds that remaining
                        // factory followed by the adapter.
                        var nameRequest = new ProcessExclusionRequest { Process = process, Component = windowsFactory, Mode = ExcludeProcessMode.Name };
                        var cmdLineRequest = new ProcessExclusionRequest { Process = process, Component = windowsFactory, Mode = ExcludeProcessMode.CommandLine };
                        ExcludeByNameMenuItems.Add(new ProcessExclusionModel { Header = windowsFactory.Name, ExclusionRequest = nameRequest });
                        ExcludeByCommandLineMenuItems.Add(new ProcessExclusionModel { Header = windowsFactory.Name, ExclusionRequest = cmdLineRequest });
                    }
                }

                // The adapter entry is always added last, after the factories.
                var adapterNameRequest = new ProcessExclusionRequest { Process = process, Component = mWindowsAdapter, Mode = ExcludeProcessMode.Name };
                var adapterCmdLineRequest = new ProcessExclusionRequest { Process = process, Component = mWindowsAdapter, Mode = ExcludeProcessMode.CommandLine };
                ExcludeByNameMenuItems.Add(new ProcessExclusionModel { Header = mWindowsAdapter.Name, ExclusionRequest = adapterNameRequest });
                ExcludeByCommandLineMenuItems.Add(new ProcessExclusionModel { Header = mWindowsAdapter.Name, ExclusionRequest = adapterCmdLineRequest });

                IsProcessNodeSelected = true;
            }
            else
                IsProcessNodeSelected = false;
        }

        #region Copy Subtree

        private void CopySubTree(WindowTreeNode node, StringBuilder builder, int depth = 0)
        {
            for (int i = 0; i < depth; i++)
            {
                builder.Append(INDENT);
            }
            builder.Append(node.DisplayText);
            // A bare '\n' ends each line, not Environment.NewLine.
            builder.Append('\n');

            foreach (var child in node.Children)
            {
                CopySubTree(child, builder, depth + 1);
            }
        }
        #endregion

        #region Filtering

        /// <summary>
        /// The view filter sees only root items; deeper nodes are hidden or shown through
        /// IsVisible. Items that are not WindowTreeNode are always rejected.
        /// </summary>
        private void OnFilter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is WindowTreeNode node))
            {
                e.Accepted = false;
                return;
            }

            // An empty or whitespace search makes every node visible but collapsed, which discards
            // expansions made while searching.
            if (String.IsNullOrWhiteSpace(mSearchText))
            {
                ShowNode(node, true, false);
                e.Accepted = true;
                return;
            }

            e.Accepted = FilterNode(node);
        }

        /// <summary>
        /// A matching node shows its whole subtree expanded and stops descending, so matches inside
        /// it are never recorded as mFoundTypeItem. A non-matching node stays visible and expanded
        /// only if some descendant matched. Example: "explorer" with children "Notepad" and "Calc",
        /// searching "pad", leaves "Calc" hidden.
        /// </summary>
        private bool FilterNode(WindowTreeNode node)
        {
            // Ordinal case-insensitive substring test; a null DisplayText never matches.
            bool accept = (node.DisplayText != null && node.DisplayText.IndexOf(mSearchText, StringComparison.OrdinalIgnoreCase) >= 0);

            if (accept)
            {
                if (mFoundTypeItem == null)
                    mFoundTypeItem = node;
                ShowNode(node, true, true);
                return true;
            }

            bool someChildrenAdded = false;
            // Every child is visited without stopping early, so each sibling's IsVisible is set on
            // this pass.
            foreach (var childNode in node.Children)
            {
                var filtered = FilterNode(childNode);
                if (filtered)
                    someChildrenAdded = true;
            }

            node.IsVisible = someChildrenAdded;
            node.IsExpanded = someChildrenAdded;

            return someChildrenAdded;
        }

        /// <summary>
        /// Applies the same visibility and expansion to the node and all of its descendants.
        /// </summary>
        private void ShowNode(WindowTreeNode node, bool isVisible, bool isExpanded)
        {
            node.IsVisible = isVisible;
            node.IsExpanded = isExpanded;
            foreach (var childNode in node.Children)
            {
                ShowNode(childNode, isVisible, isExpanded);
            }
        }
        #endregion
    }
}
