using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Threading;

using RaltaRix.Adapters.Windows.Targets;
using NativeMethods = RaltaRix.Adapters.Windows.Win32.NativeMethods;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// The target of a process the windows adapter started or hooked. It makes the targets of the process's windows
	/// and modules, in its own target container, and asks the registered target factories for more specific ones.
	/// </summary>
	/// <remarks>
	/// Stands in for the process side of the native broker: windows are found by looking at the process every idle
	/// timeout and modules when asked for, not reported by hooks injected into it.
	/// </remarks>
	[TargetDescription(0, "Id", "Pid", "{0:X8}")]
	[TargetDescription(1, "Name", "Name")]
	public class WindowsProcess : Target, IWindowsProcess
	{
		private const int WS_CHILD = 0x40000000;
		private const int GWL_STYLE = -16;
		private const int WM_CLOSE = 0x0010;
		private const int SW_HIDE = 0;
		private const int SW_SHOWNA = 8;
		private const int SW_SHOW = 5;

		private static readonly object CreatedEvent = new object();
		private static readonly object DestroyedEvent = new object();
		private static readonly object IdleEvent = new object();
		private static readonly object ModuleLoadedEvent = new object();
		private static readonly object ChildProcessCreatedEvent = new object();
		private static readonly object WindowCreatedEvent = new object();
		private static readonly object WindowDestroyedEvent = new object();

		private IWindowsAdapter mAdapter;
		private Process mProcess;
		private int mPid;
		private IWindowsProcess mParent;
		private ServiceContainer mServices;
		private TargetContainer mTargetContainer;
		private readonly WindowList mWindows = new WindowList();
		private readonly WindowList mEnqueuedWindows = new WindowList();
		private readonly WindowsModuleList mModules = new WindowsModuleList();
		private readonly WindowsProcessList mProcesses = new WindowsProcessList();
		private readonly List<ITargetFactory> mFactories = new List<ITargetFactory>();
		private readonly Dictionary<uint, CustomIpcMessageEventHandler> mCustomIpcHandlers = new Dictionary<uint, CustomIpcMessageEventHandler>();
		private int mCreateSequence;
		private bool mOleMessageFilterRequested;
		private Timer mScanTimer;
		private const int DefaultScanInterval = 250;

		#region Initialization
		public WindowsProcess()
		{
		}

		/// <summary>
		/// A process of the adapter, to be started with <see cref="Start"/>.
		/// </summary>
		public WindowsProcess(IWindowsAdapter adapter)
		{
			mAdapter = adapter;
		}

		/// <summary>
		/// Binds the target to a running process of the adapter.
		/// </summary>
		public virtual void Initialize(IWindowsAdapter adapter, Process process)
		{
			mAdapter = adapter;
			mProcess = process;
			mPid = process.Id;
			mProcess.EnableRaisingEvents = true;
			mProcess.Exited += OnProcessExited;
			OnInitialized(EventArgs.Empty);
			FireEvent(CreatedEvent, EventArgs.Empty);

			int interval = adapter != null && adapter.IdleTimeout > 0 ? adapter.IdleTimeout : DefaultScanInterval;
			mScanTimer = new Timer(state => BeginInvoke(new Action(ScanWindows), null), null, interval, interval);
		}

		/// <summary>
		/// One look at the process's windows: targets are made for new ones and announced, vanished ones are
		/// announced destroyed; then the process is idle, with the change seen.
		/// </summary>
		private void ScanWindows()
		{
			if (HasExited || IsDisposed)
				return;

			List<IntPtr> handles = new List<IntPtr>();
			User.EnumWindows((hwnd, lParam) =>
			{
				if (WindowHelper.GetProcessIdByHandle(hwnd) == mPid)
				{
					handles.Add(hwnd);
					NativeMethods.EnumChildWindows(hwnd, (child, childParam) => { handles.Add(child); return true; }, IntPtr.Zero);
				}
				return true;
			}, 0);

			IdleChange change = IdleChange.None;
			foreach (IWindow window in new ArrayList(mWindows))
			{
				if (!User.IsWindow(window.Handle))
				{
					OnWindowDestroyed(window);
					change |= IdleChange.HierarchyChanged;
				}
			}
			foreach (IntPtr hwnd in handles)
			{
				if (!mWindows.Contains(hwnd) && GetWindow(hwnd) != null)
					change |= IdleChange.HierarchyChanged;
			}

			GetEnqueuedCreatedWindows();
			ResetIdle(change);
		}

		private void OnProcessExited(object sender, EventArgs e)
		{
			FireEvent(DestroyedEvent, EventArgs.Empty);
		}
		#endregion

		#region Properties
		public IWindowsAdapter Adapter
		{
			get { return mAdapter; }
		}

		/// <summary>The process id.</summary>
		public int Pid
		{
			get { return mPid; }
		}

		/// <summary>The process id, as the process list shows it.</summary>
		public int Id
		{
			get { return mPid; }
		}

		public override string Name
		{
			get { return mProcess != null ? SafeRead(() => mProcess.ProcessName) : string.Empty; }
			set { }
		}

		public override string ObjectId
		{
			get { return WindowHelper.PidToString(mPid); }
		}

		public override ITarget ParentTarget
		{
			get { return mParent as ITarget; }
		}

		public IntPtr Handle
		{
			get { return mProcess != null ? SafeRead(() => mProcess.Handle) : IntPtr.Zero; }
		}

		public bool HasExited
		{
			get { return mProcess == null || SafeRead(() => mProcess.HasExited, true); }
		}

		public string Path
		{
			get { return mProcess != null ? SafeRead(() => mProcess.MainModule.FileName) : string.Empty; }
		}

		public string CommandLine
		{
			get { return mProcess != null ? SafeRead(() => mProcess.StartInfo.FileName + " " + mProcess.StartInfo.Arguments).Trim() : string.Empty; }
		}

		public bool Is64Bit
		{
			get { return Environment.Is64BitOperatingSystem && IntPtr.Size == 8; }
		}

		public IWindowsProcess Parent
		{
			get { return mParent; }
			set { mParent = value; }
		}

		public WindowsProcessList Processes
		{
			get { return mProcesses; }
		}

		public IWindowsProcess[] SubProcesses
		{
			get
			{
				IWindowsProcess[] result = new IWindowsProcess[mProcesses.Count];
				mProcesses.CopyTo(result, 0);
				return result;
			}
		}

		public WindowList Windows
		{
			get { return mWindows; }
		}

		/// <summary>
		/// The modules the process has loaded; each new one is made a target and announced with ModuleLoaded.
		/// </summary>
		public WindowsModuleList Modules
		{
			get
			{
				RefreshModules();
				return mModules;
			}
		}

		public bool HideApplication { get; set; }
		public bool HookChildProcesses { get; set; }
		public bool InjectSuspended { get; set; }
		public bool HookConsole { get; set; }
		public bool SuppressForegroundWindows { get; set; }
		public bool ReparentApplication { get; set; }

		/// <summary>
		/// The services of the process's targets: IWindowsProcess is this process, the rest come from the adapter's site.
		/// </summary>
		public IServiceProvider ServiceProvider
		{
			get
			{
				if (mServices == null)
				{
					mServices = new ServiceContainer(Site);
					mServices.AddService(typeof(IWindowsProcess), this);
				}
				return mServices;
			}
		}

		public ITargetContainer ProcessTargetContainer
		{
			get
			{
				if (mTargetContainer == null)
					mTargetContainer = new TargetContainer(this, (IServiceContainer)ServiceProvider);

				return mTargetContainer;
			}
		}
		#endregion

		#region Windows
		/// <summary>
		/// The target of a window of this process, made on first request.
		/// </summary>
		public IWindow GetWindow(IntPtr hwnd)
		{
			lock (SyncRoot)
			{
				IWindow window = mWindows.GetWindowByHandle(hwnd);
				if (window == null && hwnd != IntPtr.Zero && User.IsWindow(hwnd) && WindowHelper.GetProcessIdByHandle(hwnd) == mPid)
					window = CreateWindow(hwnd);

				return window;
			}
		}

		/// <summary>
		/// The target of a window, also one created but not yet announced.
		/// </summary>
		public IWindow GetWindowOrEnqueuedWindow(IntPtr hwnd)
		{
			lock (SyncRoot)
				return mEnqueuedWindows.GetWindowByHandle(hwnd) ?? GetWindow(hwnd);
		}

		/// <summary>
		/// The windows created and not yet announced; taking them announces them.
		/// </summary>
		public WindowList GetEnqueuedCreatedWindows()
		{
			WindowList result = new WindowList();
			lock (SyncRoot)
			{
				foreach (IWindow window in mEnqueuedWindows)
					result.Add(window);

				mEnqueuedWindows.Clear();
			}
			foreach (IWindow window in result)
				FireEvent(WindowCreatedEvent, new WindowEventArgs(window));

			return result;
		}

		private IWindow CreateWindow(IntPtr hwnd)
		{
			bool child = (User.GetWindowLong(hwnd, GWL_STYLE) & WS_CHILD) != 0;
			Window window = (Window)ProcessTargetContainer.CreateTarget(child ? typeof(Targets.Control) : typeof(Form));
			window.Process = this;
			window.Initialize(hwnd);

			IWindow result = CreateTarget(typeof(IWindow), window) as IWindow ?? window;
			if (!ReferenceEquals(result, window))
				window.Dispose();

			result.CreateSequence = ++mCreateSequence;
			if (child)
			{
				IWindow parent = GetWindow(User.GetParent(hwnd));
				if (parent != null)
				{
					result.Parent = parent;
					parent.Windows.Add(result);
				}
			}
			mWindows.Add(result);
			mEnqueuedWindows.Add(result);
			return result;
		}

		/// <summary>
		/// Hides a window of the process (a pop up of a reparented window, say).
		/// </summary>
		public void HideWindow(IWindow window)
		{
			User.ShowWindow(window.Handle, SW_HIDE);
		}

		/// <summary>
		/// Shows a window of the process, activating it or not.
		/// </summary>
		public void ShowWindow(IWindow window, bool activate)
		{
			User.ShowWindow(window.Handle, activate ? SW_SHOW : SW_SHOWNA);
		}

		/// <summary>
		/// Forgets a destroyed window and announces it.
		/// </summary>
		public virtual void OnWindowDestroyed(IWindow window)
		{
			lock (SyncRoot)
			{
				mWindows.Remove(window);
				mEnqueuedWindows.Remove(window);
				if (window.Parent != null)
					window.Parent.Windows.Remove(window);
			}
			window.NotifyDestroy();
			FireEvent(WindowDestroyedEvent, new WindowEventArgs(window));
		}
		#endregion

		#region Modules
		private void RefreshModules()
		{
			if (HasExited)
				return;

			List<IWindowsModule> loaded = new List<IWindowsModule>();
			lock (SyncRoot)
			{
				foreach (ProcessModule module in SafeRead(() => mProcess.Modules, null) ?? (IEnumerable)new ProcessModule[0])
				{
					ulong handle = (ulong)module.BaseAddress.ToInt64();
					if (mModules.Contains(handle))
						continue;

					ModuleLoadInfo info = new ModuleLoadInfo
					{
						fullName = module.FileName,
						hModule = handle,
						baseOfCode = handle,
						entryPoint = (ulong)module.EntryPointAddress.ToInt64(),
						moduleSize = (ulong)module.ModuleMemorySize
					};
					WindowsModule target = (WindowsModule)ProcessTargetContainer.CreateTarget(typeof(WindowsModule));
					target.Initialize(this, info);
					mModules.Add(target);
					loaded.Add(target);
				}
			}
			foreach (IWindowsModule module in loaded)
				FireEvent(ModuleLoadedEvent, new WindowsModuleEventArgs(module));
		}
		#endregion

		#region Target factories
		public void RegisterTargetFactory(ITargetFactory factory)
		{
			lock (mFactories)
			{
				if (!mFactories.Contains(factory))
					mFactories.Add(factory);
			}
		}

		public void UnregisterTargetFactory(ITargetFactory factory)
		{
			lock (mFactories)
				mFactories.Remove(factory);
		}

		/// <summary>
		/// Asks the enabled factories that do not exclude this process, those that want to come last after the others,
		/// for a target to use instead of the default one; the first answer wins. Returns null if none answers.
		/// </summary>
		public ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			List<ITargetFactory> factories;
			lock (mFactories)
				factories = new List<ITargetFactory>(mFactories);

			foreach (bool afterAll in new[] { false, true })
			{
				foreach (ITargetFactory factory in factories)
				{
					if (!factory.Enabled || factory.InvokeAfterAll != afterAll)
						continue;

					if (factory is WindowsTargetFactory windowsFactory && windowsFactory.ExcludedProcesses.IsExcluded(this))
						continue;

					ITarget target = factory.CreateTarget(targetType, defaultTarget);
					if (target != null)
						return target;
				}
			}
			return null;
		}
		#endregion

		#region Custom IPC messages
		public void RegisterForCustomIpcMessageEvent(uint applicationId, CustomIpcMessageEventHandler customIpcMessageEventHandler)
		{
			lock (mCustomIpcHandlers)
				mCustomIpcHandlers[applicationId] = customIpcMessageEventHandler;
		}

		public void UnRegisterForCustomIpcMessageEvent(uint applicationId)
		{
			lock (mCustomIpcHandlers)
				mCustomIpcHandlers.Remove(applicationId);
		}

		/// <summary>
		/// Hands a custom IPC message to the handler registered for its application; returns false if there is none.
		/// </summary>
		public bool OnCustomIpcMessageReceived(CustomIpcMessageEventArgs args)
		{
			CustomIpcMessageEventHandler handler;
			lock (mCustomIpcHandlers)
				mCustomIpcHandlers.TryGetValue(args.ApplicationId, out handler);

			if (handler == null)
				return false;

			handler(this, args);
			return true;
		}

		/// <summary>
		/// Asks that the process's COM calls be retried rather than rejected while it is busy. The stand-in process has
		/// no injected filter to register; the request is kept for the broker.
		/// </summary>
		public void RegisterOleMessageFilter()
		{
			mOleMessageFilterRequested = true;
		}
		#endregion

		#region Start and stop
		public bool Start(WindowsProcessStartMethod method, string path, string args, string dir, string targetPath, int timeout)
		{
			ProcessStartInfo info = new ProcessStartInfo(path, args ?? string.Empty)
			{
				UseShellExecute = false,
				WorkingDirectory = string.IsNullOrEmpty(dir) ? Environment.CurrentDirectory : dir
			};
			Process process = Process.Start(info);
			if (process == null)
				return false;

			Initialize(mAdapter, process);
			return method == WindowsProcessStartMethod.Start || WaitForInteractable(timeout);
		}

		/// <summary>
		/// Stops the process as the method says: closing its windows (forced: WM_CLOSE to every top level window;
		/// simulated: the main window's close), terminating it, or closing and then terminating what is left.
		/// </summary>
		public bool Stop(WindowsProcessStopMethod method, int closeTimeout, int terminateTimeout, bool stopChildren, bool dispose)
		{
			if (stopChildren)
			{
				foreach (IWindowsProcess child in SubProcesses)
					child.Stop(method, closeTimeout, terminateTimeout, true, dispose);
			}

			bool stopped = HasExited;
			if (!stopped && method != WindowsProcessStopMethod.None)
			{
				switch (method)
				{
					case WindowsProcessStopMethod.ForceClose:
					case WindowsProcessStopMethod.ForceCloseThenTerminate:
						foreach (IWindow window in new ArrayList(mWindows))
						{
							if (window.WindowType != WindowType.Child)
								window.PostMessage(WM_CLOSE, 0, 0);
						}
						stopped = mProcess.WaitForExit(closeTimeout);
						break;
					case WindowsProcessStopMethod.SimulateClose:
					case WindowsProcessStopMethod.SimulateCloseThenTerminate:
						mProcess.CloseMainWindow();
						stopped = mProcess.WaitForExit(closeTimeout);
						break;
				}

				if (!stopped && (method == WindowsProcessStopMethod.Terminate
					|| method == WindowsProcessStopMethod.ForceCloseThenTerminate
					|| method == WindowsProcessStopMethod.SimulateCloseThenTerminate))
				{
					Terminate();
					stopped = mProcess.WaitForExit(terminateTimeout);
				}
			}

			if (dispose)
				Dispose();

			return stopped;
		}

		public void Terminate()
		{
			if (!HasExited)
				mProcess.Kill();
		}

		public bool WaitForInteractable(int timeout)
		{
			try
			{
				return !HasExited && mProcess.WaitForInputIdle(timeout);
			}
			catch (InvalidOperationException)
			{
				// A process without a message loop is interactable once it runs.
				return !HasExited;
			}
		}
		#endregion

		#region Idle and exceptions
		/// <summary>
		/// Tells the handlers of Idle that the process went idle after the change.
		/// </summary>
		public void ResetIdle(IdleChange change)
		{
			FireEvent(IdleEvent, new IdleEventArgs(change));
		}

		public void RaiseException(Exception ex)
		{
			if (mAdapter != null)
				mAdapter.RaiseException(mAdapter, ex);
			else
				Diagnostic.PublishException(ex, null);
		}
		#endregion

		#region ITargetProvider
		public ICollection GetTargets(IControl control)
		{
			return GetTargets(control, out GetTargetsWarning warning);
		}

		/// <summary>
		/// The top level windows and the modules of the process.
		/// </summary>
		public ICollection GetTargets(IControl control, out GetTargetsWarning warning)
		{
			warning = default(GetTargetsWarning);
			ArrayList targets = new ArrayList();
			foreach (IWindow window in mWindows)
			{
				if (window.Parent == null)
					targets.Add(window);
			}
			targets.AddRange(Modules);
			return targets;
		}
		#endregion

		#region ISynchronizeInvoke
		private readonly System.Collections.Concurrent.BlockingCollection<InvokeResult> mInvokeQueue = new System.Collections.Concurrent.BlockingCollection<InvokeResult>();
		private Thread mInvokeThread;

		/// <summary>
		/// True unless the caller runs on the process's thread: the one thread that handles the process's calls, in
		/// the order they were made.
		/// </summary>
		public bool InvokeRequired
		{
			get { return mInvokeThread == null || Thread.CurrentThread != mInvokeThread; }
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			InvokeResult result = new InvokeResult(method, args);
			lock (mInvokeQueue)
			{
				if (mInvokeThread == null)
				{
					mInvokeThread = new Thread(RunInvokeQueue) { IsBackground = true, Name = "WindowsProcess " + mPid };
					mInvokeThread.Start();
				}
			}
			mInvokeQueue.Add(result);
			return result;
		}

		public object EndInvoke(IAsyncResult result)
		{
			InvokeResult invoke = (InvokeResult)result;
			invoke.AsyncWaitHandle.WaitOne();
			if (invoke.Exception != null)
				throw new System.Reflection.TargetInvocationException(invoke.Exception);

			return invoke.Value;
		}

		public object Invoke(Delegate method, object[] args)
		{
			if (!InvokeRequired)
				return method.DynamicInvoke(args);

			return EndInvoke(BeginInvoke(method, args));
		}

		private void RunInvokeQueue()
		{
			foreach (InvokeResult invoke in mInvokeQueue.GetConsumingEnumerable())
				invoke.Run();
		}

		private sealed class InvokeResult : IAsyncResult
		{
			private readonly Delegate mMethod;
			private readonly object[] mArgs;
			private readonly ManualResetEvent mDone = new ManualResetEvent(false);

			public InvokeResult(Delegate method, object[] args)
			{
				mMethod = method;
				mArgs = args;
			}

			public object Value { get; private set; }
			public Exception Exception { get; private set; }
			public object AsyncState { get { return null; } }
			public WaitHandle AsyncWaitHandle { get { return mDone; } }
			public bool CompletedSynchronously { get { return false; } }
			public bool IsCompleted { get; private set; }

			public void Run()
			{
				try
				{
					Value = mMethod.DynamicInvoke(mArgs);
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					Exception = ex.InnerException ?? ex;
				}
				finally
				{
					IsCompleted = true;
					mDone.Set();
				}
			}
		}
		#endregion

		#region Events
		public event EventHandler Created
		{
			add { AddEventHandler(CreatedEvent, value); }
			remove { RemoveEventHandler(CreatedEvent, value); }
		}

		public event EventHandler Destroyed
		{
			add { AddEventHandler(DestroyedEvent, value); }
			remove { RemoveEventHandler(DestroyedEvent, value); }
		}

		public event EventHandler<IdleEventArgs> Idle
		{
			add { AddEventHandler(IdleEvent, value); }
			remove { RemoveEventHandler(IdleEvent, value); }
		}

		public event WindowsModuleEventHandler ModuleLoaded
		{
			add { AddEventHandler(ModuleLoadedEvent, value); }
			remove { RemoveEventHandler(ModuleLoadedEvent, value); }
		}

		public event WindowsProcessEventHandler ChildProcessCreated
		{
			add { AddEventHandler(ChildProcessCreatedEvent, value); }
			remove { RemoveEventHandler(ChildProcessCreatedEvent, value); }
		}

		public event WindowEventHandler WindowCreated
		{
			add { AddEventHandler(WindowCreatedEvent, value); }
			remove { RemoveEventHandler(WindowCreatedEvent, value); }
		}

		public event WindowEventHandler WindowDestroyed
		{
			add { AddEventHandler(WindowDestroyedEvent, value); }
			remove { RemoveEventHandler(WindowDestroyedEvent, value); }
		}

		/// <summary>
		/// Adds a child process and announces it.
		/// </summary>
		public void AddChildProcess(WindowsProcess child)
		{
			child.Parent = this;
			mProcesses.Add(child);
			FireEvent(ChildProcessCreatedEvent, new WindowsProcessEventArgs(child));
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mProcess != null)
					mProcess.Exited -= OnProcessExited;

				if (mScanTimer != null)
					mScanTimer.Dispose();

				if (mTargetContainer != null)
					mTargetContainer.Dispose();

				mInvokeQueue.CompleteAdding();
			}
			base.Dispose(disposing);
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, WindowHelper.PidToString(mPid));
		}

		private static T SafeRead<T>(Func<T> read, T fallback = default(T))
		{
			try
			{
				return read();
			}
			catch (InvalidOperationException)
			{
				return fallback;
			}
			catch (Win32Exception)
			{
				return fallback;
			}
		}
	}
}
