/*
 * Hosts a WPF window for browsing an adapter's component tree and inspecting the selected
 * component's properties, its target's properties, its match rules and its testable methods. A
 * tree selection runs PopulateForm, which fills pools of reusable row controls for each section.
 * Designer component-change events re-run only the sections they affect. One static background
 * poller, started by PopulateAndShow and ResumeInterrogation and stopped by SuspendInterrogation,
 * Closed and Dispose, regularly marshals to the UI thread to refresh displayed property values.
 * Reverting match rules walks a control and its children, rebuilding rules through their target
 * designers while a processing indicator is shown.
 */
namespace RaltaRix.Adapters.Design
{
	using RaltaRix.Utils.Extensions;
	using RaltaRix.Adapters.Xray;
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Windows.Interop;
	using Torrovio.RaltaRix;
	using Torrovio.RaltaRix.Models;
	using Torrovio.RaltaRix.Services;
	using RaltaRix.Diagnostics;
	using RaltaRix.Utils;
	using RaltaRix.Services;
	using RaltaRix.Design;
	using RaltaRix.Adapters.Design.Interrogation;
	using RaltaRix.Adapters.Virtual.VirtualMatchRules;
	using Key = System.Windows.Input.Key;

	/// <summary>
	/// Interrogation dialog that displays adapter component and its properties.
	/// </summary>
	public partial class InterrogationForm : Window, IDisposable, System.Windows.Forms.IWin32Window
	{
		#region Internal Enums and Classes
		/// <summary>
		/// Runs one background loop at a time that calls a supplied action and then sleeps for
		/// PollTimeMilliseconds. Static state holds the current instance and a shared gate that
		/// pauses every poller.
		/// </summary>
		private class PollThread : IDisposable
		{
			#region Fields

			/// <summary>
			/// Every new poller resets PollTimeMilliseconds to this value, so a changed interval
			/// lasts only until the next StartPolling.
			/// </summary>
			private const int DEFAULT_POLL_TIME = 1000;
			private const string THREAD_NAME = "Polling Thread";
			/// <summary>
			/// The only poller the static methods know about; StartPolling disposes it before
			/// replacing it.
			/// </summary>
			private static PollThread mCurrentInstance;
			/// <summary>
			/// Shared gate that starts signaled, so polling is active by default. While it is
			/// reset, each loop blocks in WaitAny until the gate is set again or the exit event
			/// fires.
			/// </summary>
			private static ManualResetEvent mPollingActive = new ManualResetEvent(true);
			/// <summary>
			/// Wakes this instance's loop from WaitAny when exit is requested. The worker thread
			/// disposes it on the way out and nulls the field, and Dispose checks for null before
			/// setting it.
			/// </summary>
			private ManualResetEvent mExitThread = new ManualResetEvent(false);
			private Thread mThread;
			/// <summary>
			/// Loop flag read by the worker thread and cleared by Dispose.
			/// </summary>
			private bool mRunThread;

			#endregion

			#region Properties

			/// <summary>
			/// Static, so the interval is shared by whichever poller is running.
			/// </summary>
			public static int PollTimeMilliseconds { get; set; }

			public static bool PollingActive
			{
				// Can't (yet) access zero timeout via wrapper class
				get { return mPollingActive.WaitOne(0); }
				// Setting true releases a poller blocked on the gate. Setting false makes the next
				// loop iteration block before it calls the action; the thread itself keeps
				// running.
				set
				{
					if (value)
						mPollingActive.Set();
					else
						mPollingActive.Reset();
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// Starts the worker at once. IsBackground is never set, so this is a foreground
			/// thread.
			/// </summary>
			private PollThread(Action threadFunction)
			{
				mRunThread = true;
				// Resetting the static interval here means each StartPolling goes back to 1000 ms.
				PollTimeMilliseconds = DEFAULT_POLL_TIME;
				mThread = new Thread(() =>
					{
						while (mRunThread)
						{
							// Waits for either the exit event or the gate. The gate is a
							// manual-reset event and stays signaled, so it never throttles on its
							// own; the Sleep below sets the pace.
							WaitHandle.WaitAny(new WaitHandle[] { mExitThread, mPollingActive });
							// Checked again because WaitAny may have returned for the exit event
							// rather than the gate.
							if (!mRunThread)
								break;
							// An exception from the poll action is published and the loop carries
							// on, so one failed refresh does not end polling.
							try
							{
								threadFunction();
							}
							catch (Exception ex)
							{
								Diagnostic.PublishException(ex);
							}
							// The exit event does not interrupt this Sleep, so after Dispose the
							// thread can keep running for up to one more interval before it sees
							// the cleared flag and leaves.
							Thread.Sleep(PollTimeMilliseconds);
						}
						// The field is nulled before the event is disposed, so a later Dispose
						// finds null and does not set a disposed event.
						var exitThread = mExitThread;
						mExitThread = null;
						exitThread.Dispose();
					});
				mThread.Name = THREAD_NAME;
				mThread.Start();
			}

			#endregion

			#region Methods

			/// <summary>
			/// Keeps at most one live poller by telling the previous one to exit before starting a
			/// new thread. The new thread calls the action right away if the gate is signaled.
			/// </summary>
			public static void StartPolling(Action pollFunction)
			{
				if (mCurrentInstance != null)
					mCurrentInstance.Dispose();
				mCurrentInstance = new PollThread(pollFunction);
			}

			/// <summary>
			/// Asks the current poller to exit. The reference is kept, so repeat calls, and a later
			/// StartPolling, only send the same request again.
			/// </summary>
			public static void StopPolling()
			{
				if (mCurrentInstance != null)
					mCurrentInstance.Dispose();
			}
			
			#endregion

			#region IDisposable Members

			/// <summary>
			/// Clears the loop flag and wakes the worker through the exit event on
			/// mCurrentInstance, which is the instance the static methods always call this on. The
			/// thread finishes on its own afterwards.
			/// </summary>
			public void Dispose()
			{
				mRunThread = false;
				if (mCurrentInstance != null && mCurrentInstance.mExitThread != null)
					mCurrentInstance.mExitThread.Set();
				mThread = null;
			}

			#endregion
		}

		/// <summary>
		/// One method signature from the standard members service: parameter types as a
		/// comma-separated string and the return type as a type-name string, matched against
		/// reflected methods in GetStandardMethods. Equality is by reference, so a HashSet of these
		/// keeps duplicate signatures.
		/// </summary>
		private class MethodArguments
		{
			internal MethodArguments(string name, string parameterTypes, string returnType)
			{
				// GetMethods already drops empty names, so in the flow shown this throw acts only
				// as a guard.
				if (string.IsNullOrEmpty(name))
				{
					throw new ArgumentException("The text for 'name' cannot be blank.");
				}

				Name = name;
				ParameterTypes = parameterTypes;
				ReturnType = returnType;
			}

			#region Properties

			public string Name
			{
				get;
				private set;
			}

			public string ParameterTypes
			{
				get;
				private set;
			}

			public string ReturnType
			{
				get;
				private set;
			}

			#endregion
		}

		/// <summary>
		/// Tells RevertToLegacyMatchRulesRecursively where the walk is. A first call with Parent
		/// switches to Descendant for the children, and Descendant makes legacy rule creation pass
		/// the UseKeysOrQuery option.
		/// </summary>
		private enum AncestryRelation
		{
			None,
			Descendant,
			Parent
		}
		#endregion

		#region Fields

		/// <summary>
		/// Limits how many base types GetStandardProperties visits while looking for a type the
		/// standard members service knows.
		/// </summary>
		private const int MAX_TYPE_PARENTS = 100;
		/// <summary>
		/// Width in device-independent units taken off section content so it stays inside the tree
		/// item's right edge.
		/// </summary>
		private const int SECTION_RIGHT_MARGIN = 20;
		private const string NORMAL_INTERROGATION_TITLE = "Interrogation Form";
		/// <summary>
		/// Format for RevertToLegacyMatchRulesWithIndicator when the control has no children; {0}
		/// is replaced by the control's name.
		/// </summary>
		private const string UPDATING_MATCH_RULE_MESSAGE_NO_CHILDREN = "Updating match rules for {0}...";
		private const string UPDATING_MATCH_RULE_MESSAGE = "Updating match rules for {0} and its children...";

		private IDesignerHost mDesignerHost;
		private IServiceProvider mServiceProvider;
		private IComponentChangeService mComponentChangeService;
		private IMatchRuleDebuggerService mMatchRuleDebuggerService;
		private IExtendedUIService mUIService;
		private IStandardMembersService mStandardMembersService;
		private IDeleteCommandInvoker mDeleteCommandInvoker;
		private ISensitiveDataService mSensitiveDataService;
		private ISelectionService mSelectionService;
		private IProcessingIndicatorService mProcessingIndicatorService;
		/// <summary>
		/// Row pools reused across selections. Each Populate method adds rows when more are needed
		/// and collapses surplus rows rather than removing them, so rows are created only once.
		/// </summary>
		private List<MatchRuleItem> mMatchRuleItems;
		private List<MethodItem> mMethodItems;
		private List<PropertyItem> mControlPropertyItems;
		private List<PropertyItem> mTargetPropertyItems;
		/// <summary>
		/// Last target type seen for each control. It lets PopulateTargetProperties keep the
		/// property layout for a control whose target is currently null.
		/// </summary>
		private Dictionary<ControlBase, Type> mTypeCache = new Dictionary<ControlBase, Type>();
		/// <summary>
		/// Created on first use. Maps a control type to its matched methods, sorted by name.
		/// </summary>
		private Dictionary<Type, List<MethodInfo>> mMethodsTypeCache;

		/// <summary>
		/// Guards mSkipReactivation, which the UI thread and the delayed task in SelectComponent
		/// both touch.
		/// </summary>
		private object mSkipLock = new object();

		/// <summary>
		/// Verbs captured by PopulateHamburgerMenu for the selected component. The menu click
		/// handlers invoke them and do nothing when a verb is null.
		/// </summary>
		private DesignerVerb mHighlightVerb;
		private DesignerVerb mViewQueryVerb;
		private DesignerVerb mAddContextMenuItemsVerb;
		private DesignerVerb mAddControlRegionsVerb;
		private DesignerVerb mAddMenuItemsVerb;
		private DesignerVerb mAddDownloadVerb;
		/// <summary>
		/// Mirrors the text of the cbModes items; AddMode and RemoveMode keep the two in step.
		/// </summary>
		private List<string> mModeStrings;
		/// <summary>
		/// Set when the window activates. The delayed task in SelectComponent reads it and skips
		/// Activate when the window became active in the meantime.
		/// </summary>
		private bool mSkipReactivation = false;
		private bool mIsDisposed = false;
		/// <summary>
		/// Becomes true on the first ContentRendered. Until then, visibility changes do not run the
		/// listening check.
		/// </summary>
		private bool mInitialRenderComplete = false;
		private INotificationMessageBridge mNotificationMessageBridge;
		private readonly InterrogationOptions mInterrogationOptions;
		/// <summary>
		/// Set by the notification's close callback, after which CheckForIECompatibilityMode
		/// returns early and the message is not shown again.
		/// </summary>
		private bool mIEWarningClosed = false;

		/// <summary>
		/// True only while the left button is down on a maximized window, which lets OnMouseMove
		/// restore the window and drag it.
		/// </summary>
		private bool mMouseLeftButtonDown = false;
		/// <summary>
		/// Size saved by ToggleWindowState and put back by Window_StateChanged.
		/// </summary>
		private double mPreviousWidth;
		private double mPreviousHeight;

		#endregion

		#region Properties
		public string DelayTimeText
		{
			get 
			{
				return txtDelayTime.Text; 
			}
			set
			{
				txtDelayTime.Text = value;
			}
		}

		public Cursor InterrogationCursor { get; set; }

		/// <summary>
		/// The constructor sets this to 5. It changes only when the delay dialog opened by
		/// ChkDelayed_Checked is confirmed.
		/// </summary>
		public int DelayedInterrogationTime { get; private set; }

		public string SelectedMode
		{
			get 
			{
				// Null when nothing is selected or the selected entry is not a ComboBoxItem.
				return (cbModes.SelectedItem as ComboBoxItem)?.Content?.ToString();
			}
		}

		public bool IsDisposed
		{
			get
			{
				return mIsDisposed;
			}
		}

		public string[] ModeItems
		{
			get
			{
				// Returns a copy, so callers cannot change the internal list.
				return mModeStrings.ToArray();
			}
		}

		public bool InvokeRequired
		{
			get
			{
				// True off the UI thread. When Dispatcher is null, the negation yields null and ??
				// makes the result true.
				return !Dispatcher?.CheckAccess() ?? true;
			}
		}

		public Image InterrogationTargetImage { get { return imgInterrogationTarget; } }
		public ListBox ErrorsList { get { return lstErrors; } }
		public Button ClearErrorsButton { get { return btnClearErrors; } }
		public Button ViewMatchRulesButton { get { return btnViewMatchRules; } }
		public CheckBox DelayedInterrogationCheckbox { get { return chkDelayed; } }

		#endregion

		#region Constructors

		/// <summary>
		/// InitializeComponent must run before any named control is touched, and every handler
		/// subscribed here is removed again in Dispose.
		/// </summary>
		public InterrogationForm(IServiceProvider serviceProvider,
			InterrogationOptions interrogationOptions)
		{
			mServiceProvider = serviceProvider;
			mInterrogationOptions = interrogationOptions;
			mMatchRuleItems = new List<MatchRuleItem>();
			mMethodItems = new List<MethodItem>();
			mControlPropertyItems = new List<PropertyItem>();
			mTargetPropertyItems = new List<PropertyItem>();
			mModeStrings = new List<string>();
			this.InitializeComponent();
			mDesignerHost = serviceProvider.GetService<IDesignerHost>(true);
			mUIService = serviceProvider.GetService<IExtendedUIService>(true);
			mStandardMembersService = serviceProvider.GetService<IStandardMembersService>(true);
			mSelectionService = serviceProvider.GetService<ISelectionService>(true);
			mDeleteCommandInvoker = serviceProvider.GetService<IDeleteCommandInvoker>(true);
			mSensitiveDataService = mServiceProvider.GetService<ISensitiveDataService>(true);
			mProcessingIndicatorService = serviceProvider.GetService<IProcessingIndicatorService>(true);
			mComponentChangeService = serviceProvider.GetService<IComponentChangeService>(true);
			// These subscriptions let the service hold a reference to this form until Dispose
			// removes them; closing the window alone does not remove them.
			mComponentChangeService.ComponentChanged += this.ComponentChangeService_ComponentChanged;
			mComponentChangeService.ComponentRemoved += this.ComponentChangeService_ComponentRemoved;
			mNotificationMessageBridge = serviceProvider.GetService<INotificationMessageBridge>(true);

			var adapter = mDesignerHost.RootComponent as IAdapter;
			this.lblFormTitle.Content = "Interrogation Form - " + adapter?.Name;
			this.Title = NORMAL_INTERROGATION_TITLE;
			// Caps the height 150 units below the primary screen height; a 1080-unit screen allows
			// at most 930.
			this.MaxHeight = SystemParameters.PrimaryScreenHeight - 150;
			DelayedInterrogationTime = 5;
			this.treeComponents.SelectedItemChanged += this.TreeComponents_SelectedItemChanged;
			this.pnlProperties.Children.Clear();
			this.pnlTargetProperties.Children.Clear();
			this.pnlMatchRules.Children.Clear();
			this.pnlTestMethods.Children.Clear();
			this.pnlErrors.Visibility = Visibility.Collapsed;
			// Every section starts hidden until a tree item is selected.
			ClearAllSections();
			ResetSelectedMode();
			this.ShowCreateGlobalWebPageOption = mInterrogationOptions.ShowCreateGlobalWebPage;
			this.ShowCreateGlobalDocumentOption = mInterrogationOptions.ShowCreateGlobalDocument;
			// Each configured mode goes through AddMode, which ignores duplicates.
			mInterrogationOptions.Modes.ForEach(
						(string mode) =>
						{
							this.AddMode(mode);
						},
						safe: true);

			// A preselected mode takes effect only if a matching item was added above, because
			// SelectMode ignores unknown text.
			if (!string.IsNullOrWhiteSpace(mInterrogationOptions.SelectedMode))
			{
				SelectMode(mInterrogationOptions.SelectedMode);
			}

			// Gives the options object a reference back to this form.
			mInterrogationOptions.InterrogationForm = this;
			var cursorStream = GetType().Assembly.GetManifestResourceStream("RaltaRix.Adapters.Design.InterrogationCursor.cur");
			InterrogationCursor = new Cursor(cursorStream);
			// Lets keyboard input reach this WPF window when it is shown modeless from a Windows
			// Forms host.
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
			// The ContentRendered handler unsubscribes itself after the first render.
			ContentRendered += this.InterrogationForm_ContentRendered;
			IsVisibleChanged += InterrogationForm_IsVisibleChanged;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Records the selected control's current target type in mTypeCache. Without a selected
		/// control or a target it does nothing and leaves any earlier entry in place.
		/// </summary>
		public void CacheTargetType()
		{
			ControlBase controlBase = treeComponents?.SelectedItem?.Component as ControlBase;
			if (controlBase == null) return;
			ITarget target = controlBase.Target;
			if (target == null)
			{
				return;
			}

			Type targetType = target.GetType();
			mTypeCache[controlBase] = targetType;
		}

		/// <summary>
		/// Rebuilds only the target-dependent parts for the selected control: target properties,
		/// match rules and the menu. The test methods are shown again so their enabled state
		/// follows the current match. Control properties and method rows are left as they are.
		/// </summary>
		public void RefreshFormTarget()
		{
			// Only Hidden skips the work; a Collapsed window still repopulates.
			if (this.Visibility == Visibility.Hidden)
			{
				return;
			}
			ControlBase controlBase = treeComponents?.SelectedItem?.Component as ControlBase;
			if (controlBase == null) return;
			PopulateTargetProperties(controlBase);
			PopulateMatchRules(controlBase);
			PopulateHamburgerMenu(controlBase);
			SetTestMethodsSectionVisibility(true);
		}

		/// <summary>
		/// Full repopulation through PopulateForm, skipped while the window is Hidden.
		/// </summary>
		public void RefreshForm()
		{
			if (this.Visibility == Visibility.Hidden)
			{
				return;
			}
			PopulateForm();
		}

		/// <summary>
		/// Mirrors a Windows Forms strip as a WPF ContextMenu opened at screen point x,y. Each WPF
		/// item keeps its source item in Tag, so the click and focus handlers can forward to it,
		/// and the menu keeps the strip for WrapperMenu_Closed. An empty or null strip shows
		/// nothing.
		/// </summary>
		public void ShowContextMenu(System.Windows.Forms.ContextMenuStrip contextMenu, int x, int y)
		{
			if (contextMenu == null || contextMenu.Items.Count == 0) return;
			// Transpose to built-in WPF menu
			ContextMenu wrapperMenu = new ContextMenu();
			wrapperMenu.Closed += this.WrapperMenu_Closed;
			wrapperMenu.Tag = contextMenu;
			// The foreach cast requires every strip item to be a ToolStripMenuItem; any other item
			// type throws InvalidCastException here.
			foreach (System.Windows.Forms.ToolStripMenuItem menuItem in contextMenu.Items)
			{
				MenuItem wrapperItem = new MenuItem()
				{
					Header = menuItem.Text,
					Tag = menuItem
				};
				wrapperItem.Click += this.WrapperMenuItem_Click;
				wrapperItem.GotFocus += this.WrapperMenuItem_GotFocus;
				wrapperMenu.Items.Add(wrapperItem);
			}
			// Absolute placement makes the offsets screen coordinates rather than positions
			// relative to this window.
			wrapperMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
			wrapperMenu.HorizontalOffset = x;
			wrapperMenu.VerticalOffset = y;
			wrapperMenu.IsOpen = true;
		}

		public void SelectComponent(IComponent component)
		{
			if (this.Visibility == Visibility.Hidden)
			{
				return;
			}
			treeComponents.SelectComponent(component);
			// Clobber previous end-of-continue activation
			lock (mSkipLock)
				this.mSkipReactivation = false;
			// Tree may close on click, so queue up activation after a delay
			Task.Run(() =>
				{
					// If Window_Activated fires during this 1000 ms wait, the flag is set and the
					// task returns without activating the window a second time.
					Thread.Sleep(1000);
					lock (mSkipLock)
					{
						if (mSkipReactivation)
							return;
					}
					// Activate has to run on the UI thread, so the task marshals back through the
					// dispatcher.
					this.Dispatcher.Invoke(() => { this.Activate(); });
				});
		}

		/// <summary>
		/// Compares against each item's content text, so adding an existing mode changes nothing
		/// and mModeStrings stays in step with cbModes.
		/// </summary>
		public void AddMode(string mode)
		{
			foreach (ComboBoxItem item in cbModes.Items)
			{
				if (item.Content.ToString() == mode)
				{
					// Already there
					return;
				}
			}
			mModeStrings.Add(mode);
			cbModes.Items.Add(new ComboBoxItem() { Content = mode });
		}

		public void RemoveMode(string mode)
		{
			foreach (ComboBoxItem item in cbModes.Items)
			{
				if (item.Content.ToString() == mode)
				{
					// Returning right after Remove keeps the foreach from going on over a
					// collection that has just changed.
					cbModes.Items.Remove(item);
					mModeStrings.Remove(mode);
					return;
				}
			}
		}

		/// <summary>
		/// Selects the first item whose text equals mode. Unknown text leaves the current selection
		/// as it is.
		/// </summary>
		public void SelectMode(string mode)
		{
			foreach (ComboBoxItem item in cbModes.Items)
			{
				if (item.Content.ToString() == mode)
				{
					item.IsSelected = true;
					return;
				}
			}
		}

		/// <summary>
		/// Builds the tree, resolves the match rule debugger service on the first call only, and
		/// starts polling. The window stays hidden while an interrogation service reports
		/// recording, but polling starts even then. Methods that use the debugger service need this
		/// to have run first.
		/// </summary>
		public void PopulateAndShow()
		{
			treeComponents.InitializeTree(mDesignerHost.RootComponent, this, mServiceProvider);
			if (mMatchRuleDebuggerService == null)
			{
				mMatchRuleDebuggerService = mServiceProvider.GetService<IMatchRuleDebuggerService>(true);
			}
			treeComponents.RefreshMatchedImages();
			bool show = true;
			// This service may be absent; without it, the form is always shown.
			var interrogationService = mServiceProvider?.GetService<IInterrogationService>(false);
			if (interrogationService != null)
			{
				show = !interrogationService.Recording;
			}
			if (show)
			{
				Show();
			}

			PollThread.StartPolling(this.PollingRefreshProperties);
		}

		/// <summary>
		/// Stop the polling thread because the workbench is in complete record mode
		/// and interrogation is not possible.  The <paramref name="allowInterrogation"/> flag can be used
		/// to enable or disable interrogation based on workbench recording state.
		/// </summary>
		public void SuspendInterrogation(string title, bool allowInterrogation)
		{
			var adapter = mDesignerHost.RootComponent as IAdapter;
			// Requires the root component to be an IAdapter; otherwise this dereference throws.
			var adapterName = adapter.Name;
			this.lblFormTitle.Content = title + " - " + adapterName;
			this.Title = title;
			BitmapImage bi3 = new BitmapImage();
			// The using disposes the resource stream once EndInit has loaded the image.
			using (Stream stream = Application.GetResourceStream(new Uri(@"pack://application:,,,/Torrovio.Product;component//113_RaltaRixAdaptersDesign/src/Resources/SuspendedInterrogator.Image.gif"))?.Stream)
			{
				bi3.BeginInit();
				bi3.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // To release the stream
				bi3.StreamSource = stream;
				bi3.EndInit();
			}
			this.imgInterrogationTarget.Source = bi3;
			// allowInterrogation only decides whether the capture image stays usable; polling
			// stops in either case.
			this.imgInterrogationTarget.IsEnabled = allowInterrogation;
			PollThread.StopPolling();
		}

		/// <summary>
		/// Enable the polling thread because the workbench has changed from recording state
		/// back to interrogating state.  Previously suspended polling functionality resumed.
		/// </summary>
		public void ResumeInterrogation()
		{
			var adapter = mDesignerHost.RootComponent as IAdapter;
			var adapterName = adapter.Name;
			this.lblFormTitle.Content = "Interrogation Form - " + adapterName;
			this.Title = NORMAL_INTERROGATION_TITLE;
			BitmapImage bi3 = new BitmapImage();
			using (Stream stream = Application.GetResourceStream(new Uri(@"pack://application:,,,/Torrovio.Product;component//113_RaltaRixAdaptersDesign/src/Resources/InterrogationIcon.bmp"))?.Stream)
			{
				bi3.BeginInit();
				bi3.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // To release the stream
				bi3.StreamSource = stream;
				bi3.EndInit();
			}
			this.imgInterrogationTarget.Source = bi3;
			this.imgInterrogationTarget.IsEnabled = true;

			// Starts a new poller, which also puts the interval back to the default.
			PollThread.StartPolling(this.PollingRefreshProperties);
		}

		/// <summary>
		/// Hands back the previous gate state so a caller can pause polling without stopping the
		/// thread and then restore it: pass false, do the work, then pass the saved value.
		/// </summary>
		public void SetPropertyPolling(bool active, out bool originalPolling)
		{
			originalPolling = PollThread.PollingActive;
			PollThread.PollingActive = active;
		}

		public void ResetSelectedMode()
		{
			this.cbModes.SelectedIndex = 0;
		}

		/// <summary>
		/// Hides the global document option only; the global web page option keeps its current
		/// visibility.
		/// </summary>
		public void ResetFormOptions()
		{
			ResetSelectedMode();
			this.ShowCreateGlobalDocumentOption = false;
		}

		public void ClearErrors()
		{
			lstErrors.Items.Clear();
			pnlErrors.Visibility = Visibility.Collapsed;
		}

		#endregion

		#region IInterrogationForm Members

		public bool ShowCreateGlobalWebPageOption
		{
			get { return (this.pnlCreateGlobalWebPage.Visibility == Visibility.Visible); }
			// Visibility and IsEnabled change together, so a hidden option is also disabled.
			set
			{
				this.pnlCreateGlobalWebPage.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				this.pnlCreateGlobalWebPage.IsEnabled = value;
			}
		}

		public bool CreateGlobalWebPage
		{
			// An indeterminate checkbox counts as false. Unlike CreateGlobalDocument, this returns
			// the checkbox state even when the option is hidden.
			get { return this.chkCreateGlobalWebPage.IsChecked.GetValueOrDefault(); }
		}

		public bool ShowCreateGlobalDocumentOption
		{
			get { return (this.pnlCreateGlobalDocument.Visibility == Visibility.Visible); }
			set
			{
				this.pnlCreateGlobalDocument.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				this.pnlCreateGlobalDocument.IsEnabled = value;
			}
		}

		public bool CreateGlobalDocument
		{
			get
			{
				// The option is disabled whenever it is hidden, so a hidden option always reads
				// false here.
				if (this.pnlCreateGlobalDocument.IsEnabled)
				{
					return this.chkCreateGlobalDocument.IsChecked.GetValueOrDefault();
				}
				return false;
			}
		}

		#endregion

		#region IWin32Window Members

		public IntPtr Handle
		{
			// WindowInteropHelper returns zero until the native window has been created.
			get { return (new WindowInteropHelper(this)).Handle; }
		}

		#endregion

		#region IInterrogationForm Members

		/// <summary>
		/// Each error also makes the errors panel visible; ClearErrors hides it again.
		/// </summary>
		public void AddError(IControl control, string error)
		{
			this.lstErrors.Items.Add(new ListBoxItem()
			{
				Focusable = false,
				Content = new ControlCreationError(control, error)
			});
			this.pnlErrors.Visibility = Visibility.Visible;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Tears down in roughly the reverse order of the constructor: it drops the caches,
		/// unsubscribes events, disposes the tree, stops the shared poller and closes the window.
		/// The Closed handler then stops polling again and sets IsDisposed.
		/// </summary>
		public void Dispose()
		{
			if (mTypeCache != null)
			{
				mTypeCache.Clear();
				mTypeCache = null;
			}

			if (mMethodsTypeCache != null)
			{
				mMethodsTypeCache.Clear();
				mMethodsTypeCache = null;
			}

			ContentRendered -= this.InterrogationForm_ContentRendered;
			IsVisibleChanged -= InterrogationForm_IsVisibleChanged;
			this.treeComponents.SelectedItemChanged -= this.TreeComponents_SelectedItemChanged;
			treeComponents.Dispose();
			mDesignerHost = null;
			mMatchRuleDebuggerService = null;
			mDeleteCommandInvoker = null;
			mSelectionService = null;
			if (mComponentChangeService != null)
			{
				mComponentChangeService.ComponentChanged -= this.ComponentChangeService_ComponentChanged;
				mComponentChangeService.ComponentRemoved -= this.ComponentChangeService_ComponentRemoved;
				mComponentChangeService = null;
			}
			PollThread.StopPolling();
			Close();
		}

		/// <summary>
		/// Pushes the tree's selection into the designer selection service, and only for components
		/// that have a Site.
		/// </summary>
		public void SynchronizeWithObjectExplorer()
		{
			IComponent component = treeComponents.SelectedItem?.Component;
			if (component?.Site != null)
			{
				mSelectionService.SetSelectedComponents(new object[] { }); // Necessary to ensure this will raise event
				mSelectionService.SetSelectedComponents(new object[] { component });
			}
		}

		/// <summary>
		/// OverrideSelectedControl and EndSelectedControlOverride bracket a period in which the
		/// debugger service treats the tree's selection as the selected control. They need
		/// PopulateAndShow to have resolved that service.
		/// </summary>
		public void OverrideSelectedControl()
		{
			var control = treeComponents.SelectedItem?.Component as IControl;
			if (control?.Site == null) return;
			mMatchRuleDebuggerService.AlternateSelectedControl = control;
		}

		public void EndSelectedControlOverride()
		{
			mMatchRuleDebuggerService.AlternateSelectedControl = null;
		}

		public void RevertToLegacyMatchRules(MatchControl control)
		{
			if (control == null)
			{
				throw new ArgumentException("Match control cannot be null.");
			}

			// Reverting runs only when this check finds such a rule, but matching is refreshed and
			// the clone image updated in every case.
			if (ContainsTorrovioIdMatchRule(control))
			{
				RevertToLegacyMatchRulesWithIndicator(control);
			}

			mMatchRuleDebuggerService.RefreshMatching();
			treeComponents.UpdateCloneImage(control);
		}

		public void SuspendRendering()
		{
			treeComponents.SuspendRendering();
		}

		public void ResumeRendering()
		{
			treeComponents.ResumeRendering();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// While the tree's drop-down is open, a click anywhere on the window cancels that
		/// selection first.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (treeComponents.PopDropDown.IsOpen)
			{
				treeComponents.CancelSelection();
			}
			// If we're over the graphic, don't interfere with drag behavior
			if (imgInterrogationTarget.IsMouseCaptured)
				return;

			// A double click toggles maximize and does not start a drag.
			if (e.ClickCount == 2)
			{
				ToggleWindowState();
				return;
			}

			// The flag lets OnMouseMove restore a maximized window to Normal at the top-left
			// corner and drag it from there.
			if (WindowState == System.Windows.WindowState.Maximized)
				mMouseLeftButtonDown = true;
			DragMove();
		}

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			// Runs only between a button-down on a maximized window and the following button-up.
			if (mMouseLeftButtonDown && WindowState == System.Windows.WindowState.Maximized)
			{
				WindowState = System.Windows.WindowState.Normal;
				Top = 0;
				Left = 0;
				DragMove();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			mMouseLeftButtonDown = false;
			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			// Guarantees that the popup closes
			if (treeComponents.PopDropDown.IsOpen)
			{
				// Moving the offset by one and back makes the popup re-evaluate its placement
				// after the window moves, without changing its net offset.
				treeComponents.PopDropDown.HorizontalOffset += 1;
				treeComponents.PopDropDown.HorizontalOffset -= 1;
			}
			base.OnLocationChanged(e);
		}

		/// <summary>
		/// Runs once: it marks the first render complete, runs the listening check and then
		/// unsubscribes.
		/// </summary>
		void InterrogationForm_ContentRendered(object sender, EventArgs e)
		{
			mInitialRenderComplete = true;
			CheckForIECompatibilityMode();
			this.ContentRendered -= this.InterrogationForm_ContentRendered;
		}

		void InterrogationForm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any state other than Visible clears notifications. After the first render, each time
			// the window is shown again the check runs again.
			if (this.Visibility != System.Windows.Visibility.Visible)
			{
				mNotificationMessageBridge.ClearNotifications();
				return;
			}
			if (mInitialRenderComplete)
			{
				CheckForIECompatibilityMode();
			}
		}

		/// <summary>
		/// Puts back the size saved by ToggleWindowState on every state change, and turns the
		/// resize grip back on when the state returns to Normal.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e)
		{
			Width = mPreviousWidth;
			Height = mPreviousHeight;
			if (WindowState == System.Windows.WindowState.Normal)
			{
				ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			}
		}

		private void ToggleWindowState()
		{
			mPreviousWidth = Width;
			mPreviousHeight = Height;
			if (this.WindowState == System.Windows.WindowState.Normal)
				this.WindowState = System.Windows.WindowState.Maximized;
			else
				this.WindowState = System.Windows.WindowState.Normal;
		}

		private void CheckForIECompatibilityMode()
		{
			// Returns early once the user has closed the notification, so it is shown again only
			// until then.
			if (mServiceProvider == null || mIEWarningClosed) return;

			// Requires the root component to be an IDesignComponent. Its unique id, as a string,
			// is the key the adapter info service is asked about.
			ComponentIdentity adapterCallbackedId = ((IDesignComponent)mDesignerHost.RootComponent).UniqueId;
			var adapterInfoService = mServiceProvider.GetService<IAdapterInfoService>(true);
			if (adapterInfoService.SkippedListeningToIe(adapterCallbackedId.ToString()))
			{
				string message = "Currently not listening for IE compatibility mode activity for this application. To interact with controls on an IE compatibility mode page, stop all Edge processes and restart interrogation.";
				// The close callback sets the flag, so later calls return at the first line.
				mNotificationMessageBridge.ShowNotification(message, () => mIEWarningClosed = true, true);
			}
		}

		/// <summary>
		/// When closing the WPF ContextMenu, discard the Windows Forms menu.
		/// Give a chance to trigger cleanup code (paint event wiring in CodeControl)
		/// </summary>
		private void WrapperMenu_Closed(object sender, RoutedEventArgs e)
		{
			// Unsubscribes itself, because each ShowContextMenu builds and subscribes a new
			// wrapper menu. OnClose is called only when the strip in Tag implements
			// ISelectableContextMenuStrip.
			ContextMenu wrapperMenu = sender as ContextMenu;
			if (wrapperMenu != null)
			{
				ISelectableContextMenuStrip contextMenu = wrapperMenu.Tag as ISelectableContextMenuStrip;
				if (contextMenu != null)
				{
					contextMenu.OnClose();
				}
				wrapperMenu.Closed -= this.WrapperMenu_Closed;
			}
		}

		/// <summary>
		/// Simulate menu item click on Windows Forms equivalent.
		/// </summary>
		private void WrapperMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Forwards the click through PerformClick, so the strip item's own Click handlers run.
			var wrapperMenuItem = sender as MenuItem;
			if (wrapperMenuItem != null)
			{
				var contextMenuItem = wrapperMenuItem.Tag as System.Windows.Forms.ToolStripMenuItem;
				if (contextMenuItem != null)
				{
					contextMenuItem?.PerformClick();
				}
			}
		}

		private void WrapperMenuItem_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focus on a WPF item, from mouse or keyboard, calls PerformSelect on the source item
			// when it implements ISelectableToolStripMenuItem.
			var wrapperMenuItem = sender as MenuItem;
			if (wrapperMenuItem != null)
			{
				var toolStripMenuItem = wrapperMenuItem.Tag as ISelectableToolStripMenuItem;
				if (toolStripMenuItem != null)
				{
					toolStripMenuItem.PerformSelect();
				}
			}
		}

		/// <summary>
		/// This method is called by a polling thread which is created at the form's showing.
		/// This thread refreshes the name and value for the form's PropertyItem records.
		/// mTargetPropertyItems contains the list of target property records.
		/// </summary>
		private void PollingRefreshProperties()
		{
			// Dispatcher.Invoke blocks the polling thread until the UI thread has refreshed both
			// pools, so refreshes never overlap and the next sleep starts only after each one
			// finishes.
			Dispatcher.Invoke(() =>
			{
				RefreshPropertyValues(mControlPropertyItems);
				RefreshPropertyValues(mTargetPropertyItems);
			});
		}

		/// <summary>
		/// Collapsed surplus rows are refreshed as well, since the whole pool is walked.
		/// </summary>
		private void RefreshPropertyValues(List<PropertyItem> itemPool)
		{
			foreach (var item in itemPool)
			{
				// A row is skipped only while this window is active and that row's editor has
				// focus, so a value being typed is not overwritten.
				if (!IsActive || !item.EditorHasFocus)
				{
					item.RefreshNameAndValue();
				}
			}
		}

		private void BtnViewMatchRules_Click(object sender, RoutedEventArgs e)
		{
			// Selects the component in the designer first so the targets tab opens on it.
			SynchronizeWithObjectExplorer();
			IAdapterDesignUIBridge adapterDesignerBridge =
				mServiceProvider.GetService<IAdapterDesignUIBridge>(true);
			adapterDesignerBridge.ActivateTargetsTab();
		}

		private void MItmHighlight_Click(object sender, RoutedEventArgs e)
		{
			mHighlightVerb?.Invoke();
		}

		private void MItmViewQuery_Click(object sender, RoutedEventArgs e)
		{
			mViewQueryVerb?.Invoke();
		}

		private void MItmAddContextMenuItems_Click(object sender, RoutedEventArgs e)
		{
			mAddContextMenuItemsVerb?.Invoke();
		}

		private void MItmAddControlRegions_Click(object sender, RoutedEventArgs e)
		{
			mAddControlRegionsVerb?.Invoke();
		}

		private void MItmAddMenuItems_Click(object sender, RoutedEventArgs e)
		{
			mAddMenuItemsVerb?.Invoke();
		}

		private void MItmAddDownloadManager_Click(object sender, RoutedEventArgs e)
		{
			mAddDownloadVerb?.Invoke();
		}

		/// <summary>
		/// Only top-level section items are collapsed; nested items keep their state. The loop cast
		/// requires every section item to be a TreeViewItem.
		/// </summary>
		private void MItmCollapseAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (TreeViewItem item in treeViewSections.Items)
			{
				item.IsExpanded = false;
			}
		}

		/// <summary>
		/// Does the same as the Collapse All menu item, for callers outside the window.
		/// </summary>
		public void CollapseAll()
		{
			foreach (TreeViewItem item in treeViewSections.Items)
			{
				item.IsExpanded = false;
			}
		}

		private void MItmExpandAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (TreeViewItem item in treeViewSections.Items)
			{
				item.IsExpanded = true;
			}
		}

		private void MItmItmRefreshMatching_Click(object sender, RoutedEventArgs e)
		{
			// Matching is refreshed before the target sections are rebuilt so they show the new
			// match.
			mMatchRuleDebuggerService.RefreshMatching();
			RefreshFormTarget();
		}

		/// <summary>
		/// Deletes through the designer's delete command. The component becomes the designer
		/// selection, and ForcedOwner parents any dialog the command opens to this window; it is
		/// reset in finally even if the delete throws.
		/// </summary>
		private void MItmDelete_Click(object sender, RoutedEventArgs e)
		{
			IComponent component = treeComponents.SelectedItem?.Component;
			if (component?.Site == null) return;
			try
			{
				mUIService.ForcedOwner = this;
				mSelectionService.SetSelectedComponents(new object[] { component });
				mDeleteCommandInvoker.InvokeDelete();
			}
			finally
			{
				mUIService.ForcedOwner = null;
			}

			// Get the next match to the one we just deleted
			IComponent postDeletionComponent = treeComponents.GetNextItem(treeComponents.SelectedItem)?.Component;
			// A fallback item is selected only when the tree has no selection after the delete.
			if (postDeletionComponent != null && treeComponents.SelectedItem == null)
			{
				treeComponents.SelectComponent(postDeletionComponent);
			}
		}

		/// <summary>
		/// Walks up logical parents to the nearest TreeViewItem and sets the width of the element
		/// just below it to that item's width minus the margin; a 400-wide item gives 380. Without
		/// a TreeViewItem ancestor, nothing changes.
		/// </summary>
		private void SectionPanel_Loaded(object sender, RoutedEventArgs e)
		{
			var panel = sender as FrameworkElement;
			if (panel == null)
			{
				return;
			}
			FrameworkElement item = panel;
			while (item?.Parent != null)
			{
				if (item.Parent is TreeViewItem parent)
				{
					item.Width = parent.ActualWidth - SECTION_RIGHT_MARGIN;
					break;
				}

				item = item.Parent as FrameworkElement;
			}
		}

		/// <summary>
		/// Closing raises Closed, which stops polling and marks the form disposed; the drop-down is
		/// then closed explicitly.
		/// </summary>
		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
			treeComponents.PopDropDown.IsOpen = false;
		}

		/// <summary>
		/// Hide sets Visibility to Hidden. The refresh methods and the change handler check for
		/// that and skip work, while the poller keeps running.
		/// </summary>
		private void BtnMinimize_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		/// <summary>
		/// Stops a pending activation queued by SelectComponent.
		/// </summary>
		private void Window_Activated(object sender, EventArgs e)
		{
			lock (mSkipLock)
				mSkipReactivation = true;
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			treeComponents.PopDropDown.IsOpen = false;
		}

		/// <summary>
		/// Closing, not only Dispose, marks the form as disposed. Event subscriptions and caches
		/// stay until Dispose.
		/// </summary>
		private void InterrogationFormWPF_Closed(object sender, EventArgs e)
		{
			PollThread.StopPolling();
			mIsDisposed = true;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A count of 3 shows "Match Rules (3)" with the section expanded; a count of zero hides
		/// and collapses it.
		/// </summary>
		private void UpdateMatchRulesHeader(int count)
		{
			txtMatchRulesTitle.Text = $"Match Rules ({count})";
			if (count > 0)
			{
				pnlMatchRulesSection.Visibility = Visibility.Visible;
				treeItemMatchRules.IsExpanded = true;
			}
			else
			{
				pnlMatchRulesSection.Visibility = Visibility.Collapsed;
				treeItemMatchRules.IsExpanded = false;
			}
		}

		/// <summary>
		/// When shown, each section is also expanded and scrolled into view.
		/// </summary>
		private void SetControlPropertiesSectionVisibility(bool show)
		{
			pnlProperties.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
			treeItemControlProperties.IsExpanded = show;
			if (show) treeItemControlProperties.BringIntoView();
		}

		private void SetTargetPropertiesSectionVisibility(bool show)
		{
			pnlTargetProperties.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
			treeItemTargetProperties.IsExpanded = show;
			if (show) treeItemTargetProperties.BringIntoView();
		}

		/// <summary>
		/// Method rows are enabled only when the tree reports the selected item as matched.
		/// </summary>
		private void SetTestMethodsSectionVisibility(bool show)
		{
			if (show)
			{
				pnlTestMethods.Visibility = Visibility.Visible;
				treeItemTestMethods.IsExpanded = true;
				foreach (var method in mMethodItems)
				{
					method.SetEnabled(treeComponents.IsSelectedItemMatched);
				}
				treeItemTestMethods.BringIntoView();
			}
			else
			{
				pnlTestMethods.Visibility = Visibility.Collapsed;
				treeItemTestMethods.IsExpanded = false;
			}
		}

		/// <summary>
		/// Hides every section, including the match-rule error indicator.
		/// </summary>
		private void ClearAllSections()
		{
			SetControlPropertiesSectionVisibility(false);
			SetTargetPropertiesSectionVisibility(false);
			UpdateMatchRulesHeader(0);
			ShowError(false);
			SetTestMethodsSectionVisibility(false);
		}

		/// <summary>
		/// Verbs are matched by exact display text, including the ampersand in the highlight verb,
		/// and verbs with any other text are ignored. Each captured verb shows its menu item with
		/// the verb's enabled state.
		/// </summary>
		private void PopulateHamburgerMenu(IComponent component)
		{
			#region Clear out past session
			mHighlightVerb = null;
			mAddContextMenuItemsVerb = null;
			mAddControlRegionsVerb = null;
			mAddDownloadVerb = null;
			mAddMenuItemsVerb = null;
			mItmHighlight.Visibility = Visibility.Collapsed;
			mItmViewQuery.Visibility = Visibility.Collapsed;
			mItmAddContextMenuItems.Visibility = Visibility.Collapsed;
			mItmAddControlRegions.Visibility = Visibility.Collapsed;
			mItmAddMenuItems.Visibility = Visibility.Collapsed;
			addDownloadManagerSeparator.Visibility = Visibility.Collapsed;
			mItmAddDownloadManager.Visibility = Visibility.Collapsed;
			#endregion

			var designer = mDesignerHost.GetDesigner(component);
			if (designer == null) return;
			foreach (DesignerVerb verb in designer.Verbs)
			{
				// We can make these more general if we need to... don't see the need, though
				switch (verb.Text)
				{
					case "&Highlight":
						mHighlightVerb = verb;
						mItmHighlight.Visibility = Visibility.Visible;
						mItmHighlight.IsEnabled = verb.Enabled;
						break;
					case "View query":
						mViewQueryVerb = verb;
						mItmViewQuery.Visibility = Visibility.Visible;
						mItmViewQuery.IsEnabled = verb.Enabled;
						break;
					case "Add Context Menu Items":
						mAddContextMenuItemsVerb = verb;
						mItmAddContextMenuItems.Visibility = Visibility.Visible;
						mItmAddContextMenuItems.IsEnabled = verb.Enabled;
						break;
					case "Add Control Regions":
						mAddControlRegionsVerb = verb;
						mItmAddControlRegions.Visibility = Visibility.Visible;
						mItmAddControlRegions.IsEnabled = verb.Enabled;
						break;
					case "Add Menu Items":
						mAddMenuItemsVerb = verb;
						mItmAddMenuItems.Visibility = Visibility.Visible;
						mItmAddMenuItems.IsEnabled = verb.Enabled;
						break;
					case "Add Download Manager":
						mAddDownloadVerb = verb;
						addDownloadManagerSeparator.Visibility = Visibility.Visible;
						mItmAddDownloadManager.Visibility = Visibility.Visible;
						mItmAddDownloadManager.IsEnabled = verb.Enabled;
						break;
				}
			}
			// The separator shows only when at least one of the three add verbs is present.
			if (mAddContextMenuItemsVerb == null &&
				mAddControlRegionsVerb == null &&
				mAddMenuItemsVerb == null)
			{
				sepAddContextMenu.Visibility = Visibility.Collapsed;
			}
			else
			{
				sepAddContextMenu.Visibility = Visibility.Visible;
			}
			// The Adapter root cannot be deleted, so its delete item is hidden.
			if (component is Adapter)
			{
				this.mItmDelete.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.mItmDelete.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Ignores selection changes while the tree's drop-down is open, so browsing in it does not
		/// repopulate the form.
		/// </summary>
		private void TreeComponents_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (treeComponents.PopDropDown.IsOpen)
			{
				return;
			}
			PopulateForm();
		}

		/// <summary>
		/// Dispatches on the selection. No selection clears everything, an Adapter shows only its
		/// properties and menu, and a ControlBase fills every section and caches its target type.
		/// Exceptions are published rather than rethrown, and focus always returns to the tree's
		/// text box.
		/// </summary>
		private void PopulateForm()
		{
			try
			{
				ComponentTreeItem selectedItem = treeComponents.SelectedItem;
				if (selectedItem == null)
				{
					ClearAllSections();
					return;
				}

				ControlBase controlBase = selectedItem.Component as ControlBase;
				if (controlBase == null)
				{
					ClearAllSections();
					Adapter adapter = selectedItem.Component as Adapter;
					if (adapter != null)
					{
						PopulateProperties(adapter);
						PopulateHamburgerMenu(adapter);
					}
					return;
				}

				PopulateHamburgerMenu(controlBase);
				PopulateProperties(controlBase);
				PopulateTargetProperties(controlBase);
				PopulateMatchRules(controlBase);
				PopulateMethods(controlBase);
				// Runs last, so the cache holds the type of the target that was just displayed.
				this.CacheTargetType();
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError("Exception on selected item changed");
				Diagnostic.PublishException(ex);
			}

			//NGA310344 - Fixes CaretIndex
			Keyboard.Focus(treeComponents.SelectionTextBox);
			// Puts the caret after the last character of the selection text.
			treeComponents.SelectionTextBox.CaretIndex = treeComponents.SelectionTextBox.Text.Length;
		}

		private void ShowError(bool show)
		{
			if (show)
			{
				imgMatchRuleError.Visibility = Visibility.Visible;
				txtMatchRuleError.Visibility = Visibility.Visible;
			}
			else
			{
				// Hidden rather than Collapsed keeps the indicator's layout space, so the section
				// does not shift when it toggles.
				imgMatchRuleError.Visibility = Visibility.Hidden;
				txtMatchRuleError.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Grows the row pool to the number of standard properties, then binds row idx to the
		/// descriptor whose DisplayName equals the idx-th standard name. With 5 rows and 3
		/// properties, rows 0 to 2 are bound and rows 3 and 4 collapse. User-defined entries and
		/// names with no descriptor collapse too. The section's visibility follows the standard
		/// count, not how many rows were bound.
		/// </summary>
		private void PopulateProperties(object obj)
		{
			StandardPropertyModel[] properties;
			if (obj == null)
			{
				properties = new StandardPropertyModel[] { };
			}
			else
			{
				properties = GetStandardProperties(obj.GetType());
				var objProperties = TypeDescriptor.GetProperties(obj.GetType());
				if (properties.Length > mControlPropertyItems.Count)
				{
					int rows = properties.Length - mControlPropertyItems.Count;
					for (int idx = 0; idx < rows; ++idx)
					{
						var propertyItem = new PropertyItem(this);
						pnlProperties.Children.Add(propertyItem);
						mControlPropertyItems.Add(propertyItem);
					}
				}
				for (int idx = 0; idx < mControlPropertyItems.Count; ++idx)
				{
					PropertyItem propertyItem = mControlPropertyItems[idx];
					if (idx < properties.Length && !properties[idx].IsUserDefined)
					{
						bool set = false;
						foreach (PropertyDescriptor property in objProperties)
						{
							if (property.DisplayName == properties[idx].Name)
							{
								propertyItem.SetProperty(property, obj, mServiceProvider, false);
								set = true;
								break;
							}
						}
						propertyItem.Visibility = (set ? Visibility.Visible : Visibility.Collapsed);
					}
					else
					{
						propertyItem.Visibility = Visibility.Collapsed;
					}
				}
			}
			SetControlPropertiesSectionVisibility(properties.Length > 0);
		}

		/// <summary>
		/// With no live target it uses the cached type; if there is no cached type either, all rows
		/// and the section are hidden. Rows bound without a live target are disabled, so the layout
		/// shows but cannot be edited.
		/// </summary>
		private void PopulateTargetProperties(ControlBase control)
		{
			ITarget target = control.Target;
			Type targetType = target?.GetType();
			if (targetType == null)
			{
				if (!mTypeCache.ContainsKey(control))
				{
					for (int idx = 0; idx < mTargetPropertyItems.Count; ++idx)
					{
						PropertyItem propertyItem = mTargetPropertyItems[idx];
						propertyItem.Visibility = Visibility.Collapsed;
					}
					SetTargetPropertiesSectionVisibility(false);
					return;
				}
				targetType = mTypeCache[control];
			}
			var properties = GetStandardProperties(targetType);
			var targetProperties = TypeDescriptor.GetProperties(targetType);
			if (properties.Length > mTargetPropertyItems.Count)
			{
				int rows = properties.Length - mTargetPropertyItems.Count;
				for (int idx = 0; idx < rows; ++idx)
				{
					var propertyItem = new PropertyItem(this);
					pnlTargetProperties.Children.Add(propertyItem);
					mTargetPropertyItems.Add(propertyItem);
				}
			}
			bool isSensitive = mSensitiveDataService.IsSensitive(control);
			for (int idx = 0; idx < mTargetPropertyItems.Count; ++idx)
			{
				PropertyItem propertyItem = mTargetPropertyItems[idx];
				if (idx < properties.Length)
				{
					bool set = false;
					foreach (PropertyDescriptor property in targetProperties)
					{
						if (property.DisplayName == properties[idx].Name)
						{
							// For a control marked sensitive, properties named Value or Text, in
							// any letter case, are masked.
							bool maskValue = isSensitive &&
								(property.DisplayName.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
								 property.DisplayName.Equals("Text", StringComparison.OrdinalIgnoreCase));
							propertyItem.SetProperty(property, target, mServiceProvider, maskValue);
							set = true;
							break;
						}
					}
					if (set)
					{
						propertyItem.IsEnabled = target != null;
						propertyItem.Visibility = Visibility.Visible;
					}
					else
					{
						propertyItem.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					propertyItem.Visibility = Visibility.Collapsed;
				}
			}
			SetTargetPropertiesSectionVisibility(true);
		}

		/// <summary>
		/// Walks from objectType up its base types, at most 100 steps, until the standard members
		/// service returns a collection. If only the grandparent is known, two BaseType steps are
		/// taken and CopyType records that collection for objectType as well. A property is dropped
		/// only when its BrowsableAttribute, read without inheritance from the type where the
		/// collection was found, says false. If no ancestor is known, objectType is added to the
		/// service and an empty array is returned.
		/// </summary>
		private StandardPropertyModel[] GetStandardProperties(Type objectType)
		{
			if (objectType == null)
			{
				return null;
			}
			#region Walk all the parents and add their properties if not added
			Type type = objectType;
			for (int i = 0; i < MAX_TYPE_PARENTS; i++)
			{
				var collection = mStandardMembersService.GetProperties(type);
				if (collection == null)
				{
					type = type.BaseType;
					if (type != null)
						continue;
					else
						break;
				}
				else
				{
					if (type != objectType) // Only when its not the same.
					{
						mStandardMembersService.CopyType(type, objectType);
					}
					return collection.Where((property) =>
					{
						var typeProperty = type.GetProperty(property.Name);
						var typeBrowsable = typeProperty?.GetCustomAttribute<BrowsableAttribute>(false);

						return typeBrowsable?.Browsable ?? true;
					}).ToArray();
				}
			}
			mStandardMembersService.AddType(objectType);
			#endregion
			return new StandardPropertyModel[] { };
		}

		/// <summary>
		/// Uses the same grow-then-collapse row pattern as the property sections, binding each
		/// visible row to the control and one matched method.
		/// </summary>
		private void PopulateMethods(ControlBase controlBase)
		{
			var methods = GetStandardMethods(controlBase.GetType());
			if (methods.Length > mMethodItems.Count)
			{
				int rows = methods.Length - mMethodItems.Count;
				for (int idx = 0; idx < rows; ++idx)
				{
					var methodItem = new MethodItem(mServiceProvider);
					pnlTestMethods.Children.Add(methodItem);
					mMethodItems.Add(methodItem);
				}
			}
			for (int idx = 0; idx < mMethodItems.Count; ++idx)
			{
				MethodItem methodItem = mMethodItems[idx];
				if (idx < methods.Length)
				{
					methodItem.SetMethod(controlBase, methods[idx], this);
					methodItem.Visibility = Visibility.Visible;
				}
				else
				{
					methodItem.Visibility = Visibility.Collapsed;
				}
			}
			SetTestMethodsSectionVisibility(methods.Length > 0);
		}

		/// <summary>
		/// Controls that are not match controls show a count of zero. Rows past the current rule
		/// count are collapsed. When the target is blocked, SetRule is skipped for every row.
		/// </summary>
		private void PopulateMatchRules(ControlBase controlBase)
		{
			IMatchControl matchControl = controlBase as IMatchControl;
			if (matchControl == null)
			{
				UpdateMatchRulesHeader(0);
				return;
			}
			if (matchControl.MatchRules.Count > mMatchRuleItems.Count)
			{
				int rows = matchControl.MatchRules.Count - mMatchRuleItems.Count;
				for (int idx = 0; idx < rows; ++idx)
				{
					var matchItem = new MatchRuleItem();
					pnlMatchRules.Children.Add(matchItem);
					mMatchRuleItems.Add(matchItem);
				}
			}

			bool isNoMatches = false;
			for (int idx = 0; idx < mMatchRuleItems.Count; ++idx)
			{
				MatchRuleItem matchItem = mMatchRuleItems[idx];
				if (idx < matchControl.MatchRules.Count)
				{
					bool isValid = true;
					var blockable = ((IControl)matchControl).Target as RaltaRix.Adapters.IBlockable;
					if (blockable != null)
					{
						isValid = !blockable.IsBlocked;
					}

					if (isValid)
					{
						matchItem.SetRule(matchControl.MatchRules[idx]);
					}
					// The error indicator shows if any visible row reports no match.
					isNoMatches = isNoMatches || !matchItem.IsMatch;
					matchItem.Visibility = Visibility.Visible;
				}
				else
				{
					matchItem.Visibility = Visibility.Collapsed;
				}
			}
			ShowError(isNoMatches);
			UpdateMatchRulesHeader(matchControl.MatchRules.Count);
		}

		/// <summary>
		/// Keeps the public instance methods of objectType whose name, parameter type list and
		/// return type equal a service signature. Each one is inserted in front of the first name
		/// that sorts higher, so methods found as B, A, B end up as A, B, B, and equal names keep
		/// the order they were found in. Results are cached per type, and each call returns a new
		/// array.
		/// </summary>
		private MethodInfo[] GetStandardMethods(Type objectType)
		{
			if (objectType == null)
			{
				return null;
			}
			#region Check cache
			if (mMethodsTypeCache == null)
			{
				mMethodsTypeCache = new Dictionary<Type, List<MethodInfo>>();
			}
			if (mMethodsTypeCache.ContainsKey(objectType))
			{
				return mMethodsTypeCache[objectType].ToArray();
			}
			#endregion
			var methodArguments = GetMethods(objectType);
			if (methodArguments == null)
			{
				// This result is not cached, so the service is asked again for this type on the
				// next call.
				return new MethodInfo[] { };
			}
			List<MethodInfo> methods = new List<MethodInfo>();
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			var methodInfos = objectType.GetMethods(flags);
			foreach (var method in methodInfos)
			{
				foreach (var methodArg in methodArguments)
				{
					if (method.Name == methodArg.Name &&
						CompareParameterTypes(GetParameterTypes(method), methodArg.ParameterTypes) &&
						CompareReturnTypes(method.ReturnType, methodArg.ReturnType))
					{
						// Sorted insert
						if (methods.Count == 0)
						{
							methods.Add(method);
						}
						else
						{
							int index = 0;
							for (; index < methods.Count; index++)
							{
								if (method.Name.CompareTo(methods[index].Name) < 0) 
									break;
							}
							methods.Insert(index, method);
						}

						// Stops after the first matching signature so a method is never inserted
						// twice.
						break;
					}
				}
			}
			mMethodsTypeCache[objectType] = methods;
			return methods.ToArray();
		}

		/// <summary>
		/// Turns the service's method descriptions into MethodArguments, skipping empty names and
		/// turning null parameter or return text into empty strings. A NullReferenceException while
		/// doing this gives null, which GetStandardMethods treats as no methods.
		/// </summary>
		private HashSet<MethodArguments> GetMethods(Type objectType)
		{
			if (objectType == null)
			{
				return null;
			}
			try
			{
				var methodsArguments = new HashSet<MethodArguments>();
				var methods = this.mStandardMembersService.GetMethods(objectType).ToArray();
				foreach (var method in methods)
				{
					string name = method.Name;
					if (name is not null && !string.IsNullOrEmpty(name))
					{
						string parameters = method.Parameters == null ? string.Empty : method.Parameters;
						string returnType = string.IsNullOrEmpty(method.Return) ? string.Empty : method.Return;
						methodsArguments.Add(new MethodArguments(name, parameters, returnType));
					}
				}
				return methodsArguments;
			}
			catch (NullReferenceException)
			{
				// for older version of RaltaRix
				return null;
			}
		}

		/// <summary>
		/// A parameterless method arrives as null and matches only a null or empty standard string.
		/// Otherwise the standard string is split on commas without trimming and compared in order,
		/// so "System.String,System.Int32" matches (string, int) but "System.String, System.Int32"
		/// does not.
		/// </summary>
		private bool CompareParameterTypes(List<string> parameters, string standardParameters)
		{
			if (parameters == null)
			{
				return string.IsNullOrEmpty(standardParameters);
			}
			List<String> standardParametersList = new List<String>();
			var pars = standardParameters.Split(',');
			foreach (var p in pars)
			{
				standardParametersList.Add(p);
			}
			return parameters.SequenceEqual(standardParametersList);
		}

		/// <summary>
		/// Returns null for a parameterless method, unlike the empty list for a null info, because
		/// CompareParameterTypes uses null to mean no parameters.
		/// </summary>
		private List<string> GetParameterTypes(MethodInfo info)
		{
			if (info == null)
			{
				return new List<string>();
			}
			var res = info.GetParameters();
			if (res.Count() == 0)
			{
				return null;
			}
			List<String> list = new List<string>();
			foreach (var p in res)
			{
				list.Add(p.ParameterType.ToString());
			}
			return list;
		}

		/// <summary>
		/// void matches an empty standard return. Otherwise the string must resolve through
		/// Type.GetType to the same type; for example "System.Boolean" matches bool.
		/// </summary>
		private bool CompareReturnTypes(Type returnType, string standardReturnType)
		{
			if(returnType.Equals(typeof(void))&&string.IsNullOrEmpty(standardReturnType) || returnType.Equals(Type.GetType(standardReturnType))){
				return true;
			}
			return false;
		}

		/// <summary>
		/// WARNING: This can be called off of the background thread.
		/// </summary>
		private void ComponentChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (InvokeRequired)
			{
				Dispatcher.Invoke(() => ComponentChangeService_ComponentChanged(sender, e));
				return;
			}
			if (this.Visibility == Visibility.Hidden)
			{
				return;
			}
			if (e.Component == null)
			{
				return;
			}
			// Don't listen to TargetFactory notifications
			if (e.Component is RaltaRix.Adapters.ITargetFactory)
			{
				return;
			}
			try
			{
				// Determine what to do
				if (e.Component is IMatchRule matchRule && matchRule.Control != null)
				{
					if (treeComponents.SelectedItem?.Component != matchRule.Control)
						return; // Not our selected control

					if (matchRule.Control is ControlBase controlBase)
						PopulateMatchRules(controlBase);
				}
				else if (e.Member != null)
				{
					if (e.Member.Name == "Name" && e.Component is MatchControl matchControl)
					{
						treeComponents.UpdateComponentName(matchControl);
					}
					else if (e.Member.Name == "Controls" && e.Component is System.ComponentModel.IComponent component)
					{
						treeComponents.UpdateComponentTree(component);
					}
					else if (e.Member.Name == "MatchRules" && e.Component is MatchControl matchControllable)
					{
						if (treeComponents.SelectedItem?.Component != matchControllable)
							return; // Not our selected control

						PopulateMatchRules(matchControllable);
					}
					else if (e.Member.Name == "MatchingIndex" && e.Component is MatchControl matchControl2)
					{
						PopulateHamburgerMenu(matchControl2);
						PopulateTargetProperties(matchControl2);
						PopulateMatchRules(matchControl2);
					}
					else if (e.Member.Name == "UseKeysOrQuery" && e.Component is MatchControl matchItem)
					{
						// Returns when the control's current mode differs from a reported UseQuery
						// or UseKeys value, which skips notifications the control no longer
						// reflects. A new value of None always passes.
						if (e.NewValue.Equals(Torrovio.RaltaRix.UseKeysOrQuery.UseQuery) && matchItem.UseKeysOrQuery != Torrovio.RaltaRix.UseKeysOrQuery.UseQuery)
							return;
						else if (e.NewValue.Equals(Torrovio.RaltaRix.UseKeysOrQuery.UseKeys) && matchItem.UseKeysOrQuery != Torrovio.RaltaRix.UseKeysOrQuery.UseKeys)
							return;

						var cloneableControl = e.Component as ICloneableControl;
						if (cloneableControl == null)
							return;

						// If the current match control is in Xray and the user is moving to Torrovio Ids from either Legacy or Query then the normal
						// match rule validation message shouldnt be shown. The reason is because Xray defaults to legacy match rules until a user
						// has modified for xray.
						if (((IXrayHost)((IControl)matchItem).Adapter).EnableXrayVision &&
							(matchItem.DoMatchRulesNeedReplacing() &&
							 !e.NewValue.Equals(Torrovio.RaltaRix.UseKeysOrQuery.None) && 
							 !e.OldValue.Equals(matchItem.UseKeysOrQuery)) &&
							ContainsTorrovioIdMatchRule(matchItem))
						{
							// Starting as Parent rebuilds this control with no option and its
							// children as Descendant.
							RevertToLegacyMatchRulesWithIndicator(matchItem, AncestryRelation.Parent);
						}

						// Both legacy and query will be updated with latest.
						if (e.NewValue.Equals(Torrovio.RaltaRix.UseKeysOrQuery.UseKeys) ||
							e.OldValue.Equals(Torrovio.RaltaRix.UseKeysOrQuery.UseKeys))
						{
							// Rules are cleared only when UseKeys is the new or the old mode;
							// other transitions keep the existing rules before matching is
							// refreshed.
							matchItem.MatchRules.Clear();
						}

						mMatchRuleDebuggerService.RefreshMatching();
						treeComponents.UpdateCloneImage(cloneableControl);
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError("Exception on component changed event");
				Diagnostic.PublishException(ex);
			}
		}

		private void ComponentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
			// Only IControl components are removed from the tree. This handler has no
			// InvokeRequired check and runs on whichever thread raises the event.
			if (e.Component is RaltaRix.Adapters.IControl)
			{
				treeComponents.RemoveComponent(e.Component);
			}
		}

		private void BtnHamburger_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			this.btnHamburger.ContextMenu.IsOpen = true;
		}

		private void DebugOptionsMenuItemTopmost_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		private void DebugOptionsMenuItemPropertyPolling_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		private void DebugOptionsMenuItemSizeAndLocation_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void DebugOptionsMenuItemShowInterrogationDuration_Checked(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Handles Tab itself and marks it handled. Shift+Tab moves focus Up and Tab moves it Down,
		/// which are spatial directions rather than tab order.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
				{
					TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Up);
					(Keyboard.FocusedElement as UIElement)?.MoveFocus(tReq);
				}
				else
				{
					TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Down);
					(Keyboard.FocusedElement as UIElement)?.MoveFocus(tReq);
				}

				e.Handled = true; // mark event has handled to preven win32 tab key control change.
			}
		}

		private void ChkDelayed_Checked(object sender, RoutedEventArgs e)
		{
			int time;
			// Cancelling the dialog unchecks the box, which raises Unchecked and restores the drag
			// instructions. Confirming stores the chosen time in both the text box and
			// DelayedInterrogationTime.
			if (!DelayTimeForm.Show(this, DelayedInterrogationTime, out time))
			{
				chkDelayed.IsChecked = false;
				return;
			}

			this.txtInstructions.Text = "Click capture icon to begin countdown.";
			txtDelayTime.Text = time.ToString();
			DelayedInterrogationTime = time;
		}

		private void ChkDelayed_Unchecked(object sender, RoutedEventArgs e)
		{
			this.txtInstructions.Text = "Drag capture icon over controls.";
		}

		private void TreeItemControl_Loaded(object sender, RoutedEventArgs e)
		{
			var item = sender as FrameworkElement;
			if (item == null) return;

			// Window width less the system scrollbar width and the margin; a 500-wide window with
			// a 17-wide scrollbar gives 463.
			item.Width = Width - System.Windows.Forms.SystemInformation.VerticalScrollBarWidth - SECTION_RIGHT_MARGIN;
		}

		/// <summary>
		/// Unfold the child UseKeysOrQuery property of the targets/controls recursively.
		/// </summary>
		/// <param name="control">Any control.</param>
		/// <param name="ancestryRelation">Traversing up/down the tree.</param>
		private void RevertToLegacyMatchRulesRecursively(IMatchControl control, AncestryRelation ancestryRelation)
		{
			if (((IControl)control).Target == null)
			{
				return;
			}
			// Requires the control's DesignComponent to have a Site that provides the target
			// designer container.
			ITargetDesignerContainer targetDesignerContainer = ((IControlBase)control)
																 .DesignComponent
																 .Site.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;

			ITargetDesigner targetDesigner = targetDesignerContainer.GetDesigner(((IControl)control).Target);

			// Wipe out all of the existing match rules
			// Switches the underlying collection to Legacy
			targetDesigner?.ClearControlMatchRules(control);

			// Flip the flags to reexamine match rules
			control.IsMatchedWithTorrovioID = false;

			IControl parent = ((IControl)control).Parent;
			ITargetProvider targetProvider;
			// When the parent's target is not an ITargetProvider, the provider passed on is null.
			if (parent != null)
			{
				targetProvider = parent.Target as ITargetProvider;
			}
			else
			{
				targetProvider = ((IControl)control).Adapter;
			}

			if (targetDesigner != null)
			{
				// Parent is turned into Descendant for the children, so this control gets no
				// option and its descendants get UseKeysOrQuery. A walk started with None never
				// changes relation, so every level gets no option.
				MatchRuleOption option = MatchRuleOption.None;
				if (ancestryRelation == AncestryRelation.Parent)
				{
					ancestryRelation = AncestryRelation.Descendant;
				}
				else if (ancestryRelation == AncestryRelation.Descendant)
				{
					option = MatchRuleOption.UseKeysOrQuery;
				}

				if (control.UseKeysOrQuery != Torrovio.RaltaRix.UseKeysOrQuery.UseKeys)
				{
					// Create new up to date match rules
					targetDesigner.CreateLegacyMatchRules(control, targetProvider, option);
				}
				
				// Notify the service to recompute the match
				((IControl)control).NotifyMatchingService();

				var children = ((IControl)control).Controls;
				// The foreach cast requires every child to implement IMatchControl.
				foreach (IMatchControl item in children)
				{
					bool proceedDown = false;
					foreach (var rule in item.MatchRules)
					{
						if (rule is TorrovioIdMatchRule)
						{
							proceedDown = true;
							break;
						}
					}

					if (proceedDown)
					{
						RevertToLegacyMatchRulesRecursively(item, ancestryRelation);
					}
				}
			}
		}

		private void RevertToLegacyMatchRulesWithIndicator(
			IMatchControl control,
			AncestryRelation ancestryRelation = AncestryRelation.None)
		{
			// For a control named Grid that has children, the indicator reads "Updating match
			// rules for Grid and its children...".
			string message = ((IControl)control).Controls.Count == 0 ? UPDATING_MATCH_RULE_MESSAGE_NO_CHILDREN : UPDATING_MATCH_RULE_MESSAGE;
			mProcessingIndicatorService.Show(string.Format(message, ((IControl)control).Name), true);
			try
			{
				RevertToLegacyMatchRulesRecursively(control, ancestryRelation);
			}
			finally
			{
				// The indicator is cleared in finally, so it does not stay up when the revert
				// throws.
				mProcessingIndicatorService.Clear();
			}
		}

		/// <summary>
		/// A linear scan over the control's rules that returns false for an empty rule list.
		/// </summary>
		private bool ContainsTorrovioIdMatchRule(IMatchControl matchControl)
		{
			foreach (var matchRule in matchControl.MatchRules)
			{
				if (matchRule is TorrovioIdMatchRule)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
