/*
 * Drives an Internet Explorer process for the adapter framework: it picks the iexplore path and
 * command line, starts the process, tracks the browser controls that register with it, and
 * controls how it stops. StartAdapter builds the arguments from the detected IE version or an
 * advanced-config override, then starts the process through the base class. Registered browsers
 * share one locked list, which the deprecated toolbar setters and RegisterBrowser read to push
 * visibility settings. Stop can first poll each document's matching service until matching ends.
 * The first browser registered while StopWhenMainWindowCloses is on becomes the main window, and
 * its disposal stops the adapter.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.ApplicationFramework;
using RaltaRix.Common.Utils;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Serialization;
using RaltaRix.Adapters.Web;
using SHDocVw;
using ShellWindowsClass=SHDocVw.ShellWindowsClass;
using mshtml;

using Torrovio.RaltaRix;
using Torrovio.Xray;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Simplifies working with Microsoft's Internet Explorer (IE) browser. <seealso cref="RaltaRix.Adapters.Windows.WindowsAdapterBase"/>
	/// </summary>
	[ToolboxBitmap(typeof(WebAdapter), "WebAdapter.ico")]
	[ToolboxItem(false)]
	[ApplicationName("Internet Explorer")]
	[DesignComponentInfo(DesignComponentKind.Adapter, DesignComponentSubKind.IEAdapter)]
	[Designer("RaltaRix.Adapters.Web.Design.WebAdapterDesigner, RaltaRix.Adapters.Web.Design", typeof(IRootDesigner))]
    public partial class WebAdapter : WindowsAdapterBase
    {
        #region Member Variables
		/// <summary>
		/// Command-line templates by IE version. The {0} placeholder receives StartPage through
		/// string.Format in StartAdapter, so for version 9 and a start page of start.htm the result
		/// is "-restart -noframemerging start.htm".
		/// </summary>
		private const string IE_6_AND_7_ARGS = "-new {0}";
		private const string IE_8_ARGS = "-restart -nomerge {0}";
        private const string IE_9_ARGS = "-restart -noframemerging {0}";
        /// <summary>
        /// Advanced-config keys read through GetAdvancedConfigOption. IeOverrideArgs replaces the
        /// version-based template and must contain {0} for the start page to appear.
        /// </summary>
        private const string IE_OVERRIDE_ARGS_KEY = "IeOverrideArgs";
        /// <summary>
        /// When IeStopAfterMatching parses as true, Stop waits for document matching to finish.
        /// Pause and limit tune that wait: pause is in milliseconds with a floor of 100, and the
        /// limit counts polling loops.
        /// </summary>
        private const string IE_STOP_AFTER_MATCHING_KEY = "IeStopAfterMatching";
        private const string IE_STOP_AFTER_MATCHING_PAUSE = "IeStopAfterMatchingPause";
        private const int IE_STOP_AFTER_MATCHING_PAUSE_DEFAULT = 1000;
        private const int IE_STOP_AFTER_MATCHING_PAUSE_MIN = 100;
        private const string IE_STOP_AFTER_MATCHING_LIMIT = "IeStopAfterMatchingLimit";
        private const int IE_STOP_AFTER_MATCHING_LIMIT_DEFAULT = 30;

		/// <summary>
		/// Cleared only after a successful start, so a first start that fails is still allowed to
		/// retry even when IsStartStoppable is false.
		/// </summary>
		private bool mIsFirstRun = true;
		private bool mSubscribeToWebBrowserEvents;
		private string mInternetExplorerPath;
		private string mStartPage;
		/// <summary>
		/// Only32bit is the enum's zero value, so a new adapter matches the DefaultValue attribute
		/// on BrowserBitness without explicit initialization.
		/// </summary>
		private BrowserProcessBitness mBrowserBitness;
		/// <summary>
		/// Default means the adapter leaves that bar alone; only True or False is ever pushed to
		/// browsers.
		/// </summary>
		private WebBrowserShowToolbar mToolbarVisible = WebBrowserShowToolbar.Default;
		private WebBrowserShowToolbar mMenubarVisible = WebBrowserShowToolbar.Default;
		private WebBrowserShowToolbar mAddressbarVisible = WebBrowserShowToolbar.Default;
        private bool mStopWhenMainWindowCloses;
        /// <summary>
        /// Set only by RegisterBrowser and cleared in OnMainWindowDisposed. It stays null unless
        /// StopWhenMainWindowCloses was true when a browser registered.
        /// </summary>
        private HtmlBrowser mMainWindow;
		private WebAdapterStartMethod mStartMethod = WebAdapterStartMethod.Start;

        /// <summary>
        /// Null until WaitForMatchingToEnd first runs. After that it caches the config result, so
        /// later edits to the advanced config are not picked up by this instance.
        /// </summary>
        private bool? mWaitForMatchingToEnd;
        /// <summary>
        /// Filled by WaitForMatchingToEnd only when waiting is enabled; otherwise both stay 0 and
        /// are unused.
        /// </summary>
        private int mStopLoopPause;
        private int mStopLoopLimit;



        /// <summary>
        /// Every access goes through a lock on the list itself: RegisterBrowser, UnRegisterBrowser
        /// and GetSafeBrowserList. Dispose clears it without the lock.
        /// </summary>
        private List<HtmlBrowser> mBrowserList = new List<HtmlBrowser>();


		#endregion

        #region Public Interface

        #region Properties
		protected string InternetExplorerPath
		{
			// Recomputes the path on every read from BrowserBitness, OS bitness and current
			// process bitness. The stored field is overwritten each time, so it is never a cache.
			get
			{
				//check to see if we are on a 64-bit OS
				if ( mBrowserBitness == BrowserProcessBitness.Only32bit )
				{
					// A 64-bit OS has two Program Files folders, so the environment variable
					// chosen decides whether the 32-bit or 64-bit IE is launched.
					if ( Torrovio.Interop.ScoutInterop.Is64BitOS() )
					{
						// Under a 64-bit process, ProgramFiles points at the 64-bit folder, so the
						// x86 variable is needed to reach 32-bit IE. A 32-bit process already sees
						// the x86 folder through ProgramFiles.
						if ( Torrovio.Interop.ScoutInterop.IsProcess64Bit( Process.GetCurrentProcess().Id ) )
						{
							//we are a 64-bit process, so look in 32-bit directory
							mInternetExplorerPath = InternetExplorerHelper.GetPathFromEnv( "ProgramFiles(x86)", "Program Files (x86)" );
						}
						else
						{
							//we are not a 64-bit process, so look to see if we have only the 32-bit IE installed
							mInternetExplorerPath = InternetExplorerHelper.GetPathFromEnv( "ProgramFiles", "Program Files (x86)" );
						}
					}
					else
					{
						//we are looking for 32-bit and are not on a 64-bit os, so look in normal directory
						mInternetExplorerPath = InternetExplorerHelper.GetInternetExplorerPath();
					}
				}
				else
				{
					//we are looking for "default" bitness
					if ( Torrovio.Interop.ScoutInterop.Is64BitOS() )
					{
						// For default bitness, ProgramFiles in a 64-bit process and ProgramW6432
						// in a 32-bit process both resolve to the 64-bit Program Files folder.
						if ( Torrovio.Interop.ScoutInterop.IsProcess64Bit( Process.GetCurrentProcess().Id ) )
						{
							//we are a 64-bit process, so look in 64-bit directory
							mInternetExplorerPath = InternetExplorerHelper.GetPathFromEnv( "ProgramFiles", "Program Files" );
						}
						else
						{
							//we are a 32-bit process, so look in 64-bit directory
							mInternetExplorerPath = InternetExplorerHelper.GetPathFromEnv( "ProgramW6432", "Program Files" );
						}
					}
					else
					{
						//we are looking for "default" and are not on a 64-bit os, so look in normal directory
						mInternetExplorerPath = InternetExplorerHelper.GetInternetExplorerPath();
					}
				}
				// Every branch assigns the field, so the value returned always comes from the
				// helper chosen above.
				return mInternetExplorerPath;
			}
		}	

        protected int InternetExplorerVersion
        {
            get
            {           
                // Queried anew on each read; StartAdapter reads it up to three times while
                // choosing the argument template.
                return InternetExplorerHelper.GetInternetExplorerVersion();
            }
        }

		/// <summary>
		/// Gets or sets the start page. 
		/// </summary>
		/// <remarks>
		/// Specifying an absolute Url is recommended.
		/// </remarks>
		/// <value>An absolute Url.</value>
		[MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Start and stop")]
		[PropertyViewerFilter("Main", false)]
		[RequiredProperty("I can't find a URL for '{0}'. Will you enter the URL for me?", ResponseMessage = "Added '{0}' start page URL.")]
		public virtual string StartPage
		{
			get
			{
				return mStartPage;
			}
			set
			{
				mStartPage = value;
			}
		}

		[Description("Specifies the web browser process bitness.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.DefaultValue(BrowserProcessBitness.Only32bit)]
		[Category("Start and stop")]
		public virtual BrowserProcessBitness BrowserBitness
		{
			get { return mBrowserBitness; }
			set { mBrowserBitness = value; }
		}
	

		/// <summary>
		/// Indicates whether the Adapter should handle searching for and subscribing the Browser instances it controls to IE specific events.
		/// </summary>
		/// <value>A <see cref="bool">boolean</see> indicating whether the Adapter subscribes to IE specific events on all browser instances it controls.</value>
		/// <remarks>Setting this property to <see langword="false"/> may impact the validity of the data in Browser instances. Setting this property to <see langword="false"/> is not recommended.</remarks>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.DefaultValue(false)]
		public bool SubscribeToWebBrowserEvents
		{
			get
			{
				return mSubscribeToWebBrowserEvents;
			}
			set
			{
				mSubscribeToWebBrowserEvents = value;
			}
		}

		/// <summary>
		/// Sets whether the Browser control should display a basic menu.
		/// </summary>
		/// <remarks>
		/// This value is more of a preference then an explicit command - the hosting Web page might still
		/// choose to override the default menu since HTML defines a means for overriding this property.  
		/// </remarks>
		/// <value>An <see cref="WebBrowserShowToolbar">WebBrowserShowToolbar</see> enum - <see cref="bool">true and false</see> indicate whether the Menu Bar is shown; Default indicates the Adapter will perform no action and allow
		/// IE to determine whether the Menu should be shown (IE preference indicates that the Menu is not shown) or IE will abide by the behaviors detailed 
		/// for hosting Web pages - either to show or not show the Menu.  
		/// </value>
		[Description( "Shows or hides the IE Menu Bar.  Setting to Default will not modify the Menu Bar's visibility." )]
		[MemberVisibility( MemberVisibilityLevel.Internal )]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.DefaultValue( true )]
		[Category("Appearance")]
        [Obsolete("Deprecated property. No longer available due to IE security changes.")]
        [Browsable(false)]
		public virtual WebBrowserShowToolbar MenuBarVisible
		{
			get
			{
				return mMenubarVisible;
			}
			set
			{
				mMenubarVisible = value;
				// Setting Default only records the preference and leaves every open browser as it
				// is.
				if ( value != WebBrowserShowToolbar.Default )
				{
					// Iterates a snapshot array, so browsers registering or unregistering
					// meanwhile do not break the loop and the lock is not held during the
					// COM-backed property sets.
					foreach ( HtmlBrowser browser in GetSafeBrowserList() )
					{
						browser.MenuBarVisible = mMenubarVisible == WebBrowserShowToolbar.True;
					}
				}
			}
		}


		/// <summary>
		/// Sets whether the Browser control should display or hide its ToolBar.
		/// </summary>
		/// <value>An <see cref="WebBrowserShowToolbar">WebBrowserShowToolbar</see> enum - <b>true</b> and <b>false</b> indicate whether the ToolBar is shown; <see cref="WebBrowserShowToolbar.Default">Default</see> indicates the Adapter will perform no action and allow
        /// IE to determine whether the ToolBar should be shown (IE preference indicates that the ToolBar is shown) or IE will abide by the behaviors detailed 
		/// for hosting Web pages - either to show or not show the ToolBar.  
		/// </value>
		/// <remarks>
		/// This value is more of a preference than an explicit command - the hosting Web page might still
		/// choose to override the default ToolBar since HTML defines a means for overriding this property.  
		/// </remarks>
		[Description( "Shows or hides the IE ToolBar" )]
		[MemberVisibility( MemberVisibilityLevel.Internal )]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Appearance")]
		[System.ComponentModel.DefaultValue( true )]
        [Browsable(false)]
        [Obsolete("Deprecated property. No longer available due to IE security changes.")]
		public virtual WebBrowserShowToolbar ToolBarVisible
		{
			get
			{
				return mToolbarVisible;
			}
			set
			{
				mToolbarVisible = value;
				if ( value != WebBrowserShowToolbar.Default )
				{
					foreach ( HtmlBrowser browser in GetSafeBrowserList() )
					{
						browser.ToolBarVisible = mToolbarVisible == WebBrowserShowToolbar.True;
					}	
				}
			}
		}


        /// <summary>
        /// Sets whether the Browser control should display or hide its Address Bar.
        /// </summary>
        /// <value>An <see cref="WebBrowserShowToolbar">WebBrowserShowToolbar</see> enum - <b>true</b> and <b>false</b> indicate whether the Address Bar is shown; <see cref="WebBrowserShowToolbar.Default">Default</see> indicates the Adapter will perform no action and allow
        /// IE to determine whether the Address Bar should be shown (IE preference indicates that the Address Bar is shown) or IE will abide by the behaviors detailed 
        /// for hosting Web pages - either to show or not show the Address Bar.  
        /// </value>
        /// <remarks>
        /// This value is more of a preference than an explicit command - the hosting Web page might still
        /// choose to override the default Address Bar since HTML defines a means for overriding this property.  
        /// </remarks>
        /// <remarks>
        /// Not recommended to hide this property for some or all instances. Can impact name generators and logging reliability.
        /// </remarks>
        [Description("Shows or hides the IE Address Bar")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.DefaultValue(true)]
        [Category("Appearance")]
        [Browsable(false)]
        [Obsolete("Deprecated property. No longer available due to IE security changes.")]
        public virtual WebBrowserShowToolbar AddressBarVisible
        {
            get
            {
                return mAddressbarVisible;
            }
            set
            {
                mAddressbarVisible = value;
                if (value != WebBrowserShowToolbar.Default)
                {
                    foreach (HtmlBrowser browser in GetSafeBrowserList())
                    {
                        browser.AddressBarVisible = mAddressbarVisible == WebBrowserShowToolbar.True;
                    }
                }
            }
        }

        /// <summary>
        /// When true, RegisterBrowser makes the first registered browser the main window. This only
        /// applies to browsers that register after the flag is set.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.DefaultValue(false)]
		[Category("Start and stop")]
        public bool StopWhenMainWindowCloses
		{
			get
			{
				return mStopWhenMainWindowCloses;
			}
			set
			{
				mStopWhenMainWindowCloses = value;
			}
		}

		/// <summary>
		/// Holds the browser whose disposal triggers Stop; RegisterBrowser fills it only while it
		/// is null, so it stays the first qualifying browser.
		/// </summary>
		protected HtmlBrowser MainWindow
		{
			get
			{
				return mMainWindow;
			}
			set
			{
				mMainWindow = value;
			}
		}

		/// <summary>
		/// Provides a means for specifying how the Adapter will go about starting - specifically around whether to search for an existing instance
		/// of IE to work with.
		/// </summary>
		[RaltaRix.Design.ExtendedMetadata(true)]
		[MemberVisibility( MemberVisibilityLevel.Internal )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[System.ComponentModel.DefaultValue( WebAdapterStartMethod.Start)]
		[PropertyViewerFilter("Main", false)]
		[Category("Start and stop")]
		public virtual WebAdapterStartMethod StartMethod
		{
			get
			{
				return mStartMethod;
			}
			set
			{
				mStartMethod = value;
			}
		}


		/// <summary>
		/// Hidden from the property grid and marked internal, but it only forwards to the base
		/// implementation.
		/// </summary>
		[Browsable( false )]
		[MemberVisibility( MemberVisibilityLevel.Internal )]
		public override int WPFIdleTimeout
		{
			get
			{
				return base.WPFIdleTimeout;
			}
			set
			{
				base.WPFIdleTimeout = value;
			}
		}
		#endregion

        /// <returns>Will be unknown if we didn't find an IHtmlMatchingService</returns>
        private MatchingState DocumentsAreMatching()
        {
            // Copies the controls under their SyncRoot so the loop below runs without holding the
            // collection lock.
            IControl[] controlsCollection;

            lock (base.Controls.SyncRoot)
            {
                controlsCollection = new IControl[base.Controls.Count];
                base.Controls.CopyTo(controlsCollection, 0);
            }

            // Iterate through each top level document and use the referenced IHtmlMatchingService to discover
            // whether matching is still occurring            
            foreach (IControl OSCtl in controlsCollection)
            {
                // Only top-level MicrosoftHTMLFactory controls whose Target is a WindowsModule
                // with an IHtmlMatchingService are consulted. The first such service answers for
                // the whole adapter, and any later controls are not checked.
                MicrosoftHTMLFactory HtmlFactory = OSCtl as MicrosoftHTMLFactory;

                if (HtmlFactory != null)
                {
                    WindowsModule windowsModule = ((ControlBase)HtmlFactory).Target as WindowsModule;

                    if (windowsModule != null)
                    {
                        // Reached through the module's Site; the service comes from that
                        // container, not from this adapter.
                        IHtmlMatchingService htmlMatchingService = ((Component)windowsModule).Site.GetService(typeof(IHtmlMatchingService)) as IHtmlMatchingService;

                        if (htmlMatchingService != null)
                        {
                            if (htmlMatchingService.AreDocumentsMatching())
                            {
                                return MatchingState.True;
                            }
                            else
                            {
                                return MatchingState.False;
                            }
                        }
                    }
                }
            }

            // Returned when no control yields a matching service, for example before any document
            // loaded. Stop's loop treats it like False and exits.
            return MatchingState.Unknown;
        }

		/// <summary>
		/// Only empties the registration list; the browser controls themselves are not disposed
		/// here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mBrowserList.Clear();
			}
			base.Dispose(disposing);
		}

		#region Start and stop behavior


		/// <summary>
		/// Returns true only when this call launched the process; an adapter that is already
		/// running returns false.
		/// </summary>
		protected override bool StartAdapter()
		{
			bool didStart = false;
			if (!IsRunning)
			{
				// Restarts are allowed only for start-stoppable adapters or in design mode.
				// Otherwise only the first successful start is allowed.
				if (IsStartStoppable || DesignMode || mIsFirstRun)
				{
					Diagnostic.TraceInfo( TraceCategory.WEB, this, null, "Starting adapter" );


					string ieArgs;
					bool guiThread;
                    // A non-null override takes priority over the version table. It still sets the
                    // GUI-thread flag by version: true from IE 8 on, else HookChildProcesses.
                    string defaultArgsTmp = GetAdvConfigIeArgs();
                    if (defaultArgsTmp != null)
                    {
                        // The override is a format string. "-private {0}" with StartPage start.htm
                        // becomes "-private start.htm", and an override without {0} drops the
                        // start page.
                        ieArgs = string.Format(defaultArgsTmp, StartPage);
                        if (InternetExplorerVersion >= 8)
                        {
                            guiThread = true;
                        }
                        else
                        {
                            guiThread = HookChildProcesses;
                        }
                    }
					else if ( InternetExplorerVersion >= 9 )
					{
                        // Checked from the newest version down, so IE 10 or 11 also takes the IE 9
                        // template.
                        ieArgs = string.Format(IE_9_ARGS, StartPage);
                        guiThread = true;
                    }
					else if ( InternetExplorerVersion >= 8 )
					{
						// From IE 8 on, the process start runs on the GUI thread.
						ieArgs = string.Format( IE_8_ARGS, StartPage ); 
						guiThread = true; //XRAY-10055: Part of the SCOUT UpStart design in IE 8 is that the siteinstance must run on the GUI Thread
					}
					else
					{
						// For IE 6 and 7, the GUI-thread choice follows HookChildProcesses, so
						// child-process hooking and a GUI-thread start go together.
						ieArgs = string.Format( IE_6_AND_7_ARGS, StartPage );
						guiThread = HookChildProcesses; //Reverting back to orig code here a bit as child hooking seems to make creating a new IE thread extremely difficult to use now
					}


                    // The native interop layers are initialized from the site's native search path
                    // before the process starts, because StartProcess and the browser plumbing
                    // depend on them.
                    string nativePath = NativeFileHelper.GetNativeSearchPath(((Component)this).Site);
                    ScoutInterop.Initialize(nativePath);
                    Torrovio.Interop.IpcInterop.Initialize(nativePath);
                    Torrovio.Interop.SharedMemoryInterop.Initialize(nativePath);
                    Torrovio.Interop.ScoutRemotingInterop.Initialize(nativePath);
                    Torrovio.Interop.BrokersInterop.Initialize(nativePath);

					// Read once here because the property getter re-resolves the path on every
					// access; the working directory is IE's own folder.
					string ieExe = InternetExplorerPath;
					// The start method is cast by numeric value to WindowsProcessStartMethod, so
					// the two enums must keep matching values. ieArgs is formatted a second time
					// here with StartPage.
					didStart = StartProcess( (WindowsProcessStartMethod)mStartMethod, ieExe, string.Format( ieArgs, StartPage ), Path.GetDirectoryName( ieExe ), null, StartTimeout, guiThread, out _); //XRAY-10055: Part of the SCOUT UpStart design in IE 8 is that the siteinstance must run on the GUI Thread
					if (didStart)
					{
						mIsFirstRun = false;
						Diagnostic.TraceInfo( TraceCategory.WEB, this, null, "Adapter started" );
					}
					else
					{
						// A failed start leaves mIsFirstRun true, so a later call may try again.
						Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, "Start: StartProcess returned false");
					}
				}
			}
			return didStart;
		}

        /// <summary>
        /// Returns the IeOverrideArgs value, or null when the key is absent. The value is logged so
        /// an override shows up in traces.
        /// </summary>
        private string GetAdvConfigIeArgs()
        {
            string result = null;
            if ((result = GetAdvancedConfigOption(IE_OVERRIDE_ARGS_KEY)) != null)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, this, null, string.Format("IE Args overridden using AdvancedConfig: {0}", result));
            }
            return result;
        }
		/// <summary>
		/// Stops the Adapter instance.
		/// </summary>
		/// <remarks>
		/// Active connections to the browser instance are closed and all system resources are disposed. 
		/// The state of the Adapter component - model objects and any child controls, are preserved.
		/// Stopping an Adapter reinstates the default Internet Explorer toolbar visibility behaviors.
		/// </remarks>
		public override void Stop()
		{
            // The wait happens before base.Stop, while the documents and their matching services
            // still exist.
            if (WaitForMatchingToEnd())
            {
                int count = 0;
                // Polls until matching reports False or Unknown. With the default pause of 1000
                // and limit of 30, the count check first passes when count is 31. That makes at
                // most 32 sleeps, about 32 seconds.
                while (DocumentsAreMatching() == MatchingState.True)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, this, null, $"Documents are currently matching. Waiting {mStopLoopPause} mSec before checking again. This is loop #{count}");
                    Thread.Sleep(mStopLoopPause);
                    // The post-increment means the limit is compared before counting. A limit of 0
                    // still allows two sleeps, and a negative limit allows one.
                    if (count++ > mStopLoopLimit)
                        break;
                }
                // Queries the matching state again only to log it; the adapter stops whatever the
                // answer.
                Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"Documents matching state: {DocumentsAreMatching()}");
            }

			Diagnostic.TraceInfo( TraceCategory.WEB, this, null, "Stopping adapter" );
			base.Stop();
			Diagnostic.TraceInfo( TraceCategory.WEB, this, null, "Adapter stopped" );
		}

        /// <summary>
        /// Lazily reads and caches the stop-wait settings on the first Stop, then returns the
        /// cached flag. Missing or non-boolean config values count as false.
        /// </summary>
        private bool WaitForMatchingToEnd()
        {
            if (!mWaitForMatchingToEnd.HasValue)
            {
                bool stopAfterMatching = false;

                //Fetch the IE_STOP_AFTER_MATCHING advanced configuration value from the SiteDataStore
                if (bool.TryParse(GetAdvancedConfigOption(IE_STOP_AFTER_MATCHING_KEY), out stopAfterMatching))
                {
                    // Only "true" or "false" strings (any case, per bool.TryParse) are accepted;
                    // anything else falls through to false below.
                    mWaitForMatchingToEnd = new bool?(stopAfterMatching);
                    Diagnostic.TraceInfo(TraceCategory.WEB, this, null, $"WebAdapter Stop method will use AdvancedConfig setting {IE_STOP_AFTER_MATCHING_KEY} = {mWaitForMatchingToEnd}");
                }
                else
                {
                    mWaitForMatchingToEnd = new bool?(false);
                }

                // If flag is set, also look for a pause & loop values
                if (mWaitForMatchingToEnd.GetValueOrDefault())
                {
                    // Read only when waiting is enabled, which is why pause and limit keep their
                    // zero defaults otherwise.
                    if (int.TryParse(GetAdvancedConfigOption(IE_STOP_AFTER_MATCHING_PAUSE), out mStopLoopPause))
                    {
                        // Clamps small or negative pauses. A configured 20 becomes 100 ms, so the
                        // polling loop cannot spin tightly.
                        if (mStopLoopPause < IE_STOP_AFTER_MATCHING_PAUSE_MIN)
                        {
                            mStopLoopPause = IE_STOP_AFTER_MATCHING_PAUSE_MIN;
                            Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"WebAdapter Stop method setting {IE_STOP_AFTER_MATCHING_PAUSE} will use the minimum setting of {mStopLoopPause} milliseconds");
                        }
                        else
                        {
                            Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"WebAdapter Stop method setting {IE_STOP_AFTER_MATCHING_PAUSE} = {mStopLoopPause} milliseconds");
                        }
                    }
                    else
                    {
                        // A missing or non-numeric pause falls back to 1000 ms.
                        mStopLoopPause = IE_STOP_AFTER_MATCHING_PAUSE_DEFAULT;
                        Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"WebAdapter Stop method setting {IE_STOP_AFTER_MATCHING_PAUSE} will use a default of {mStopLoopPause} milliseconds");
                    }

                    // The limit is taken as parsed with no clamp, so zero or negative values
                    // shorten the wait as traced in Stop.
                    if (int.TryParse(GetAdvancedConfigOption(IE_STOP_AFTER_MATCHING_LIMIT), out mStopLoopLimit))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"WebAdapter Stop method setting {IE_STOP_AFTER_MATCHING_LIMIT} = {mStopLoopLimit} loops");
                    }
                    else
                    {
                        mStopLoopLimit = IE_STOP_AFTER_MATCHING_LIMIT_DEFAULT;
                        Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"WebAdapter Stop method setting {IE_STOP_AFTER_MATCHING_LIMIT} will use a default of {mStopLoopLimit} loops");
                    }
                }
            }
            // The nullable always has a value by now, so this returns the cached flag.
            return mWaitForMatchingToEnd.GetValueOrDefault();
        }
		#endregion



		/// <summary>
		/// Registers an instance of the Browser control with the Adapter.
		/// </summary>
		/// <remarks>This method should only be invoked by an instance of an <see cref="HtmlBrowser">Browser</see> control.</remarks>
		/// <param name="browser">An instance of the <see cref="HtmlBrowser">Browser</see> control.</param>
		[MemberVisibility( MemberVisibilityLevel.Internal )]
		public void RegisterBrowser( HtmlBrowser browser )
		{
			// Toolbar preferences are applied before the browser joins the list, so setters
			// iterating a snapshot don't race with this first setup.
			SetupBrowserToolbars( browser );

			// Adding the same browser twice gives two entries, and UnRegisterBrowser's Remove
			// drops only one.
			lock ( mBrowserList )
				mBrowserList.Add( browser );

			// Only the first browser registered while the flag is on becomes the main window;
			// later ones are tracked but never stop the adapter.
			if ( StopWhenMainWindowCloses && MainWindow == null )
			{
				MainWindow = browser;
				// The handler is detached in OnMainWindowDisposed, so a dispose raised again for
				// this browser does not call Stop a second time.
				browser.Disposed +=new EventHandler( OnMainWindowDisposed );
			}
		}

		// The main browser is gone: the adapter stops, as StopWhenMainWindowCloses asks.
		private void OnMainWindowDisposed( object sender, EventArgs e )
		{
			((HtmlBrowser)sender).Disposed -= new EventHandler( OnMainWindowDisposed );
			// Cleared before stopping, so a browser registered afterwards can become the new main
			// window.
			MainWindow = null;
			// The IsStopping check keeps a dispose raised during an ongoing Stop from calling Stop
			// again.
			if ( StopWhenMainWindowCloses && !IsStopping )
				Stop();
		}

		/// <summary>
		/// Pushes each non-Default bar preference to a newly registered browser, and writes a
		/// property only when its current value differs.
		/// </summary>
		private void SetupBrowserToolbars( HtmlBrowser browser )
		{
			if ( mAddressbarVisible != WebBrowserShowToolbar.Default )
			{
				bool addr = mAddressbarVisible == WebBrowserShowToolbar.True;
				// Reading first avoids a redundant property set on the browser when it already
				// matches.
				if ( browser.AddressBarVisible != addr )
				{
					browser.AddressBarVisible = addr;
				}	
			}
			if ( mMenubarVisible != WebBrowserShowToolbar.Default )
			{
				bool menu = mMenubarVisible == WebBrowserShowToolbar.True;
				if ( browser.MenuBarVisible != menu )
				{
					browser.MenuBarVisible = menu;
				}	
			}
			if ( mToolbarVisible != WebBrowserShowToolbar.Default )
			{
				bool tool = mToolbarVisible == WebBrowserShowToolbar.True;
				if ( browser.ToolBarVisible != tool )
				{
					browser.ToolBarVisible = tool;
				}	
			}
		}


		/// <summary>
		/// UnRegisters an instance of the Browser control with the Adapter.
		/// </summary>
		/// <remarks>This method should only be invoked by an instance of an <see cref="HtmlBrowser">Browser</see> control.</remarks>
		/// <param name="browser">An instance of the <see cref="HtmlBrowser">Browser</see> control.</param>
		[MemberVisibility( MemberVisibilityLevel.Internal )]
		public void UnRegisterBrowser( HtmlBrowser browser )
		{
			// Removing a browser that was never registered leaves the list unchanged.
			lock ( mBrowserList )
				mBrowserList.Remove( browser );
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can loop over it without holding the
		/// lock or seeing later changes.
		/// </summary>
		private HtmlBrowser[] GetSafeBrowserList()
		{
			lock ( mBrowserList )
				return mBrowserList.ToArray();
		}
		#endregion

		#region Workspace and Designer support
		/// <summary>
		/// Decides which exceptions from browser and COM interaction callers may treat as
		/// ignorable.
		/// </summary>
		[MemberVisibility( MemberVisibilityLevel.Internal )]
		internal static bool IsIgnorableWebException( Exception ex )
		{
			// TargetInvocationException counts only when its inner exception is an
			// UnmanagedInvokeException; other wrapped failures are not ignorable.
			// ArgumentException also covers its subclasses such as ArgumentNullException.
			return ex is NullReferenceException || ex is ObjectDisposedException || ex is InvalidCastException || ex is InvalidComObjectException || ex is AccessViolationException
				|| ex is OutOfMemoryException || ex is BadImageFormatException || ex is COMException || ex is ArgumentException
				|| ex is BaseIgnorableWebException || ex is UnauthorizedAccessException || ( ex is System.Reflection.TargetInvocationException && ( ex as System.Reflection.TargetInvocationException ).InnerException is Torrovio.Remoting.UnmanagedInvokeException );
		}
		#endregion

		#region Private enums and member variables
		/// <summary>
		/// Lets DocumentsAreMatching tell "no matching service found" (Unknown) apart from a real
		/// False.
		/// </summary>
		private enum MatchingState : int
		{
			True,
			False,
			Unknown
		}
		/// <summary>
		/// Default is the zero value, so an uninitialized value means "leave the bar alone" rather
		/// than a show or hide.
		/// </summary>
		public enum WebBrowserShowToolbar : int
		{
			Default,
			True,
			False
		}

		/// <summary>
		/// Only32bit forces the x86 IE on 64-bit Windows; Default takes the 64-bit IE there. On a
		/// 32-bit OS both give the same path.
		/// </summary>
		public enum BrowserProcessBitness : int
		{
			Only32bit,
			Default
		}
		#endregion
	}

	/// <summary>
	/// Limits the start-method choices shown in a designer, based on the hosting component's target
	/// environment.
	/// </summary>
	public class WebAdapterStartMethodConverter : EnumConverter
	{
		public WebAdapterStartMethodConverter() : base( typeof( WebAdapterStartMethod ) )
		{
		}
		public WebAdapterStartMethodConverter( Type type ) : base( type )
		{
		}

		/// <summary>
		/// For a component whose site reports an environment below Driver, the list offers no real
		/// choices. Without a component instance or service it falls back to every enum value.
		/// </summary>
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues( ITypeDescriptorContext context )
		{
			// context.Instance may be a non-component, in which case the full list is returned.
			IComponent comp = context.Instance as IComponent;
			if ( comp != null )
			{
				Services.ITargetEnvironmentService serv = comp.Site.GetService( typeof( Services.ITargetEnvironmentService ) ) as Services.ITargetEnvironmentService;
				if ( serv != null )
				{
					TargetEnvironment envd = serv.GetTargetEnvironment();
					if ( envd < TargetEnvironment.Driver )
					{
						// The one-element array holds default(WebAdapterStartMethod), the enum's
						// zero value, so the list offers only that single value.
						return new System.ComponentModel.TypeConverter.StandardValuesCollection( new WebAdapterStartMethod[ 1 ] ); //Jam it empty to call it out as a bogus setting
					}
				}
			}

			return base.GetStandardValues( context );
		}
	}

	/// <summary>
	/// Represents the exception when an  
	/// event defined for this class throws an 
	/// unhandled exception. Since it's often 
	/// desirable to continue through events even if 
	/// there is an unhandled exception we simply raise 
	/// a COW whenever this event occurs instead of just 
	/// trapping the exception. This gives the designer
	/// the option of decided whether they want to ignore
	/// the event or terminate the designer -- depending
	/// on whether this event is time-sensitive...
	/// </summary>
	public class WebNativeEventException : Torrovio.Exceptions.BaseApplicationException
	{
		/// <summary>
		/// Format for the interface/event constructor: ("IFoo", "Bar") gives "The handler for the
		/// native event IFoo.Bar threw an exception."
		/// </summary>
		private const string MESSAGE = "The handler for the native event {0}.{1} threw an exception.";
		public WebNativeEventException() : base()
		{
		}

		/// <summary>
		/// Keeps the handler's original exception as the inner exception so its stack survives.
		/// </summary>
		public WebNativeEventException( string eventInterface, string eventName, Exception innerException ) : base( string.Format( MESSAGE, eventInterface, eventName ), innerException )
		{			
		}

		public WebNativeEventException( string message ) : base( message )
		{
		}

		public WebNativeEventException( string message, Exception inner ) : base( message, inner )
		{
		}
	}
}
