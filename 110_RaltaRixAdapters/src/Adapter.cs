using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Xray;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Base of every adapter: the design component that holds the control tree of one application,
	/// finds the targets its controls match (ITargetProvider, left to each kind of adapter), the
	/// credentials of assisted sign-on, the events it monitors, an extender whose members it shows as
	/// dynamic members, and the Xray vision settings.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public abstract class Adapter : DesignComponent, IAdapter, IStartMyDayAdapter
	{
		/// <summary>File extension of an Xray master file.</summary>
		public const string XRAY_FILE_EXTENSION = ".xray";

		private const char XRAY_MASTER_NAME_SEPARATOR = ',';

		private readonly object mSyncRoot = new object();
		private ControlList mControls;
		private DynamicMemberCollection mDynamicMembers;
		private AdapterExtenderHelper mExtenderHelper;
		private IAdapterExtender mExtenderInstance;
		private string mExtender;
		private List<Credential> mCredentials;
		private AdapterEventsConfiguration mMonitoredEvents;
		private int mControlTimeout = ControlBase.DEFAULT_TIMEOUT;
		private bool mIsStopping;
		private bool mEnableXrayVision;
		private string mXrayMasterNames;
		private string mXrayChecksumId;
		private StartOptions mStartMyDay;

		#region Controls

		/// <summary>The top level controls of the adapter.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual ControlList Controls
		{
			get
			{
				if (mControls == null)
					mControls = new ControlList();
				return mControls;
			}
		}

		/// <summary>Finds the control of that name anywhere in the control tree, or null.</summary>
		public virtual IControl GetDescendant(string name)
		{
			return FindDescendant(Controls, name);
		}

		private static IControl FindDescendant(ControlList controls, string name)
		{
			foreach (IControl control in controls)
			{
				if (string.Equals(control.Name, name, StringComparison.Ordinal))
					return control;

				IControl found = FindDescendant(control.Controls, name);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>When set, a new ControlTimeout is given to every control of the adapter.</summary>
		[DefaultValue(false)]
		[Category("Behavior")]
		public virtual bool ApplyTimeoutToAllControls { get; set; }

		/// <summary>Milliseconds a control waits for its target.</summary>
		[DefaultValue(ControlBase.DEFAULT_TIMEOUT)]
		[Category("Behavior")]
		public virtual int ControlTimeout
		{
			get { return mControlTimeout; }
			set
			{
				mControlTimeout = value;
				if (ApplyTimeoutToAllControls)
					ApplyTimeout(Controls, value);
			}
		}

		private static void ApplyTimeout(ControlList controls, int timeout)
		{
			foreach (IControl control in controls)
			{
				control.Timeout = timeout;
				ApplyTimeout(control.Controls, timeout);
			}
		}

		#endregion

		#region Matching

		[DefaultValue(false)]
		[Category("Behavior")]
		public virtual bool EnableMatchInProcess { get; set; }

		/// <summary>Whether the control is matched inside the application's process.</summary>
		public virtual bool ShouldMatchInProcess(IControl control)
		{
			return EnableMatchInProcess && control is IMatchInProcess;
		}

		/// <summary>A second provider of targets, tried after the adapter itself; none by default.</summary>
		[Browsable(false)]
		public virtual ITargetProvider AlternateTargetProvider
		{
			get { return null; }
		}

		/// <summary>Whether the designer marks a control that matched more than one target.</summary>
		[Browsable(false)]
		public virtual bool EnableMultipleTargetsIndicator
		{
			get { return false; }
		}

		/// <summary>The targets of the application that the control may match.</summary>
		public abstract ICollection GetTargets(IControl control);

		/// <summary>The targets of the application that the control may match, with no warning.</summary>
		public virtual ICollection GetTargets(IControl control, out GetTargetsWarning warning)
		{
			warning = null;
			return GetTargets(control);
		}

		#endregion

		#region Settings

		[DefaultValue(false)]
		[Category("Behavior")]
		public virtual bool IgnoreMainBrowser { get; set; }

		[DefaultValue(false)]
		[Category("Behavior")]
		public virtual bool IgnoreJavaScriptFrames { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool RecordingEnabled { get; set; }

		/// <summary>
		/// The folder of the installed runtime: the product's helper programs (the WinHLLAPI host, the browser
		/// helpers) stand beside the product's assemblies.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string StudioRuntimeProductLocation
		{
			get { return System.IO.Path.GetDirectoryName(typeof(Adapter).Assembly.Location); }
		}

		[Browsable(false)]
		public virtual bool IsUWA
		{
			get { return false; }
		}

		[DefaultValue(MonitorEventsMode.None)]
		[Category("Behavior")]
		public virtual MonitorEventsMode MonitorEventsMode { get; set; }

		/// <summary>The events monitored for each target type.</summary>
		[Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual AdapterEventsConfiguration MonitoredEvents
		{
			get
			{
				if (mMonitoredEvents == null)
					mMonitoredEvents = new AdapterEventsConfiguration(this);
				return mMonitoredEvents;
			}
			set { mMonitoredEvents = value; }
		}

		/// <summary>The name the application is known by to the user, e.g. in assisted sign-on.</summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		public virtual string FriendlyName { get; set; }

		/// <summary>The applications the adapter logs in to through assisted sign-on.</summary>
		[Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual List<Credential> Credentials
		{
			get
			{
				if (mCredentials == null)
					mCredentials = new List<Credential>();
				return mCredentials;
			}
		}

		/// <summary>Whether the settings can work; the base has nothing to warn about.</summary>
		public virtual bool ValidateConfiguration(out string warningMessage)
		{
			warningMessage = string.Empty;
			return true;
		}

		/// <summary>Adds a build reference the adapter does not have yet.</summary>
		public virtual void AddBuildReference(string reference)
		{
			if (BuildReferences[reference] == null)
				BuildReferences.Add(reference);
		}

		/// <summary>Adds a file reference the adapter does not have yet.</summary>
		public virtual void AddFileReference(string reference)
		{
			if (FileReferences[reference] == null)
				FileReferences.Add(reference);
		}

		#endregion

		#region Start and stop

		/// <summary>True while the adapter is stopping.</summary>
		[Browsable(false)]
		public bool IsStopping
		{
			get { return mIsStopping; }
		}

		public override void Stop()
		{
			mIsStopping = true;
			try
			{
				base.Stop();
			}
			finally
			{
				mIsStopping = false;
			}
		}

		/// <summary>How StartMyDay treats the application of the adapter.</summary>
		[DefaultValue(StartOptions.None)]
		[Category("Behavior")]
		public virtual StartOptions StartMyDay
		{
			get { return mStartMyDay; }
			set
			{
				if (mStartMyDay == value)
					return;
				var oldValue = mStartMyDay;
				mStartMyDay = value;
				StartMyDayChanged?.Invoke(this, new StartMyDayChangedEventArgs(oldValue));
			}
		}

		/// <summary>Shown as not applicable in the designer while StartMyDay starts the application.</summary>
		[TypeConverter(typeof(StartOnProjectStartConverter))]
		public override bool StartOnProjectStart
		{
			get { return base.StartOnProjectStart; }
			set { base.StartOnProjectStart = value; }
		}

		public event EventHandler<StartMyDayChangedEventArgs> StartMyDayChanged;

		/// <summary>Raised when the application of the adapter loses the focus.</summary>
		public event AdapterLostFocusEventHandler AdapterLostFocus;

		protected virtual void OnAdapterLostFocus(AdapterLostFocusEventArgs args)
		{
			AdapterLostFocus?.Invoke(this, args);
		}

		/// <summary>
		/// Raises an exception of the adapter or one of its components where the user sees it: on the
		/// thread that called, as an unhandled exception of that thread.
		/// </summary>
		public virtual void RaiseException(IDesignComponent component, Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));

			Diagnostic.TraceError(TraceCategory.ADAPTERS, this, component, "Adapter.RaiseException: " + exception.Message);
			ExceptionDispatchInfo.Capture(exception).Throw();
		}

		#endregion

		#region Extender and dynamic members

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual DynamicMemberCollection DynamicMembers
		{
			get
			{
				if (mDynamicMembers == null)
					mDynamicMembers = new DynamicMemberCollection(this);
				return mDynamicMembers;
			}
		}

		/// <summary>
		/// Type name of an IAdapterExtender whose [ExtendMember] members are added to the adapter as
		/// dynamic members.
		/// </summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		public virtual string Extender
		{
			get { return mExtender; }
			set
			{
				mExtender = value;
				mExtenderInstance = null;
				if (string.IsNullOrEmpty(value))
				{
					mExtenderHelper = null;
					return;
				}
				mExtenderHelper = new AdapterExtenderHelper(this);
				if (Site != null)
				{
					mExtenderInstance = mExtenderHelper.CreateExtender(value);
					mExtenderInstance?.Initialize(this);
				}
			}
		}

		/// <summary>The helper that services the extender's members, or null when no extender is set.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AdapterExtenderHelper ExtenderHelper
		{
			get { return mExtenderHelper; }
		}

		public virtual void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string sourceString)
		{
			VerifyExtenderHelper().GetInitialServicingEvent(name, out instance, out eventInfo, sourceString);
		}

		public virtual object InvokeMethod(string methodName, object[] parameters, string sourceString)
		{
			return VerifyExtenderHelper().InvokeMethod(methodName, parameters, sourceString);
		}

		public virtual object GetPropertyValue(string propertyName, string sourceString)
		{
			return VerifyExtenderHelper().GetPropertyValue(propertyName, sourceString);
		}

		public virtual void SetPropertyValue(string propertyName, object newValue, string sourceString)
		{
			VerifyExtenderHelper().SetPropertyValue(propertyName, newValue, sourceString);
		}

		private AdapterExtenderHelper VerifyExtenderHelper()
		{
			if (mExtenderHelper == null)
				throw new Torrovio.Exceptions.BaseApplicationException(string.Format("The adapter {0} has no extender for dynamic members.", Name));
			return mExtenderHelper;
		}

		#endregion

		#region ISynchronizeInvoke

		/// <summary>Calls are marshalled to the thread of the shared invoke control.</summary>
		[Browsable(false)]
		public bool InvokeRequired
		{
			get { return SafeInvokeHelper.InvokeControl.InvokeRequired; }
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			return SafeInvokeHelper.InvokeControl.BeginInvoke(method, args);
		}

		public object EndInvoke(IAsyncResult result)
		{
			return SafeInvokeHelper.InvokeControl.EndInvoke(result);
		}

		public object Invoke(Delegate method, object[] args)
		{
			return SafeInvokeHelper.InvokeControl.Invoke(method, args);
		}

		/// <summary>Runs the action on the invoke thread later; an exception it throws is traced, not raised.</summary>
		public void SafeBeginInvoke(Action action)
		{
			BeginInvoke(new Action(() => RunSafely(action)), null);
		}

		/// <summary>Runs the action on the invoke thread and waits; an exception it throws is traced, not raised.</summary>
		public void SafeInvoke(Action action)
		{
			if (InvokeRequired)
				Invoke(new Action(() => RunSafely(action)), null);
			else
				RunSafely(action);
		}

		private void RunSafely(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.ADAPTERS, this, null, "Adapter.SafeInvoke: " + ex.Message);
				Diagnostic.PublishException(ex);
			}
		}

		#endregion

		#region Xray vision

		[DefaultValue(false)]
		[Category("Xray")]
		public virtual bool EnableXrayVision
		{
			get { return mEnableXrayVision; }
			set
			{
				if (mEnableXrayVision == value)
					return;
				mEnableXrayVision = value;
				EnableXrayVisionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>The Xray tab of the interrogation form shows while Xray vision is enabled.</summary>
		[Browsable(false)]
		public virtual bool EnableXrayVisionTab
		{
			get { return EnableXrayVision; }
		}

		[DefaultValue(false)]
		[Category("Xray")]
		public virtual bool EnableRuntimeSelfHealing { get; set; }

		[DefaultValue(null)]
		[Category("Xray")]
		public virtual bool? EnableXrayPropertyConsideration { get; set; }

		/// <summary>Self healing works only on top of Xray vision.</summary>
		[Browsable(false)]
		public virtual bool ShouldSelfHealingBeEnabled
		{
			get { return EnableXrayVision && EnableRuntimeSelfHealing; }
		}

		[DefaultValue(0)]
		[Category("Xray")]
		public virtual int XrayWebIdleTimeout { get; set; }

		/// <summary>The Xray master files of the adapter, by file name without extension, comma separated.</summary>
		[DefaultValue(null)]
		[Category("Xray")]
		public virtual string XrayMasterNames
		{
			get { return mXrayMasterNames; }
			set
			{
				if (mXrayMasterNames == value)
					return;
				mXrayMasterNames = value;
				XrayMasterNamesChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>The checksum GenerateChecksum last computed over the master files.</summary>
		[Browsable(false)]
		public string XrayChecksumId
		{
			get { return mXrayChecksumId; }
		}

		[Browsable(false)]
		public virtual string ProjectPath
		{
			get { return EnvironmentProperties.ProjectPath; }
		}

		private List<string> GetXrayMasterNameList()
		{
			if (string.IsNullOrEmpty(XrayMasterNames))
				return new List<string>();
			return XrayMasterNames.Split(XRAY_MASTER_NAME_SEPARATOR)
				.Select(name => name.Trim())
				.Where(name => name.Length > 0)
				.ToList();
		}

		/// <summary>Adds a master file name; false when the adapter already has it.</summary>
		public virtual bool AddXrayMasterName(string fileNameOnlyWithoutExtension)
		{
			lock (mSyncRoot)
			{
				List<string> names = GetXrayMasterNameList();
				if (names.Contains(fileNameOnlyWithoutExtension, StringComparer.OrdinalIgnoreCase))
					return false;
				names.Add(fileNameOnlyWithoutExtension);
				XrayMasterNames = string.Join(XRAY_MASTER_NAME_SEPARATOR.ToString(), names);
				return true;
			}
		}

		public virtual void RemoveXrayMasterName(string fileNameOnlyWithoutExtension)
		{
			lock (mSyncRoot)
			{
				List<string> names = GetXrayMasterNameList();
				if (names.RemoveAll(name => string.Equals(name, fileNameOnlyWithoutExtension, StringComparison.OrdinalIgnoreCase)) > 0)
					XrayMasterNames = names.Count == 0 ? null : string.Join(XRAY_MASTER_NAME_SEPARATOR.ToString(), names);
			}
		}

		/// <summary>
		/// Computes a checksum (SHA-256, hex) over the contents of the master files the adapter names, in the
		/// project's Xray folder, in name order; a master file that does not exist counts as empty.
		/// </summary>
		public virtual string GenerateChecksum(IProjectXrayContentBridgeService service)
		{
			if (service == null)
				throw new ArgumentNullException(nameof(service));

			var content = new StringBuilder();
			foreach (string name in GetXrayMasterNameList().OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
			{
				string fileName = System.IO.Path.Combine(XrayFileHelper.XRAY_FOLDER_NAME, name + XRAY_FILE_EXTENSION);
				content.Append(name).Append('\n');
				if (service.RelativeFileExists(fileName))
					content.Append(service.GetContent(fileName));
				content.Append('\n');
			}

			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(content.ToString()));
				mXrayChecksumId = string.Concat(hash.Select(b => b.ToString("x2")));
			}
			return mXrayChecksumId;
		}

		/// <summary>Shows an Xray warning; true when the user goes on (OK), false when the user cancels.</summary>
		public virtual bool ShowXrayWarning(string message, bool showCancel)
		{
			IUIService uiService = Site?.GetService(typeof(IUIService)) as IUIService;
			if (uiService == null)
			{
				Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this, null, "Adapter.ShowXrayWarning: no UI service to show: " + message);
				return true;
			}

			DialogResult result = uiService.ShowMessage(message, "Xray", showCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK);
			return result == DialogResult.OK;
		}

		/// <summary>Tells listeners that the Xray application service can now be used.</summary>
		public virtual void InvokeXrayApplicationServiceAvailable()
		{
			XrayApplicationServiceAvailable?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler EnableXrayVisionChanged;

		public event EventHandler XrayApplicationServiceAvailable;

		public event EventHandler XrayMasterNamesChanged;

		#endregion
	}
}
