/*
 * Keeps a tree of process nodes and window nodes in step with events from a Windows adapter.
 * AttachToAdapter must be called first: it subscribes to process creation and destruction. Each
 * new process gets a node, an index entry and subscriptions to its window events. Window events
 * are only recorded in the process's CreatedWindows and DestroyedWindows lists. Window nodes are
 * built through AddWindowNode and torn down by RemoveWindowNode or when their process is
 * destroyed. Three dictionaries index this state, each guarded by locking on itself. Process
 * destruction and window events run through the UI thread invoker, and Dispose or re-attaching
 * clears everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Applications.Design.Models;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Service for managing runtime processes and windows within the designer.
    /// </summary>
    [Service(typeof(IProcessManagementService), ServiceType.Data, SupportedContainers.WPFDesigner | SupportedContainers.Studio)]
    public class ProcessManagementService : IProcessManagementService, IDisposable
    {
        private readonly IImageService mImageService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly ILogger mLogger;
        /// <summary>
        /// Window handle to tree node. Every node built by AddWindowNode is registered here, and
        /// the recursive removal unregisters it.
        /// </summary>
        private readonly Dictionary<IntPtr, WindowTreeNode> mWindowNodeByHandle = new();
        /// <summary>
        /// Pid to the process node plus the window-event lists recorded for that process.
        /// </summary>
        private readonly Dictionary<int, ProcessNodeData> mProcessDataById = new();
        /// <summary>
        /// Pid to process object, kept so the process's window events can be unsubscribed later.
        /// </summary>
        private readonly Dictionary<int, IWindowsProcess> mProcessById = new();

        /// <summary>
        /// Caller-owned root list set by AttachToAdapter. This class only removes from it: process
        /// nodes and parentless window nodes.
        /// </summary>
        private IList<WindowTreeNode> mWindowNodes;
        private IWindowsAdapter mAdapter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="imageService"></param>
        /// <param name="uiThreadInvoker"></param>
        /// <param name="logger"></param>
        public ProcessManagementService(IImageService imageService, IUIThreadInvoker uiThreadInvoker, ILogger logger)
        {
            mImageService = imageService;
            mUiThreadInvoker = uiThreadInvoker;
            mLogger = logger;
        }
        /// <inheritdoc/>
        public WindowTreeNode AddWindowNode(IWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            try
            {
                // A parentless desktop or invisible window gets no node, and null is returned.
                if (window.ParentHandle == IntPtr.Zero && (window.WindowType == WindowType.Desktop || 
                                                           window.WindowType == WindowType.Invisible))
                {
                    return null;
                }
                
                // For handle 0x1A2B, text "Doc" and class Edit, the display text is 00001A2B "Doc"
                // Edit.
                var windowText = $"{window.Handle.ToInt32():X8} \"{window.Text}\" {window.WindowClassName}";
                var icon = mImageService.GetComponentImage(window);
                WindowTreeNode parentNode = null;

                if (window.Parent != null)
                {
                    lock (mWindowNodeByHandle)
                    {
                        mWindowNodeByHandle.TryGetValue(window.Parent.Handle, out parentNode);
                    }

                    // If the parent has no node yet, it is built recursively first, so ancestors
                    // are added before the child. If that returns null, the child falls back to
                    // its process node.
                    parentNode ??= AddWindowNode(window.Parent);
                }

                lock (mWindowNodeByHandle)
                {
                    var node = new WindowTreeNode { DisplayText = windowText, Target = window, Icon = icon };

                    if (parentNode != null)
                    {
                        parentNode.Children.Add(node);
                    }
                    else
                    {
                        // With no parent node, the window hangs under its process node when the
                        // pid is known. Otherwise it is indexed but attached to nothing.
                        if (mProcessDataById.TryGetValue(window.Process.Pid, out var processData))
                        {
                            processData.Node.Children.Add(node);
                        }
                    }

                    // Dictionary.Add throws for a handle already present. The catch below logs
                    // this and returns null.
                    mWindowNodeByHandle.Add(window.Handle, node);

                    return node;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the image service, is logged and reported as
                // null.
                mLogger.LogError<IProcessManagementService>(StudioLoggerConsts.STUDIO, ex, "Error while adding window node.");
                return null;
            }
        }

        /// <inheritdoc/>
        public void RemoveWindowNode(IWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            lock (mWindowNodeByHandle)
            {
                // Only windows that have a node are affected. The node and all its descendants are
                // detached from their parent, process node or root list.
                if (mWindowNodeByHandle.TryGetValue(window.Handle, out var node))
                {
                    mWindowNodeByHandle.Remove(window.Handle);
                    RemoveWindowNodeRecursive(node, mWindowNodes);
                }
            }
        }

        /// <inheritdoc/>
        public void AttachToAdapter(IWindowsAdapter adapter, IList<WindowTreeNode> windowNodes)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }
            
            if (windowNodes == null)
            {
                throw new ArgumentNullException(nameof(windowNodes));
            }
            
            // Detaching first drops the previous adapter's subscriptions and clears all three
            // indexes, so the new adapter starts from empty state.
            DetachFromAdapter();
            mAdapter = adapter;
            mWindowNodes = windowNodes;

            mAdapter.ProcessCreated += OnProcessCreated;
            mAdapter.ProcessDestroyed += OnProcessDestroyed;
        }

        /// <inheritdoc/>
        public WindowTreeNode GetWindowNode(IntPtr handle)
        {
            lock (mWindowNodeByHandle)
            {
                return mWindowNodeByHandle.TryGetValue(handle, out var node) ? node : null;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<ProcessNodeData> GetAllProcessNodeData()
        {
            lock (mProcessDataById)
            {
                // A copy is returned, so callers can enumerate without holding the lock.
                return mProcessDataById.Values.ToList();
            }
        }

        private void OnProcessCreated(object sender, WindowsProcessEventArgs args)
        {
            try
            {
                if (args.Process != null && !args.Process.IsDisposed)
                {
                    // Subscribing happens before the process data exists. A window event handled
                    // before the data is added finds no entry and is not recorded.
                    SubscribeToProcessEvents(args.Process);

                    // A process named app with pid 1234 is shown as app 000004D2.
                    var processText = $"{args.Process.Name} {args.Process.Pid:X8}";
                    var processImage = mImageService.GetComponentImage(args.Process);

                    lock (mProcessDataById)
                    {
                        var node = new WindowTreeNode { DisplayText = processText, Target = args.Process, Icon = processImage };
                        
                        var data = new ProcessNodeData
                        {
                            Node = node
                        };

                        // Add throws for a pid already present. The catch then skips the
                        // mProcessById update below.
                        mProcessDataById.Add(args.Process.Pid, data);
                    }

                    lock (mProcessById)
                    {
                        // Indexer assignment overwrites any earlier process stored for this pid.
                        mProcessById[args.Process.Pid] = args.Process;
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<IProcessManagementService>(StudioLoggerConsts.STUDIO, ex, "Error while creating process.");
            }
        }

        private void OnProcessDestroyed(object sender, WindowsProcessEventArgs args)
        {
            // All cleanup is deferred to the UI thread, and any exception inside it is logged
            // instead of propagating.
            mUiThreadInvoker.ScheduleInvoke(() =>
            {
                try
                {
                    lock (mProcessById)
                    {
                        // Window events are unsubscribed before the process is dropped, so the
                        // handlers stop firing for it.
                        if (mProcessById.TryGetValue(args.Process.Pid, out var process))
                        {
                            UnsubscribeFromProcessEvents(process);
                            mProcessById.Remove(args.Process.Pid);
                        }
                    }

                    lock (mProcessDataById)
                    {
                        if (mProcessDataById.TryGetValue(args.Process.Pid, out var processData))
                        {
                            // The children are copied because the recursive removal takes nodes
                            // out of processData.Node.Children while the loop runs.
                            var childrenCopy = new List<WindowTreeNode>(processData.Node.Children);
                            
                            // Lock order here is mProcessDataById then mWindowNodeByHandle. The
                            // recursive removal reads and changes both dictionaries without
                            // locking them itself.
                            lock (mWindowNodeByHandle)
                            {
                                foreach (var child in childrenCopy)
                                {
                                    RemoveWindowNodeRecursive(child, mWindowNodes);
                                }
                            }

                            // The process node leaves the root list and the index only after its
                            // window descendants are gone.
                            mWindowNodes?.Remove(processData.Node);
                            mProcessDataById.Remove(args.Process.Pid);
                        }
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError<IProcessManagementService>(StudioLoggerConsts.STUDIO, ex, "Error while destroying process.");
                }
            });
        }

        private void SubscribeToProcessEvents(IWindowsProcess process)
        {
            if (process != null && !process.IsDisposed)
            {
                process.WindowCreated += OnWindowCreated;
                process.WindowDestroyed += OnWindowDestroyed;
            }
        }

        private void UnsubscribeFromProcessEvents(IWindowsProcess process)
        {
            if (process != null && !process.IsDisposed)
            {
                process.WindowCreated -= OnWindowCreated;
                process.WindowDestroyed -= OnWindowDestroyed;
            }
        }

        private void OnWindowCreated(object sender, WindowEventArgs args)
        {
            // Null or disposed windows are dropped before anything is scheduled.
            if (args.Window == null || args.Window.IsDisposed)
            {
                return;
            }

            mUiThreadInvoker.ScheduleInvoke(() =>
            {
                lock (mProcessDataById)
                {
                    // The window is only recorded if its process is known. No tree node is created
                    // here.
                    if (mProcessDataById.TryGetValue(args.Window.Process.Pid, out var processData))
                    {
                        processData.CreatedWindows.Add(args.Window);
                    }
                }
            });
        }

        private void OnWindowDestroyed(object sender, WindowEventArgs args)
        {
            mUiThreadInvoker.ScheduleInvoke(() =>
            {
                // The null check runs inside the deferred action, so a window with no process is
                // ignored when the action executes.
                if (args.Window?.Process == null)
                    return;

                lock (mProcessDataById)
                {
                    if (mProcessDataById.TryGetValue(args.Window.Process.Pid, out var processData))
                    {
                        processData.DestroyedWindows.Add(args.Window);
                    }
                }
            });
        }

        /// <summary>
        /// Takes no lock itself. Callers hold mWindowNodeByHandle, and the process-destroy path
        /// also holds mProcessDataById.
        /// </summary>
        private void RemoveWindowNodeRecursive(WindowTreeNode node, IList<WindowTreeNode> windowNodes)
        {
            if (node == null)
            {
                return;
            }

            // Remove all children first (ends up with child-most nodes removed first ...)
            var childrenCopy = new List<WindowTreeNode>(node.Children);
            // The copy is needed because each recursive call removes its node from this node's
            // Children.
            foreach (var child in childrenCopy)
            {
                RemoveWindowNodeRecursive(child, windowNodes);
            }
            // Clears any remaining children whose Target is not a window, because only window
            // nodes remove themselves.
            node.Children.Clear();

            // Remove the node from its parent (if window) or from the window nodes as it is now child-most
            if (node.Target is IWindow window)
            {
                mWindowNodeByHandle.Remove(window.Handle);

                // If the parent window still has a node, the node is detached from it. Otherwise
                // the node counts as top-level and is removed from both the root list and its
                // process node.
                if (window.Parent != null && mWindowNodeByHandle.TryGetValue(window.Parent.Handle, out var parent))
                {
                    parent.Children.Remove(node);
                }
                else
                {
                    windowNodes?.Remove(node);

                    if (window.Process != null && mProcessDataById.TryGetValue(window.Process.Pid, out var processData))
                    {
                        processData.Node.Children.Remove(node);
                    }
                }
            }
        }

        private void DetachFromAdapter()
        {
            if (mAdapter != null)
            {
                mAdapter.ProcessCreated -= OnProcessCreated;
                mAdapter.ProcessDestroyed -= OnProcessDestroyed;

                lock (mProcessById)
                {
                    // Every tracked process is unsubscribed before the map is cleared. Only the
                    // indexes are cleared, and the caller's root list keeps whatever it holds.
                    foreach (var process in mProcessById.Values)
                    {
                        UnsubscribeFromProcessEvents(process);
                    }
                    mProcessById.Clear();
                }

                lock (mProcessDataById)
                {
                    mProcessDataById.Clear();
                }

                lock (mWindowNodeByHandle)
                {
                    mWindowNodeByHandle.Clear();
                }

                mAdapter = null;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Disposing releases adapter and process subscriptions through the same path as
            // re-attaching.
            DetachFromAdapter();
        }
    }
}
