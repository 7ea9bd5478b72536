/*
 * Connects to Outlook through COM interop, either by attaching to a running copy or by starting
 * one, and logs on with the default MAPI profile. It forwards Outlook's application and
 * per-message events as this component's own .NET events, and it offers lookups and factories for
 * mail, contacts, tasks, appointments and notes. CreateOfficeInstance must run before any lookup,
 * because each lookup reads mOutlook.Session; it attaches events and then builds the monitored
 * collection. Mail taken from a folder is wrapped by HookMailItemEvents, which routes each item's
 * events through the private forwarders to the public events. ReleaseOfficeInstance undoes all of
 * this, and it quits Outlook only if this component started it.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Microsoft.Office.Interop.Outlook;

namespace RaltaRix.Office
{
	/// <summary>
	/// Provides access to Microsoft Outlook environment.
	/// </summary>
	[ToolboxBitmap(typeof(MicrosoftOutlook), "MicrosoftOutlook.ico"),
	Description("Provides access to Microsoft Outlook via COM PIA.")]
	public partial class MicrosoftOutlook : MicrosoftOfficeBase
	{
		#region Members

		/// <summary>
		/// The connected Outlook application, or null when there is no connection. Most public
		/// methods use it without a null check, so they need Open or CreateOfficeInstance to have
		/// run first.
		/// </summary>
		private Microsoft.Office.Interop.Outlook._Application mOutlook;
		private Microsoft.Office.Interop.Outlook.ApplicationEvents_10_Event mOutlookEvents;
		/// <summary>
		/// True only when CreateOfficeInstance found no Outlook process and started one itself.
		/// ReleaseOfficeInstance then calls Quit; otherwise it leaves the user's Outlook running.
		/// </summary>
		private bool mCloseOutlook;
		private bool mMonitor;
		/// <summary>
		/// Mail from the monitored folder. SetupMonitor fills it and AddMonitoredItem extends it.
		/// It is null while monitoring is off or after release.
		/// </summary>
		private MicrosoftOutlookMailCollection mMonitoredItems;
		/// <summary>
		/// Holds the collection built by the latest InternalRetrieveEmail call, so that the next
		/// call can dispose it. Right after SetupMonitor this is the same object as
		/// mMonitoredItems.
		/// </summary>
		private MicrosoftOutlookMailCollection mCachedOutlookMailCollection;
		/// <summary>
		/// Looked up by SetupMonitor only when it is still null, and cleared by ReleaseMonitor, so
		/// each monitor setup after a release looks it up again.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.MAPIFolder mDeletedItemsFolder;
		private const string EMAIL_EVENT =
			"\r\n\r\nOccurs for newly arrived, monitored folder and RetrieveEmail() messages.";
		private const string EMAIL_CATEGORY = "E-mail";
		private const string NO_MAPI_NAMESPACE =
			"Failed to retrieve MAPI namespace.";
		/// <summary>
		/// Default monitored folder. The Folder setter restores this value whenever it receives
		/// null or an empty string.
		/// </summary>
		private string mFolder = "Inbox";
		private ReadType mReadType = ReadType.Unread;
		/// <summary>
		/// IsNoDate compares dates against this exact value, including its time of midnight.
		/// </summary>
		private DateTime mNoDate = new DateTime(4501, 1, 1);

		#endregion

		#region Properties

		/// <summary>
		/// Gets Microsoft Outlook COM instance.
		/// </summary>
		[Browsable(false),
		Description("Microsoft Outlook COM instance."),
		MemberVisibility(MemberVisibilityLevel.Advanced)]
		public Microsoft.Office.Interop.Outlook._Application
			OutlookApplication { get { return mOutlook; } }
		/// <summary>
		/// Gets or sets a value indicating whether the Office Application
		/// object is visible.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		MemberVisibility(MemberVisibilityLevel.Nested)]
		public override bool Visible { get { return true; } set { } }
		/// <summary>
		/// Gets Microsoft Outlook version.
		/// </summary>
		[Description("Microsoft Outlook version.")]
		public override string Version
		{
			get
			{
				// Returns an empty string while disconnected, so reading the property never needs
				// a running Outlook.
				if(mOutlook != null)
					return mOutlook.Version;

				return string.Empty;
			}
		}
		/// <summary>
		/// Gets or sets Outlook folder name to monitor.<br/>
		/// \ character separated path is supported.
		/// </summary>
		[Category(EMAIL_CATEGORY), DefaultValue("Inbox"),
		Description("Folder name to monitor. \\ character separated path is supported."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public string Folder
		{
			get { return mFolder; }
			set
			{
				// Null or empty falls back to Inbox; any other value is trimmed, so "  Inbox\Work
				// " is stored as "Inbox\Work".
				if(string.IsNullOrEmpty(value))
					mFolder = "Inbox";
				else
					mFolder = value.Trim();
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether to monitor e-mails
		/// for read type read or/and unread.
		/// </summary>
		[Category(EMAIL_CATEGORY), DefaultValue(ReadType.Unread),
		Description("E-mail read type to monitor for."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public ReadType ReadType
		{
			get { return mReadType; }
			set { mReadType = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether to start monitoring e-mails
		/// for read type read or/and unread.
		/// </summary>
		[Category(EMAIL_CATEGORY), DefaultValue(false),
		Description("Indicates whether to monitor configured folder on startup."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool Monitor
		{
			get { return mMonitor; }
			set
			{
				mMonitor = value;

				// Before initialization completes only the flag is stored. After that, each
				// assignment tears down the current monitor and rebuilds it, or just tears it down
				// when the value is false.
				if(mInitialized)
					SetupMonitor();
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// The event will fire when a new mail is received in the Inbox folder.
		/// </summary>
		[Description(
			 "Occurs when new e-mail is received in the Inbox." +
			 "\r\n\r\nOccurs before any Outlook rules are applied."),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler NewMail;
		/// <summary>
		/// The event will fire for each e-mail sent.
		/// </summary>
		[Description("Occurs whenever an e-mail is sent."),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler MailSent;
		/// <summary>
		/// The Quit event occurs when Microsoft Outlook main window is closed.
		/// </summary>
		[Description("Occurs when main Outlook window is closed manually."),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event EventHandler Quit;
		/// <summary>
		/// The Reminder event is fired when a reminder is disaplayed.
		/// </summary>
		[Description("Occurs when reminder is displayed."),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event EventHandler Reminder;
		/// <summary>
		/// The LogonComplete event occurs when Outlook finishes processing the logon.
		/// </summary>
		[Description("Occurs when logon is complete."),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event EventHandler LogonComplete;
		/// <summary>
		/// The event will fire for each e-mail opened.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is opened." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler MailOpened;
		/// <summary>
		/// The event will fire for each e-mail closed.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is closed." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler MailClosed;
		/// <summary>
		/// The event will fire for each e-mail read.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is read." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler MailRead;
		/// <summary>
		/// The event will fire for each e-mail replied.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is replied to." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailReplyHandler MailReplied;
		/// <summary>
		/// The event will fire for each e-mail replied to all.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is replied to all." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailReplyHandler MailRepliedAll;
		/// <summary>
		/// The event will fire for each e-mail forwarded.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is forwarded." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailReplyHandler MailForwarded;
		/// <summary>
		/// The event will fire for each e-mail deleted.<br/><br/>
		/// Note: on Office 2003 it occurs only when message Inspector's opened.
		/// </summary>
		[Description(
			 "Occurs whenever an e-mail is deleted.\r\n\r\nNote: on Office 2003 it occurs " +
			 "only when message Inspector's opened." + EMAIL_EVENT), Category(EMAIL_CATEGORY),
		MemberVisibility(MemberVisibilityLevel.Basic),
		ForceOnNewThread(true)]
		public event MicrosoftOutlookMailHandler MailDeleted;

		#endregion

		#region Methods

		/// <summary>
		/// Wraps a COM mail item, creates the wrapper's Office instance when it allows one, and
		/// subscribes the seven item events to the forwarders below. As a result, subscribers of
		/// this component receive them with this component as sender.
		/// </summary>
		private MicrosoftOutlookMail HookMailItemEvents(Microsoft.Office.Interop.Outlook.
			MailItem item)
		{
			MicrosoftOutlookMail mail = new
				MicrosoftOutlookMail(item, true);

			if(mail.CanCreateOfficeInstance())
			{
				mail.CreateOfficeInstance();
			}

			// Every subscription here keeps the wrapper reachable from this component's handlers,
			// so wrappers created by each retrieval stay alive until they are disposed.
			mail.MailOpened +=
				new MicrosoftOutlookMailHandler(OutlookMailItem_MailOpened);
			mail.MailClosed +=
				new MicrosoftOutlookMailHandler(OutlookMailItem_MailClosed);
			mail.MailRead +=
				new MicrosoftOutlookMailHandler(OutlookMailItem_MailRead);
			mail.MailReplied +=
				new MicrosoftOutlookMailReplyHandler(OutlookMailItem_MailReplied);
			mail.MailRepliedAll +=
				new MicrosoftOutlookMailReplyHandler(OutlookMailItem_MailRepliedAll);
			mail.MailForwarded +=
				new MicrosoftOutlookMailReplyHandler(OutlookMailItem_MailForwarded);
			mail.MailDeleted +=
				new MicrosoftOutlookMailHandler(OutlookMailItem_MailDeleted);

			return mail;
		}

		/// <summary>
		/// Handler for the older new-mail event. It re-reads the unread Inbox and treats the last
		/// item as the new arrival. Because it goes through RetrieveEmail, it also disposes the
		/// previously cached retrieval collection.
		/// </summary>
		private void OutlookEvents_NewMail()
		{
			MicrosoftOutlookMailCollection mails =
				RetrieveEmail("Inbox", ReadType.Unread);

			if(mails != null && mails.Count > 0)
			{
				// Relies on the newest unread message being last in folder order: with three
				// unread items, index 2 is the one reported and monitored.
				MicrosoftOutlookMail mail = mails[mails.Count - 1];

				AddMonitoredItem(mail);

				if(NewMail != null)
					NewMail(this, new MicrosoftOutlookMailEventArgs(mail));
			} //if(mails != null && mails.Count > 0)
		}

		/// <summary>
		/// Handler for the extended new-mail event. It resolves the given entry ID through the MAPI
		/// namespace instead of re-reading the whole Inbox.
		/// </summary>
		private void OutlookEvents_NewMailEx(string EntryIDCollection)
		{
			NameSpace ns = mOutlook.GetNamespace("MAPI");

			if(ns == null)
			{
				throw new OfficeException(NO_MAPI_NAMESPACE);
			}

			// The "as" cast yields null for items that are not MailItem, and those arrivals raise
			// no NewMail.
			MailItem item = ns.GetItemFromID(EntryIDCollection,
				Type.Missing) as MailItem;

			if(item != null)
			{
				MicrosoftOutlookMail mail = HookMailItemEvents(item);

				AddMonitoredItem(mail);

				if(NewMail != null)
					NewMail(this, new MicrosoftOutlookMailEventArgs(mail));
			}
		}

		private void OutlookEvents_ItemSend(object Item, ref bool Cancel)
		{
			// Always lets the send proceed; this handler only observes it.
			Cancel = false;

			// The outgoing item is wrapped and hooked only when MailSent has subscribers, so
			// without listeners nothing is allocated.
			if(MailSent != null && Item is Microsoft.Office.Interop.Outlook.MailItem)
			{
				MicrosoftOutlookMail mail =
					HookMailItemEvents((Microsoft.Office.Interop.Outlook.MailItem)Item);

				MailSent(this, new MicrosoftOutlookMailEventArgs(mail));
			}
		}

		/// <summary>
		/// The reminder item itself is discarded; subscribers only learn that a reminder appeared.
		/// </summary>
		private void OutlookEvents_Reminder(object Item)
		{
			if(Reminder != null)
				Reminder(this, EventArgs.Empty);
		}

		private void OutlookEvents_MAPILogonComplete()
		{
			if(LogonComplete != null)
				LogonComplete(this, EventArgs.Empty);
		}

		private void OutlookMailItem_MailOpened(object sender, MicrosoftOutlookMailEventArgs e)
		{
			if(MailOpened != null)
				MailOpened(this, e);
		}

		private void OutlookMailItem_MailClosed(object sender, MicrosoftOutlookMailEventArgs e)
		{
			if(MailClosed != null)
				MailClosed(this, e);
		}

		private void OutlookMailItem_MailRead(object sender, MicrosoftOutlookMailEventArgs e)
		{
			if(MailRead != null)
				MailRead(this, e);
		}

		private void OutlookMailItem_MailReplied(object sender, MicrosoftOutlookMailReplyEventArgs e)
		{
			if(MailReplied != null)
				MailReplied(this, e);
		}

		private void OutlookMailItem_MailRepliedAll(object sender, MicrosoftOutlookMailReplyEventArgs e)
		{
			if(MailRepliedAll != null)
				MailRepliedAll(this, e);
		}

		private void OutlookMailItem_MailForwarded(object sender, MicrosoftOutlookMailReplyEventArgs e)
		{
			if(MailForwarded != null)
				MailForwarded(this, e);
		}

		/// <summary>
		/// Raises MailDeleted first, then drops the mail from the monitored list, then releases the
		/// wrapper's Office instance. This order means handlers still see a live mail.
		/// </summary>
		private void OutlookMailItem_MailDeleted(object sender, MicrosoftOutlookMailEventArgs e)
		{
			if(MailDeleted != null)
				MailDeleted(this, e);

			// Removal happens only while monitoring is on, because mMonitoredItems is null
			// otherwise.
			if(mMonitor && mMonitoredItems != null)
				mMonitoredItems.Remove(e.Mail);

			e.Mail.ReleaseOfficeInstance();
		}

		/// <summary>
		/// Outlook raises Quit on a COM thread, so teardown is marshalled to the invoke control's
		/// thread when needed. Invoke blocks until OnOutlookQuit finishes.
		/// </summary>
		private void OutlookEvents_Quit()
		{
			if(mInvokeControl.InvokeRequired)
				mInvokeControl.Invoke(new MethodInvoker(OnOutlookQuit));
			else
				OnOutlookQuit();
		}

		/// <summary>
		/// Releases the connection before raising Quit, so subscribers see OutlookApplication as
		/// null.
		/// </summary>
		private void OnOutlookQuit()
		{
			ReleaseOfficeInstance();
			// Tells property grids and designers to re-read this component's properties, such as
			// Version, which is now empty.
			TypeDescriptor.Refresh(this);

			if(Quit != null)
				Quit(this, EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds monitoring from the current Folder, ReadType and Monitor values. It does
		/// nothing in design mode, so a designer never touches Outlook.
		/// </summary>
		private void SetupMonitor()
		{
			if(Site != null && Site.DesignMode)
				return;

			// Always drops the old collection first, so switching Monitor off, or changing
			// settings and reapplying them, never leaves stale items.
			ReleaseMonitor();

			if(mMonitor)
			{
				MAPIFolder monitorFolder;
				// This collection is also stored as mCachedOutlookMailCollection, which is why
				// InternalRetrieveEmail never disposes the cache when it equals mMonitoredItems.
				mMonitoredItems = InternalRetrieveEmail(mFolder, mReadType,
					out monitorFolder);

				// Resolves the Deleted Items folder by path and throws OfficeException when it is
				// missing, which leaves monitoring half set up with mMonitoredItems already
				// filled.
				if(mDeletedItemsFolder == null)
				{
					mDeletedItemsFolder = OfficeHelper.GetMAPIFolder(mOutlook.Session,
						"Deleted Items");

					if(mDeletedItemsFolder == null)
					{
						throw new OfficeException(
							string.Format(
							"Failed to retrieve '{0}' Microsoft Outlook folder.",
							"Deleted Items"));
					}
				}
			}
		}

		/// <summary>
		/// Disposes the monitored collection and forgets the Deleted Items folder. It is safe to
		/// call repeatedly because both fields are checked or simply nulled.
		/// </summary>
		private void ReleaseMonitor()
		{
			if(mMonitoredItems != null)
			{
				mMonitoredItems.Dispose();
				mMonitoredItems = null;
			}

			mDeletedItemsFolder = null;
		}

		/// <summary>
		/// Resolves the folder by its backslash path, filters it by read state, and wraps every
		/// MailItem with hooked events. Any other item type, such as meeting requests, is skipped.
		/// </summary>
		private MicrosoftOutlookMailCollection InternalRetrieveEmail(
			string folder, ReadType readType, out MAPIFolder retrieveFolder)
		{
			retrieveFolder = OfficeHelper.GetMAPIFolder(
				mOutlook.Session, folder);

			Microsoft.Office.Interop.Outlook.Items items;

			// Restrict builds a filtered view on the Unread property. Any ReadType other than Read
			// or Unread keeps the folder's full item list.
			switch(readType)
			{
				case ReadType.Read:
					items = retrieveFolder.Items.Restrict(@"[Unread] = false");
					break;
				case ReadType.Unread:
					items = retrieveFolder.Items.Restrict(@"[Unread] = true");
					break;
				default:
					items = retrieveFolder.Items;
					break;
			}

			// A collection returned by an earlier call is disposed here unless it is the monitored
			// one, so callers must not keep a RetrieveEmail result past their next retrieval.
			if(mCachedOutlookMailCollection != null &&
				mCachedOutlookMailCollection != mMonitoredItems)
				mCachedOutlookMailCollection.Dispose();

			mCachedOutlookMailCollection = new MicrosoftOutlookMailCollection();

			if(items != null)
			{
				foreach(object mick in items)
				{
					if(mick is Microsoft.Office.Interop.Outlook.MailItem)
					{
						// Each item is wrapped and hooked, so retrieved mail raises MailOpened,
						// MailRead and the other item events on this component.
						MicrosoftOutlookMail mail = HookMailItemEvents((Microsoft.Office.Interop.Outlook.MailItem)mick);
						mCachedOutlookMailCollection.Add(mail);
					}
				}
			}

			return mCachedOutlookMailCollection;
		}

		/// <summary>
		/// Adds a newly arrived mail to the monitored list only while monitoring is active and only
		/// when the monitored folder is the Inbox, compared case-insensitively, because new-mail
		/// events concern the Inbox.
		/// </summary>
		private void AddMonitoredItem(MicrosoftOutlookMail mail)
		{
			if(!mMonitor || mMonitoredItems == null)
				return;

			if(string.Compare(mFolder, "Inbox", true) == 0)
			{
				bool found = false;

				// Linear search by EntryID, so a mail already picked up by SetupMonitor is not
				// added a second time.
				foreach(MicrosoftOutlookMail
						itemMail in mMonitoredItems)
				{
					if(itemMail.OutlookMail.EntryID == mail.OutlookMail.EntryID)
					{
						found = true;
						break;
					}
				}

				if(!found)
					mMonitoredItems.Add(mail);
			}
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted Restrict or Find filter; for
		/// example, O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value.Replace("'", "''");
		}

		#endregion

		#region MicrosoftOfficeBase

		/// <summary>
		/// Determines whether new instance of Microsoft Outlook application can be created.
		/// </summary>
		/// <returns>True if new instance can be created; otherwise false.</returns>
		[MemberVisibility(MemberVisibilityLevel.Nested)]
		public override bool CanCreateOfficeInstance()
		{
			// Outlook can always be attached to or started, so the base class's factory check
			// always passes.
			return true;
		}
		/// <summary>
		/// Creates new instance of Microsoft Outlook application.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Nested)]
		public override void CreateOfficeInstance()
		{
			// Returns at once when already connected, so Open and CreateOfficeInstance can be
			// called repeatedly.
			if(mOutlook != null)
				return;

			// The process check below runs before ApplicationClass is created, because creating it
			// would start Outlook and hide whether Outlook was already running.
			EnsureOffice();

			//Check for Outlook instance.
			bool outlookExists = Process.GetProcessesByName("Outlook").Any();

			object missing = Type.Missing;


			// Creating ApplicationClass attaches to a running Outlook if there is one, or starts
			// one if not.
			mOutlook = new ApplicationClass();

			RaltaRix.Diagnostics.Diagnostic.TraceVerbose(TraceCategory.OFFICE,
				string.Format("CreateOfficeInstance: Logon to {0} using profile: {1}",
				OfficeInfo.OfficeName,
				mOutlook.DefaultProfileName));

			Microsoft.Office.Interop.Outlook.NameSpace ns = mOutlook.GetNamespace("MAPI");

			// Logs on with the default profile name and an empty password, and leaves the last two
			// Logon arguments missing.
			ns.Logon(mOutlook.DefaultProfileName, "",
				missing, missing);

			ns = null;

			//Determine if we created the Outlook instance.
			mCloseOutlook = !outlookExists;
			mIsRunning = true;

			// When this component started Outlook, it opens an Inbox window so the new instance
			// has a visible main window. mIsRunning was set just before this.
			if(!outlookExists)
			{
				MAPIFolder inboxFolder =
					(MAPIFolder)mOutlook.Session.GetDefaultFolder(
					OlDefaultFolders.olFolderInbox);

				inboxFolder.Display();
			}

			// Application events are attached before SetupMonitor, so new mail arriving during the
			// folder scan still reaches the handlers.
			AttachEvents();

			SetupMonitor();
		}
		/// <summary>
		/// Releases reference to Microsoft Outlook COM object.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Nested)]
		public override void ReleaseOfficeInstance()
		{
			// Returns at once when disconnected, so Close, Quit handling and repeated calls all
			// pass through here harmlessly.
			if(mOutlook == null)
				return;

			ReleaseMonitor();

			DetachEvents();

			// Only an Outlook started by CreateOfficeInstance is closed; an instance the user
			// already had open keeps running.
			if(mCloseOutlook)
				mOutlook.Quit();

			mOutlook = null;
			mCloseOutlook = false;
			mIsRunning = false;

			// Two collect-and-wait passes let the finalizers of runtime callable wrappers run,
			// including wrappers that only become unreachable after the first pass, so the COM
			// references to Outlook are dropped now.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		/// <summary>
		/// Executes any after-initialization code.
		/// </summary>
		/// <param name="sender">Sender object's responsible for initializing the component.</param>
		[MemberVisibility(MemberVisibilityLevel.Nested)]
		public override void OnInitializationComplete(object sender)
		{
			// The flag is set before the base method runs, so any work the base does after
			// initialization sees it already set.
			mCheckOutlook = true;
			base.OnInitializationComplete(sender);
		}
		/// <summary>
		/// Opens Outlook application.
		/// </summary>
		[Description("Opens Outlook application."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public void Open()
		{
			CreateOfficeInstance();
		}
		/// <summary>
		/// Closes Outlook application.
		/// </summary>
		[Description("Closes Outlook application."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public override void Close()
		{
			ReleaseOfficeInstance();
		}

		#endregion

		#region Data retrieval

		/// <summary>
		/// Checks if DateTime instance is a no date.
		/// </summary>
		/// <param name="date"><see cref="DateTime"/> to check.</param>
		/// <returns>True if no date; otherwise false.</returns>
		[Description("Checks if date is Outlook no-date type date."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool IsNoDate(DateTime date)
		{
			// Exact equality with mNoDate, so a date on that day with any non-midnight time is not
			// treated as no date.
			return date == mNoDate;
		}
		/// <summary>
		/// <br/>Retrieves e-mail and returns a
		/// <see cref="MicrosoftOutlookMailCollection"/> collection of
		/// <see cref="MicrosoftOutlookMail"/> objects.
		/// </summary>
		/// <param name="folder">
		/// \ character separated folder path.
		/// </param>
		/// <param name="readType">Specifies whether to retrieve all,
		/// read only or unread only e-mails.
		/// </param>
		[Description(
			 "Retrieves e-mail from a given folder. \\ character " +
			 "separated folder path is supported."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookMailCollection RetrieveEmail(string folder,
			ReadType readType)
		{
			// An empty string is rejected the same way as null, with ArgumentNullException.
			if(string.IsNullOrEmpty(folder))
				throw new ArgumentNullException("folder");

			MAPIFolder retrieveFolder;

			// The resolved folder is not used here. The returned collection belongs to the
			// internal cache and is disposed by the next retrieval.
			return InternalRetrieveEmail(folder, readType,
				out retrieveFolder);
		}
		/// <summary>
		/// <br/>Finds an e-mail in a given folder.
		/// </summary>
		/// <param name="folder">
		/// \ character separated folder path.
		/// </param>
		/// <param name="from">E-mail sender
		/// (must be set if 'to' and 'subject' are null).
		/// </param>
		/// <param name="to">E-mail receiver
		/// (must be set if 'from' and 'subject' are null).
		/// </param>
		/// <param name="subject">E-mail subject
		/// (must be set if 'from' and 'to' are null).
		/// </param>
		/// <param name="mail"><see cref="MicrosoftOutlookMail"/>
		/// object being returned.
		/// </param>
		/// <returns>True if e-mail's found; otherwise false.</returns>
		[Description(
			 "Finds an e-mail in a given folder. \\ character separated folder path " +
			 "is supported. Returns True if e-mail's found."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool FindEmail(string folder,
			string from, string to, string subject,
			out MicrosoftOutlookMail mail)
		{
			if(string.IsNullOrEmpty(folder))
				throw new ArgumentNullException("folder");
			// At least one criterion is required, otherwise the first mail in the folder would
			// match everything.
			if(string.IsNullOrEmpty(from) &&
				string.IsNullOrEmpty(to) &&
				string.IsNullOrEmpty(subject))
			{
				throw new ArgumentException
					("Either 'from', 'to' or 'subject' parameter must be set.");
			}

			// Resolved directly from the session, so this method needs a connected instance even
			// though it never goes through the monitor.
			MAPIFolder findFolder = OfficeHelper.GetMAPIFolder(
				mOutlook.Session, folder);

			mail = null;
			Microsoft.Office.Interop.Outlook.Items items = findFolder.Items;

			// Each filter is applied to the previous result, so giving both To and From keeps only
			// items that match both.
			if(!string.IsNullOrEmpty(to))
			{
				string filter = "[To] = '" + EscapeFilterValue(to) + "'";
				items = items.Restrict(filter);
			}

			if(!string.IsNullOrEmpty(from))
			{
				string filter = "[From] = '" + EscapeFilterValue(from) + "'";
				items = items.Restrict(filter);
			}

			// Subject is compared in code rather than filtered, using exact, case-sensitive string
			// equality.
			bool hasSubject = !string.IsNullOrEmpty(subject);

			if(items != null)
			{
				foreach(object mick in items)
				{
					if(mick != null && mick is Microsoft.Office.Interop.Outlook.MailItem)
					{
						Microsoft.Office.Interop.Outlook.MailItem outlookMail = (Microsoft.Office.Interop.Outlook.MailItem)mick;

						bool match;

						if(hasSubject)
							match = outlookMail.Subject == subject;
						else
							match = true;

						if(match)
						{
							// The first match wins. This wrapper is not passed through
							// HookMailItemEvents, so its item events do not reach this component's
							// events.
							mail = new MicrosoftOutlookMail(outlookMail, true);
							break;
						}
					}
				}
			}

			return mail != null;
		}
		/// <summary>
		/// <br/>Finds a contact.
		/// </summary>
		/// <param name="name">Contact's name
		/// (must be set if email is null).
		/// </param>
		/// <param name="email">Contact's e-mail
		/// (must be set if name is null).
		/// </param>
		/// <param name="contact"><see cref="MicrosoftOutlookContact"/>
		/// object being returned.
		/// </param>
		/// <returns>True if contact's found; otherwise false.</returns>
		[Description(
			 "Finds a contact. Returns True if contact's found."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool FindContact(string name, string email,
			out MicrosoftOutlookContact contact)
		{
			// At least one criterion is needed; when both are given, they must both match.
			if(string.IsNullOrEmpty(name) &&
				 string.IsNullOrEmpty(email))
			{
				throw new ArgumentException
					("Either 'name' or 'email' parameter must be set.");
			}

			// Always searches the default Contacts folder; contacts in other folders are never
			// found.
			MAPIFolder findFolder = (MAPIFolder)mOutlook.Session.GetDefaultFolder(
				OlDefaultFolders.olFolderContacts);

			contact = null;
			Microsoft.Office.Interop.Outlook.Items items =
				findFolder.Items;

			if(!string.IsNullOrEmpty(name))
			{
				// Matches the full name exactly as Outlook stores it in FullName.
				string filter = "[FullName] = '" + EscapeFilterValue(name) + "'";
				items = items.Restrict(filter);
			}

			if(!string.IsNullOrEmpty(email))
			{
				// Only the first e-mail address field is searched, so a contact whose address is
				// in the second or third field is missed.
				string filter = "[Email1Address] = '" + EscapeFilterValue(email) + "'";
				items = items.Restrict(filter);
			}

			if(items != null)
			{
				foreach(object mick in items)
				{
					// Returns the first contact item left after the filters, skipping distribution
					// lists and other non-contact items.
					if(mick != null && mick is Microsoft.Office.Interop.Outlook.ContactItem)
					{
						contact = new MicrosoftOutlookContact(
							(Microsoft.Office.Interop.Outlook.ContactItem)mick);
						break;
					}
				}
			}

			return contact != null;
		}
		/// <summary>
		/// <br/>Finds a task.
		/// </summary>
		/// <param name="startDate">Task's start time
		/// (must be set if subject is null).
		/// </param>
		/// <param name="subject">Task's subject
		/// (must be set if startDate is null).
		/// </param>
		/// <param name="task"><see cref="MicrosoftOutlookTask"/>
		/// object being returned.
		/// </param>
		/// <returns>True if task's found; otherwise false.</returns>
		[Description(
			 "Finds a task. Returns True if task's found."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool FindTask(DateTime startDate, string subject,
			out MicrosoftOutlookTask task)
		{
			// DateTime.MinValue means that no date was given, so default(DateTime) counts as
			// unset.
			if(startDate == DateTime.MinValue &&
			   string.IsNullOrEmpty(subject))
			{
				throw new ArgumentException
					("Either 'startDate' or 'subject' parameter must be set.");
			}

			// Searches only the default Tasks folder.
			MAPIFolder findFolder = (MAPIFolder)mOutlook.Session.GetDefaultFolder(
				OlDefaultFolders.olFolderTasks);

			task = null;
			Microsoft.Office.Interop.Outlook.Items items = findFolder.Items;

			if(!string.IsNullOrEmpty(subject))
			{
				string filter = "[Subject] = '" + EscapeFilterValue(subject) + "'";
				items = items.Restrict(filter);
			}

			// Seconds are dropped from the requested date, so 10:15:42 becomes 10:15:00.
			// Milliseconds are dropped as well, because the new DateTime is built from whole
			// fields.
			if(startDate != DateTime.MinValue)
			{
				//Remove seconds from search so a valid find is made.
				startDate = new DateTime(startDate.Year, startDate.Month,
					startDate.Day, startDate.Hour, startDate.Minute, 0);
			}

			bool hasDate = startDate != DateTime.MinValue;

			if(items != null)
			{
				foreach(object mick in items)
				{
					if(mick != null && mick is Microsoft.Office.Interop.Outlook.TaskItem)
					{
						Microsoft.Office.Interop.Outlook.TaskItem outlookTask = (Microsoft.Office.Interop.Outlook.TaskItem) mick;

						bool match;

						// The task's StartDate must equal the truncated value exactly; when no
						// date was given, the first task after the subject filter is returned.
						if(hasDate)
							match = outlookTask.StartDate == startDate;
						else
							match = true;

						if(match)
						{
							task = new MicrosoftOutlookTask(outlookTask);
							break;
						}
					}
				}
			}

			return task != null;
		}
		/// <summary>
		/// <br/>Finds an appointment.
		/// </summary>
		/// <param name="startDate">Appointment's start time
		/// (must be set if subject is null).
		/// </param>
		/// <param name="subject">Appointment's subject
		/// (must be set if startDate is null).
		/// </param>
		/// <param name="appointment">
		/// <see cref="MicrosoftOutlookAppointment"/> object being returned.
		/// </param>
		/// <returns>True if appointment's found; otherwise false.</returns>		
		[Description(
			 "Finds an appointment. Returns True if appointment's found."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool FindAppointment(DateTime startDate, string subject,
			out MicrosoftOutlookAppointment appointment)
		{
			if(startDate == DateTime.MinValue &&
				 string.IsNullOrEmpty(subject))
			{
				throw new ArgumentException
					("Either 'startDate' or 'subject' parameter must be set.");
			}

			// Searches only the default Calendar folder.
			MAPIFolder findFolder = (MAPIFolder)mOutlook.Session.GetDefaultFolder(
				OlDefaultFolders.olFolderCalendar);

			appointment = null;
			Microsoft.Office.Interop.Outlook.Items items =
				findFolder.Items;

			if(!string.IsNullOrEmpty(subject))
			{
				string filter = "[Subject] = '" + EscapeFilterValue(subject) + "'";
				items = items.Restrict(filter);
			}

			if(startDate != DateTime.MinValue)
			{
				// Formats the start with the current culture's short date and time pattern, "g",
				// which leaves out seconds, so appointments are matched to the minute in the
				// restriction.
				string filter = "[Start] = '" + startDate.ToString("g") + "'";
				items = items.Restrict(filter);
			}

			if(items != null)
			{
				foreach(object mick in items)
				{
					if(mick != null && mick is Microsoft.Office.Interop.Outlook.AppointmentItem)
					{
						appointment = new MicrosoftOutlookAppointment(
							(Microsoft.Office.Interop.Outlook.AppointmentItem)mick);
						break;
					}
				}
			}

			return appointment != null;
		}
		/// <summary>
		/// <br/>Finds a note.
		/// </summary>
		/// <param name="subject">
		/// <see cref="MicrosoftOutlookNote"/> subject.
		/// </param>
		/// <param name="note"><see cref="MicrosoftOutlookNote"/> object.</param>
		/// <returns>True if note's found; otherwise false.</returns>
		[Description(
			 "Finds a note. Returns True if note's found."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public bool FindNote(string subject,
			out MicrosoftOutlookNote note)
		{
			if(string.IsNullOrEmpty(subject))
				throw new ArgumentNullException("subject");

			// Searches only the default Notes folder.
			MAPIFolder findFolder = (MAPIFolder)mOutlook.Session.GetDefaultFolder(
				OlDefaultFolders.olFolderNotes);

			string findContent = "[Subject] = '" + EscapeFilterValue(subject) + "'";
			// Find returns the first item whose subject matches exactly, or null when there is
			// none.
			object item = findFolder.Items.Find(findContent);

			// A match that is not a NoteItem is treated the same as no match.
			if(item != null && item is Microsoft.Office.Interop.Outlook.NoteItem)
			{
				note = new MicrosoftOutlookNote(
					(Microsoft.Office.Interop.Outlook.NoteItem)item);
			}
			else
			{
				note = null;
			}

			return note != null;
		}
		/// <summary>
		/// Creates a new e-mail. Use Save() method to commit the changes.
		/// </summary>
		[Description(
			 "Creates a new e-mail. Use Save() method to commit the changes."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookMail NewEmail()
		{
			// Builds an unattached wrapper and creates its Office instance when the wrapper allows
			// it. Nothing is stored in Outlook until the caller saves it.
			MicrosoftOutlookMail newMail = new
				MicrosoftOutlookMail();

			if(newMail.CanCreateOfficeInstance())
				newMail.CreateOfficeInstance();

			return newMail;
		}
		/// <summary>
		/// Creates a new contact. Use Save() method to commit the changes.
		/// </summary>
		[Description(
			 "Creates a new contact. Use Save() method to commit the changes."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookContact NewContact()
		{
			// Same pattern as NewEmail: the contact exists only in memory until it is saved.
			MicrosoftOutlookContact newContact = new
				MicrosoftOutlookContact();

			if(newContact.CanCreateOfficeInstance())
				newContact.CreateOfficeInstance();

			return newContact;
		}
		/// <summary>
		/// Creates a new task. Use Save() method to commit the changes.
		/// </summary>
		[Description(
			 "Creates a new task. Use Save() method to commit the changes."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookTask NewTask()
		{
			// Same pattern as NewEmail: the task exists only in memory until it is saved.
			MicrosoftOutlookTask newTask = new
				MicrosoftOutlookTask();

			if(newTask.CanCreateOfficeInstance())
				newTask.CreateOfficeInstance();

			return newTask;
		}
		/// <summary>
		/// Creates a new appointment. Use Save() method to commit the changes.
		/// </summary>
		[Description(
			 "Creates a new appointment. Use Save() method to commit the changes."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookAppointment NewAppointment()
		{
			// Same pattern as NewEmail: the appointment exists only in memory until it is saved.
			MicrosoftOutlookAppointment newAppointment = new
				MicrosoftOutlookAppointment();

			if(newAppointment.CanCreateOfficeInstance())
				newAppointment.CreateOfficeInstance();

			return newAppointment;
		}
		/// <summary>
		/// Creates a new note. Use Save() method to commit the changes.
		/// </summary>
		[Description(
			 "Creates a new note. Use Save() method to commit the changes."),
		MemberVisibility(MemberVisibilityLevel.Basic)]
		public MicrosoftOutlookNote NewNote()
		{
			// Same pattern as NewEmail: the note exists only in memory until it is saved.
			MicrosoftOutlookNote newNote = new
				MicrosoftOutlookNote();

			if(newNote.CanCreateOfficeInstance())
				newNote.CreateOfficeInstance();

			return newNote;
		}

		#endregion
	}
}
