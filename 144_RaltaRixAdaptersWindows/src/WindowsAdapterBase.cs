using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// The base of the adapters that hook windows processes (the windows adapter, the text adapters): it keeps the
	/// processes the adapter hooks, finds the target of a window through its process, and holds the timeouts and
	/// options the processes are run with.
	/// </summary>
	public abstract class WindowsAdapterBase : Adapter, IWindowsAdapter, IAdvancedConfigAdapter
	{
		private static readonly object ProcessCreatedEvent = new object();
		private static readonly object ProcessDestroyedEvent = new object();
		private static readonly object WindowCreatedEvent = new object();
		private static readonly object WindowDestroyedEvent = new object();

		private readonly WindowsProcessList mProcesses = new WindowsProcessList();
		private readonly Hashtable mWindowsDictionary = new Hashtable();
		private readonly Hashtable mCreatedWindowsDictionary = new Hashtable();
		private readonly ReplacementTargetManager mReplacementTargetManager = new ReplacementTargetManager();
		private readonly Dictionary<string, string> mAdvancedConfigOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private IWindow mFocusedWindow;
		private IntPtr mSelectedReparentedWindow;
		private readonly ExcludedProcessList mExcludedProcesses = new ExcludedProcessList();

		#region Options
		[DefaultValue(false)]
		public virtual bool HookChildProcesses { get; set; }

		[DefaultValue(250)]
		public virtual int IdleTimeout { get; set; } = 250;

		[DefaultValue(250)]
		public virtual int WPFIdleTimeout { get; set; } = 250;

		[DefaultValue(5000)]
		public virtual int SendMessageTimeout { get; set; } = 5000;

		[DefaultValue(30000)]
		public virtual int StartTimeout { get; set; } = 30000;

		[DefaultValue(5000)]
		public virtual int CloseTimeout { get; set; } = 5000;

		[DefaultValue(5000)]
		public virtual int TerminateTimeout { get; set; } = 5000;

		[DefaultValue(5000)]
		public virtual int JavaInvokeTimeout { get; set; } = 5000;

		[DefaultValue(WindowsProcessStopMethod.SimulateCloseThenTerminate)]
		public virtual WindowsProcessStopMethod StopMethod { get; set; } = WindowsProcessStopMethod.SimulateCloseThenTerminate;

		[DefaultValue(false)]
		public virtual bool HideApplicationAtRuntime { get; set; }

		[DefaultValue("")]
		public virtual string IeRematchEvents { get; set; } = string.Empty;

		/// <summary>
		/// Whether the browser opens links to other sites in a new process instead of the adapter's.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool OpenExternalLinksInNewProcess { get; set; }

		[Browsable(false)]
		public bool HTMLEventsEnabled { get; set; }

		[Browsable(false)]
		public Dictionary<Type, string[]> HTMLEvents { get; set; } = new Dictionary<Type, string[]>();

		[Browsable(false)]
		public virtual string AdapterFeatureFlagsJson
		{
			get { return "{}"; }
		}

		/// <summary>
		/// The advanced configuration: options "key=value" separated by ';'.
		/// </summary>
		[DefaultValue("")]
		public virtual string AdvancedConfiguration
		{
			get
			{
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, string> pair in mAdvancedConfigOptions)
					pairs.Add(pair.Key + "=" + pair.Value);

				return string.Join(";", pairs.ToArray());
			}
			set
			{
				mAdvancedConfigOptions.Clear();
				foreach (string option in (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int equals = option.IndexOf('=');
					if (equals > 0)
						mAdvancedConfigOptions[option.Substring(0, equals).Trim()] = option.Substring(equals + 1).Trim();
				}
			}
		}

		/// <summary>
		/// The value of an advanced configuration option, or null if it is not set.
		/// </summary>
		public virtual string GetAdvancedConfigOption(string key, bool traceException = false)
		{
			if (mAdvancedConfigOptions.TryGetValue(key, out string value))
				return value;

			if (traceException)
				Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this, null, $"{GetType().Name}.GetAdvancedConfigOption: option {key} is not set.");

			return null;
		}

		public virtual int GetIntAdvancedConfigOption(string key, int defaultValue)
		{
			return int.TryParse(GetAdvancedConfigOption(key), out int value) ? value : defaultValue;
		}

		/// <summary>
		/// The adapter that serves the processes this adapter drives: this adapter, unless another adapter is
		/// injected into them and overrides this.
		/// </summary>
		public virtual IAdapter GetInjectedAdapter()
		{
			return this;
		}

		/// <summary>
		/// Activates the browser tab that shows the document, when the adapter's legacy pages are shown in tabs of
		/// another browser. This adapter shows its documents in its own windows: there is no tab to activate, which
		/// is traced when the caller activates it on an error.
		/// </summary>
		public virtual void ActivateLegacyBrowserTab(IHtmlDocumentTarget document, bool error)
		{
			if (error)
				Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, this, document, $"{GetType().Name}.ActivateLegacyBrowserTab: {document.UrlString} is shown in no legacy browser tab.");
		}
		#endregion

		#region Start, show and hide
		private IAutopilotInfoProvider mAutopilotInfoProvider;
		private bool mAutopilotInfoProviderIsDefault;

		protected WindowsAdapterBase()
		{
			PerformStart += (sender, e) => e.Cancel = !StartAdapter();
		}

		/// <summary>
		/// Starts what the adapter drives; false if it could not. The base has nothing to start.
		/// </summary>
		protected virtual bool StartAdapter()
		{
			return true;
		}

		/// <summary>
		/// Starts a process of the adapter (on the adapter's invoke thread when guiThread) and takes it in; false if
		/// it did not start.
		/// </summary>
		protected bool StartProcess(WindowsProcessStartMethod method, string path, string args, string dir, string targetPath, int timeout, bool guiThread, out IWindowsProcess process)
		{
			WindowsProcess started = new WindowsProcess(this);
			bool didStart = false;
			Action start = () => didStart = started.Start(method, path, args, dir, targetPath, timeout);
			if (guiThread && InvokeRequired)
				Invoke(start, null);
			else
				start();

			process = didStart ? started : null;
			if (didStart)
				AddProcess(started);
			return didStart;
		}

		/// <summary>
		/// Starts the adapter if it is not running; returns whether it runs.
		/// </summary>
		public virtual bool AssureIsRunning()
		{
			if (!IsRunning)
				Start();

			return IsRunning;
		}

		/// <summary>
		/// Stops the adapter's processes as StopMethod says (their child processes too when the adapter hooks
		/// them), then the adapter.
		/// </summary>
		public override void Stop()
		{
			foreach (IWindowsProcess process in new ArrayList(mProcesses))
			{
				if (!process.HasExited)
					process.Stop(StopMethod, CloseTimeout, TerminateTimeout, HookChildProcesses, false);
			}
			base.Stop();
		}

		/// <summary>Shows the top level windows of the adapter's processes.</summary>
		public virtual void Show()
		{
			ShowTopLevelWindows(SW_SHOW);
		}

		/// <summary>Hides the top level windows of the adapter's processes.</summary>
		public virtual void Hide()
		{
			ShowTopLevelWindows(SW_HIDE);
		}

		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		private void ShowTopLevelWindows(int command)
		{
			foreach (IWindowsProcess process in mProcesses)
			{
				foreach (IWindow window in process.Windows)
				{
					if (window.Parent == null)
						User.ShowWindow(window.Handle, command);
				}
			}
		}

		/// <summary>
		/// The references every windows adapter project builds with.
		/// </summary>
		protected IList<string> GetBaseBuildReferences()
		{
			return new List<string> { typeof(WindowsAdapterBase).Assembly.GetName().Name + ".dll" };
		}

		/// <summary>
		/// The references the project of this adapter builds with; added when the adapter is loaded.
		/// </summary>
		protected virtual IList<string> GetDefaultBuildReferences()
		{
			return GetBaseBuildReferences();
		}

		public override void OnDeserializationComplete(object sender)
		{
			base.OnDeserializationComplete(sender);
			foreach (string reference in GetDefaultBuildReferences())
				AddBuildReference(reference);
		}

		/// <summary>
		/// Builds the application model of this adapter for the autopilot. A provider set replaces the default one;
		/// whether it replaces one set before, <see cref="ShouldSetAutopilotInfoProvider"/> says.
		/// </summary>
		[Browsable(false)]
		public IAutopilotInfoProvider AutopilotInfoProvider
		{
			get
			{
				if (mAutopilotInfoProvider == null)
				{
					mAutopilotInfoProvider = CreateDefaultAutopilotInfoProvider();
					mAutopilotInfoProviderIsDefault = true;
				}
				return mAutopilotInfoProvider;
			}
			set
			{
				if (ShouldSetAutopilotInfoProvider(mAutopilotInfoProvider, value))
				{
					mAutopilotInfoProvider = value;
					mAutopilotInfoProviderIsDefault = false;
				}
			}
		}

		/// <summary>The provider made when none was set; none in the base.</summary>
		protected virtual IAutopilotInfoProvider CreateDefaultAutopilotInfoProvider()
		{
			return null;
		}

		/// <summary>
		/// Whether a provider set replaces the current one: only the default one, or none, is replaced.
		/// </summary>
		protected virtual bool ShouldSetAutopilotInfoProvider(IAutopilotInfoProvider current, IAutopilotInfoProvider value)
		{
			return current == null || mAutopilotInfoProviderIsDefault;
		}
		#endregion

		#region Processes and windows
		[Browsable(false)]
		public WindowsProcessList Processes
		{
			get { return mProcesses; }
		}

		/// <summary>The id of the first process the adapter hooks, 0 if none.</summary>
		[Browsable(false)]
		public int ProcessId
		{
			get { return mProcesses.Count > 0 ? ((IProcessIdProvider)mProcesses[0]).Pid : 0; }
		}

		[Browsable(false)]
		public ReplacementTargetManager ReplacementTargetManager
		{
			get { return mReplacementTargetManager; }
		}

		[Browsable(false)]
		public IDictionary WindowsDictionary
		{
			get { return mWindowsDictionary; }
		}

		[Browsable(false)]
		public IDictionary CreatedWindowsDictionary
		{
			get { return mCreatedWindowsDictionary; }
		}

		public bool ContainsProcess(int processId)
		{
			return mProcesses.Contains(processId);
		}

		public IWindowsProcess GetProcessById(int id)
		{
			return mProcesses.GetByPid(id);
		}

		/// <summary>
		/// The processes the adapter does not hook.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ExcludedProcessList ExcludedProcesses
		{
			get { return mExcludedProcesses; }
		}

		/// <summary>
		/// Whether the adapter leaves the process alone: one its excluded processes name.
		/// </summary>
		public virtual bool ExcludesProcess(IWindowsProcess process)
		{
			return mExcludedProcesses.IsExcluded(process);
		}

		/// <summary>
		/// The target of a window of one of the adapter's processes, or null.
		/// </summary>
		public virtual IWindow GetWindow(IntPtr hwnd)
		{
			IWindow window = mWindowsDictionary[hwnd] as IWindow;
			if (window != null)
				return window;

			IWindowsProcess process = GetProcessById(WindowHelper.GetProcessIdByHandle(hwnd));
			if (process == null)
				return null;

			window = process.GetWindow(hwnd);
			if (window != null)
				mWindowsDictionary[hwnd] = window;

			return window;
		}

		/// <summary>
		/// Takes a process into the adapter: its windows are announced as the adapter's.
		/// </summary>
		protected virtual void AddProcess(WindowsProcess process)
		{
			if (ExcludesProcess(process) || mProcesses.Contains(process))
				return;

			mProcesses.Add(process);
			process.WindowCreated += OnProcessWindowCreated;
			process.WindowDestroyed += OnProcessWindowDestroyed;
			process.Destroyed += (sender, e) => RemoveProcess(process);
			FireEvent(ProcessCreatedEvent, new WindowsProcessEventArgs(process));
		}

		protected virtual void RemoveProcess(WindowsProcess process)
		{
			if (!mProcesses.Contains(process))
				return;

			mProcesses.Remove(process);
			process.WindowCreated -= OnProcessWindowCreated;
			process.WindowDestroyed -= OnProcessWindowDestroyed;
			FireEvent(ProcessDestroyedEvent, new WindowsProcessEventArgs(process));
		}

		private void OnProcessWindowCreated(object sender, WindowEventArgs args)
		{
			mWindowsDictionary[args.Window.Handle] = args.Window;
			mCreatedWindowsDictionary[args.Window.Handle] = args.Window;
			FireEvent(WindowCreatedEvent, args);
		}

		private void OnProcessWindowDestroyed(object sender, WindowEventArgs args)
		{
			mWindowsDictionary.Remove(args.Window.Handle);
			mCreatedWindowsDictionary.Remove(args.Window.Handle);
			if (ReferenceEquals(mFocusedWindow, args.Window))
				mFocusedWindow = null;

			FireEvent(WindowDestroyedEvent, args);
		}

		/// <summary>
		/// The processes of the adapter and their top level windows and modules.
		/// </summary>
		public override ICollection GetTargets(IControl control)
		{
			ArrayList targets = new ArrayList();
			foreach (IWindowsProcess process in mProcesses)
			{
				targets.Add(process);
				targets.AddRange(process.GetTargets(control));
			}
			return targets;
		}

		public virtual void WindowGotFocus(IWindow window)
		{
			mFocusedWindow = window;
		}

		public virtual void WindowLostFocus(IWindow window)
		{
			if (ReferenceEquals(mFocusedWindow, window))
				mFocusedWindow = null;
		}

		/// <summary>
		/// The window the user selected among those reparented into the host, IntPtr.Zero if none.
		/// </summary>
		public virtual IntPtr GetSelectedReparentedWindow()
		{
			return mSelectedReparentedWindow;
		}

		protected void SetSelectedReparentedWindow(IntPtr hwnd)
		{
			mSelectedReparentedWindow = hwnd;
		}

		/// <summary>
		/// A window that may be hidden was created: it is hidden when the application runs hidden.
		/// </summary>
		public virtual void OnHideableWindowCreated(ref Message m)
		{
			if (HideApplicationAtRuntime && !InDesign)
				User.ShowWindow(m.HWnd, 0);
		}

		/// <summary>
		/// Traces that the adapter is in a state where its targets may not answer.
		/// </summary>
		public virtual void AlertAdapterUnstable()
		{
			foreach (IWindowsProcess process in mProcesses)
			{
				if (process.HasExited)
					Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this, null, $"{GetType().Name}: process {((IProcessIdProvider)process).Pid} has exited.");
			}
		}
		#endregion

		#region Events
		public event WindowsProcessEventHandler ProcessCreated
		{
			add { Events.AddHandler(ProcessCreatedEvent, value); }
			remove { Events.RemoveHandler(ProcessCreatedEvent, value); }
		}

		public event WindowsProcessEventHandler ProcessDestroyed
		{
			add { Events.AddHandler(ProcessDestroyedEvent, value); }
			remove { Events.RemoveHandler(ProcessDestroyedEvent, value); }
		}

		public event WindowEventHandler WindowCreated
		{
			add { Events.AddHandler(WindowCreatedEvent, value); }
			remove { Events.RemoveHandler(WindowCreatedEvent, value); }
		}

		public event WindowEventHandler WindowDestroyed
		{
			add { Events.AddHandler(WindowDestroyedEvent, value); }
			remove { Events.RemoveHandler(WindowDestroyedEvent, value); }
		}

		protected void FireEvent(object key, EventArgs args)
		{
			Delegate handler = Events[key];
			if (handler != null)
				handler.DynamicInvoke(this, args);
		}
		#endregion
	}
}
