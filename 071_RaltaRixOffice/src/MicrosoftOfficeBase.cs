/*
 * Base class for Office automation components. When initialization finishes, it checks the
 * registry once per process for Office and for Word, Excel, PowerPoint and Outlook, and keeps the
 * results in static flags that every instance shares. It then subscribes to the parent design
 * component's Starting and Stopping events. Starting (outside design mode, and only if
 * StartOnProjectStart is set) checks the required applications and creates the Office instance.
 * Stopping releases that instance through Close. Subclasses choose which applications are required
 * through the mCheck* flags and supply the abstract create, release and gate methods. The
 * constructor prepares a hidden control whose handle is created up front for marshalling calls.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using Microsoft.Win32;
using System.Linq;

using Torrovio.Exceptions;

using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Utils;

using TypeMgmt = RaltaRix.TypeManagement;

namespace RaltaRix.Office
{
    /// <summary>
    /// Provides the base functionality of the Microsoft Office components.
    /// </summary>
	[System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]	
	[Scope(ConnectableScope.Global, true)]
	public abstract class MicrosoftOfficeBase: Component, IPostInitialization, IDynamicMemberProvider
	{
		#region Fields
		/// <summary>
		/// Found in OnInitializationComplete. Its Starting and Stopping events are subscribed there
		/// and unsubscribed in Dispose.
		/// </summary>
		private IDesignComponent mParentDC;
		private bool mIsDisposed;

		// store some info about microsoft office that is valid
		// for every office instance
		private IOfficeInfo mOfficeInfo;
		/// <summary>
		/// Changing this through InstanceBehavior can recreate the running instance.
		/// </summary>
		private OfficeInstanceBehavior mInstanceBehavior;
		/// <summary>
		/// Owned by this component and set to null on dispose, so DynamicMembers returns null after
		/// disposal.
		/// </summary>
		private DynamicMemberCollection mDynamicMembers = null;

		// several fields to indicate if various members are present in the system
		protected bool mInitialized;
		protected Control mInvokeControl;
		/// <summary>
		/// Sorted newest first in the constructor, so the registry probe stops at the highest
		/// supported version it finds.
		/// </summary>
		protected Version[] mOfficeSupportedVersions;
		/// <summary>
		/// Static, so detection runs only for the first instance in the process; later instances
		/// reuse the static results below.
		/// </summary>
		private static bool mCheckOffice = true;
		private bool mStartOnProjectStart = true;
		protected bool mIsRunning;
		/// <summary>
		/// Shared by all instances and written only by CheckInstalledOffice. Until that runs they
		/// are all false, and EnsureOffice would throw.
		/// </summary>
		private static bool mOfficePresent;
		private static bool mWordPresent;
		private static bool mExcelPresent;
		private static bool mPowerPointPresent;
		private static bool mOutlookPresent;
		/// <summary>
		/// Subclasses set these so that EnsureOffice also demands the matching application.
		/// </summary>
		protected bool mCheckWord;
		protected bool mCheckExcel;
		protected bool mCheckPowerPoint;
		protected bool mCheckOutlook;	
	
		/// <summary>
		/// {0} is the application name and {1} is "is" or "is not", giving for example "Microsoft
		/// Word is not detected."
		/// </summary>
		private const string APP_DETECTED = "Microsoft {0} {1} detected.";
		/// <summary>
		/// {0} is the application name, used twice, and {1} is the supported short name from
		/// IOfficeInfo.
		/// </summary>
		private const string APP_NOT_PRESENT = "Microsoft {0} is not present. The supported versions of {0} are {1}.";
		internal const string NO_COM_INSTANCE = "Microsoft {0} COM instance is not available.";
		#endregion

		#region Constructors/Destructors
		/// <summary>
		/// Builds the shared info first, because the version list and SupportedName both read from
		/// it.
		/// </summary>
		public MicrosoftOfficeBase()
		{
			mOfficeInfo = new OfficeInformation();
			// For example, versions 14.0, 15.0 and 16.0 become 16.0, 15.0, 14.0.
			mOfficeSupportedVersions = mOfficeInfo.OfficeSupportedVersions.OrderByDescending(v => v).ToArray();
			mInvokeControl = new Control();

			// Create Handle for InvokeControl
			IntPtr hInvokeControl = mInvokeControl.Handle; // works like mInvokeControl.CreateHandle();

			// Control should now be accessible to non-UI treads for invoking UI delegates.
			if (hInvokeControl == System.IntPtr.Zero)
				throw new Torrovio.Exceptions.BaseApplicationException("Failed to initialize an invoke control.");

			// Passes this component as the owner of its dynamic member collection.
			mDynamicMembers = new DynamicMemberCollection(this);
		}
		#endregion

		#region Dispose Code
		/// <summary>
		/// The Office instance is released first. Any failure is traced and published rather than
		/// rethrown, so the control disposal and event unsubscription below still run.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                try
                {
                    this.ReleaseOfficeInstance();
                }
                catch (System.Exception exception)
                {
                    Diagnostic.TraceError(TraceCategory.OFFICE,
                        "Error disposing of " + this.GetType().ToString());
                    Diagnostic.PublishException(exception);
                }

				if (mInvokeControl != null)
				{
					mInvokeControl.Dispose();
					mInvokeControl = null;
				}

				// Unsubscribing stops the parent from calling Starting or Stopping on a disposed
				// component, and stops the parent's event list from holding a reference to it.
				if (mParentDC != null)
				{
					mParentDC.Starting -= new CancelEventHandler(ParentDC_Starting);
					mParentDC.Stopping -= new CancelEventHandler(ParentDC_Stopping);
					mParentDC = null;
				}

                mDynamicMembers = null;                
                mIsDisposed = true;
			}
			base.Dispose(disposing);
		}
		#endregion

#region Microsoft Office Dependnecy CHECKING
		/// <summary>
		/// First pass looks for HKLM\SOFTWARE\Microsoft\Office\&lt;version&gt;, then each
		/// application's InstallRoot\Path. If none is found, a second pass compares each
		/// application's HKCR CurVer against the supported major versions.
		/// </summary>
		private void CheckInstalledOffice()
		{
			if (mCheckOffice)
			{
				// check for office
                RegistryKey officeKey = null;
                try
                {
                    // try this on every version
                    foreach (Version v in mOfficeSupportedVersions)
                    {
                        // A Version concatenates through ToString, so a Version built as 16.0
                        // gives Office\16.0.
                        string key = @"SOFTWARE\MICROSOFT\Office\" + v;
                        string nativeKey = @"SOFTWARE\Wow6432Node\Microsoft\Office\" + v;
                        officeKey = Registry.LocalMachine.OpenSubKey(key, false);
                        // On a 64-bit OS a miss on the plain key falls back to the Wow6432Node
                        // path for the same version. A 32-bit OS checks the plain key only.
                        if (officeKey == null && !EnvironmentProperties.Is32bitOS)
                        {
                            // if on 32 bit OS, its clearly the same key
                            // if on 64, we need to look for 64-bit native 
                            // version before WoW version
                            officeKey = Registry.LocalMachine.OpenSubKey(nativeKey, false);
                        }
                        if (officeKey != null)
                        {
                            // no need to open on all versions of Office
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any registry failure is published and treated as no Office found. The CurVer
                    // pass below can still detect the applications.
                    Diagnostic.PublishException(ex);

                    officeKey = null;
                }

                // check if Office is installed
				if (officeKey != null)
				{
					// Office counts as present once the version key exists, even if none of its
					// applications are found.
					mOfficePresent = true;
					try
					{
                        // Switch to string array
                        string[] asInterops = 
                        {
                            "Word" , "Excel", "PowerPoint", "Outlook"
                        };
                        // Entries start false. The index order of asInterops is what maps results
                        // to Word, Excel, PowerPoint and Outlook further down.
                        bool[] booResults = new bool[asInterops.Length];
                        for (int i = 0; i < asInterops.Length; i++)
                        {
                            RegistryKey key;

                            // check if this Office component is present
                            try
                            {
                                // A failure opening one application's key only leaves that entry
                                // false; the other applications are still checked.
                                key = officeKey.OpenSubKey(asInterops[i] + @"\InstallRoot", false);
                            }
                            catch
                            {
                                key = null;
                            }
                            if (key != null)
                            {
                                //If it's there check the path value.
                                object oValue = key.GetValue("Path", null);
                                // Only the existence of a Path value counts. Its contents are not
                                // checked.
                                if (oValue != null)
                                {
                                    booResults[i] = true;

                                }
                                key.Close();
                            }
                        }
                        mWordPresent = booResults[0];
                        mExcelPresent = booResults[1];
                        mPowerPointPresent = booResults[2];
                        mOutlookPresent = booResults[3];
					}
					finally
					{
						officeKey.Close();
					}
				}

                // try this again using class keys
                if (!mWordPresent && !mExcelPresent && !mPowerPointPresent && !mOutlookPresent)
                {
                    // Have to check on every supported version
                    foreach (Version v in mOfficeSupportedVersions)
                    {
                        // The default value of CurVer must equal "<App>.Application.<major>". For
                        // example, major 16 requires "Word.Application.16". A match also marks
                        // Office present.
                        RegistryKey officeClassesKey = Registry.ClassesRoot.OpenSubKey(@"Word.Application\CurVer", false);
                        if (officeClassesKey != null && !mWordPresent)
                        {
                            // A null value name reads the key's default value.
                            object oValue = officeClassesKey.GetValue(null, null);
                            if (oValue != null)
                            {
                                if (string.Equals(oValue.ToString(), "Word.Application." + v.Major))
                                {
                                    mWordPresent = true;
                                    mOfficePresent = true;
                                }
                            }
                            officeClassesKey.Close();
                        }
                        officeClassesKey = Registry.ClassesRoot.OpenSubKey(@"Excel.Application\CurVer", false);
                        if (officeClassesKey != null && !mExcelPresent)
                        {
                            object oValue = officeClassesKey.GetValue(null, null);
                            if (oValue != null)
                            {
                                if (string.Equals(oValue.ToString(), "Excel.Application." + v.Major))
                                {
                                    mExcelPresent = true; mOfficePresent = true;
                                }

                            }
                            officeClassesKey.Close();
                        }
                        officeClassesKey = Registry.ClassesRoot.OpenSubKey(@"PowerPoint.Application\CurVer", false);
                        if (officeClassesKey != null && !mPowerPointPresent)
                        {
                            object oValue = officeClassesKey.GetValue(null, null);
                            if (oValue != null)
                            {
                                if (string.Equals(oValue.ToString(), "PowerPoint.Application." + v.Major))
                                {
                                    mPowerPointPresent = true; mOfficePresent = true;
                                }
                            }
                            officeClassesKey.Close();
                        }
                        officeClassesKey = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer", false);
                        if (officeClassesKey != null && !mOutlookPresent)
                        {
                            object oValue = officeClassesKey.GetValue(null, null);
                            if (oValue != null)
                            {
                                if (string.Equals(oValue.ToString(), "Outlook.Application." + v.Major))
                                {
                                    mOutlookPresent = true; mOfficePresent = true;
                                }
                            }
                            officeClassesKey.Close();
                        }
                    }
                }

				// Cleared only after both passes. Because the flag is static, every later instance
				// skips detection.
				mCheckOffice = false;

				Diagnostic.TraceVerbose(TraceCategory.OFFICE, string.Format(APP_DETECTED, "Office", (mOfficePresent ? "is" : "is not")));
				Diagnostic.TraceVerbose(TraceCategory.OFFICE, string.Format(APP_DETECTED, "Word", (mWordPresent ? "is" : "is not")));
				Diagnostic.TraceVerbose(TraceCategory.OFFICE, string.Format(APP_DETECTED, "Excel", (mExcelPresent ? "is" : "is not")));
				Diagnostic.TraceVerbose(TraceCategory.OFFICE, string.Format(APP_DETECTED, "PowerPoint", (mPowerPointPresent ? "is" : "is not")));
				Diagnostic.TraceVerbose(TraceCategory.OFFICE, string.Format(APP_DETECTED, "Outlook", (mOutlookPresent ? "is" : "is not")));
			}
		}		
#endregion

		#region Component Handlers
		/// <summary>
		/// Runs when the parent project starts. Nothing happens in design mode or when
		/// StartOnProjectStart is false.
		/// </summary>
		private void ParentDC_Starting(object sender, CancelEventArgs e)
		{
			if (!this.Site.DesignMode)
			{
				if (this.StartOnProjectStart)
				{
					// check supported versions
					EnsureOffice();

		            // EnsureOffice runs first and throws OfficeException if a required application
		            // is missing, so no instance is created in that case.
		            if (CanCreateOfficeInstance())
					    CreateOfficeInstance();
				}
			}
		}

        /// <summary>
        /// Goes through the virtual Close, so subclass cleanup overrides also apply on project
        /// stop.
        /// </summary>
        private void ParentDC_Stopping(object sender, CancelEventArgs e)
		{
			this.Close();
		}
		#endregion

		#region Office Component Members
        [Browsable(false)]
         [TypeMgmt.MemberVisibilityAttribute( TypeMgmt.MemberVisibilityLevel.External )]
        public bool IsDisposed
        {
            get { return mIsDisposed; }
        }

		[Browsable(false)]
         [TypeMgmt.MemberVisibilityAttribute( TypeMgmt.MemberVisibilityLevel.External )]
        public IOfficeInfo OfficeInfo
        {
			get { return mOfficeInfo; }
		}

        [Browsable(false)]
        [Description("Indicates whether to reuse an existing COM object instance or create a new one.")]
        [Category("Behavior")]
        [DefaultValue(OfficeInstanceBehavior.New)]
         [TypeMgmt.MemberVisibilityAttribute( TypeMgmt.MemberVisibilityLevel.External )]
        public OfficeInstanceBehavior InstanceBehavior
        {
            get { return mInstanceBehavior; }
            set 
            { 
                // Only a real change acts. If creation is currently allowed, the instance is
                // released and created again so the new behavior applies at once.
                if(mInstanceBehavior != value)
                {
                    mInstanceBehavior = value;
                    if (CanCreateOfficeInstance())
                    {
                        ReleaseOfficeInstance();
                        CreateOfficeInstance();
                    }
                }
            }
        }
		#endregion

        #region Office Dynamic Property Provider

        public abstract bool Visible { get; set; }

		[Description("Indicates whether Microsoft Office application is currently running.")]
		public virtual bool IsRunning {
			get { return mIsRunning; }
		}

		[Browsable(false)]
		[Description("Supported Microsoft Office versions.")]
		[DefaultValue("")]
		public string SupportedVersions
		{
            get 
            {
				// Uses the newest-first order, for example "16.0, 15.0, 14.0".
				return string.Join<Version>(", ", this.mOfficeSupportedVersions);
			}
		}

		[Description("Supported Microsoft Office name.")]
		public string SupportedName
		{
			get { return mOfficeInfo.OfficeName; }
		}

		[Browsable(true)]
		[TypeMgmt.MemberVisibilityAttribute(TypeMgmt.MemberVisibilityLevel.External)]
		public bool StartOnProjectStart
		{
			get { return mStartOnProjectStart; }
			set { mStartOnProjectStart = value; }
		}

		[Browsable(false)]
		[TypeMgmt.MemberVisibilityAttribute(TypeMgmt.MemberVisibilityLevel.Protected)]
		[Description("Generates a System.Reflection.Missing.Value to be used for method parameters which you do not want to specify.")]
		public object Missing
		{
			// Gives callers the COM placeholder for optional arguments they leave out.
			get { return System.Reflection.Missing.Value; }
		}
		#endregion

		#region Office Methods
        /// <summary>
        /// A method to open the Office application.
        /// </summary>
        public void Start()
        {
            // Unlike the Starting handler, this does not call EnsureOffice first.
            if (CanCreateOfficeInstance())
                CreateOfficeInstance();
        }

        /// <summary>
        /// A method to close the Office application.
        /// </summary>
        public void Stop()
        {
            // Releases only when CanCreateOfficeInstance is true, whereas Close always releases.
            if (CanCreateOfficeInstance())
                ReleaseOfficeInstance();
        }

        /// <summary>
        /// Called by ParentDC_Stopping. Subclasses may override it for extra shutdown work.
        /// </summary>
        public virtual void Close()
        {
            ReleaseOfficeInstance();
        }

		/// <summary>
		/// Empty by default. Subclasses override these two to hook and unhook application events.
		/// </summary>
		protected virtual void AttachEvents() { }

		protected virtual void DetachEvents() { }
		#endregion

		#region Helpers
		/// <summary>
		/// Ensure the required Office applications are present.
		/// </summary>
		protected void EnsureOffice()
		{
			// Checks Office first, then each required application in a fixed order; the first one
			// missing throws. It relies on the static flags, so CheckInstalledOffice must have run
			// already.
			if (!mOfficePresent)
				throw new OfficeException(string.Format(APP_NOT_PRESENT, "Office", mOfficeInfo.OfficeSupportedShortName));
			if (mCheckWord && !mWordPresent)
				throw new OfficeException(string.Format(APP_NOT_PRESENT, "Word", mOfficeInfo.OfficeSupportedShortName));
			if (mCheckExcel && !mExcelPresent)
				throw new OfficeException(string.Format(APP_NOT_PRESENT, "Excel", mOfficeInfo.OfficeSupportedShortName));
			if (mCheckPowerPoint && !mPowerPointPresent)
				throw new OfficeException(string.Format(APP_NOT_PRESENT, "PowerPoint", mOfficeInfo.OfficeSupportedShortName));
			if (mCheckOutlook && !mOutlookPresent)
				throw new OfficeException(string.Format(APP_NOT_PRESENT, "Outlook", mOfficeInfo.OfficeSupportedShortName));
		}

		/// <summary>
		/// Must run before the parent starts. It runs detection and subscribes the handlers that
		/// perform automatic start and stop.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(TypeManagement.MemberVisibilityLevel.External)]
		public virtual void OnInitializationComplete(object sender)
		{
			// Set before detection, so mInitialized is true even if detection later throws.
			this.mInitialized = true;
			CheckInstalledOffice();

			// Get design time instance
			mParentDC = HierarchyHelper.GetDesignComponentForInstance(this);
            
			// subscribe to events
			if (mParentDC != null)
			{
				mParentDC.Starting += new System.ComponentModel.CancelEventHandler(ParentDC_Starting);
				mParentDC.Stopping += new System.ComponentModel.CancelEventHandler(ParentDC_Stopping);
			}
		}

		[Browsable(false)] 
		[TypeMgmt.MemberVisibilityAttribute(TypeMgmt.MemberVisibilityLevel.External)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public DynamicMemberCollection DynamicMembers
		{
			// Returns null once the component is disposed.
			get { return mDynamicMembers; }
		}

		/// <summary>
		/// Default is a no-op returning null; subclasses override it to expose application members
		/// dynamically.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(TypeManagement.MemberVisibilityLevel.External)]
		public virtual object InvokeMethod(string methodName, object[] parameters, string source) { return null; }

		/// <summary>
		/// Default returns null for any property name.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(TypeManagement.MemberVisibilityLevel.External)]
		public virtual object GetPropertyValue(string propertyName, string source) { return null;  }

		/// <summary>
		/// Default ignores the value.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(TypeManagement.MemberVisibilityLevel.External)]
		public virtual void SetPropertyValue(string propertyName, object newValue, string source) { } 

		#endregion

        #region abstract apis
		/// <summary>
		/// Gates Start, Stop, the InstanceBehavior setter and automatic start, so its result
		/// decides whether any of them touch the Office instance.
		/// </summary>
		public abstract bool CanCreateOfficeInstance();

		/// <summary>
		/// Called by Start, by the Starting handler and when InstanceBehavior changes.
		/// </summary>
		public abstract void CreateOfficeInstance();

		/// <summary>
		/// Called by Stop, Close, Dispose and when InstanceBehavior changes. Dispose catches any
		/// exception it throws.
		/// </summary>
		public abstract void ReleaseOfficeInstance();

		public abstract string Version { get; }
		#endregion
    }
}
