/*
 * Presents a tab strip living behind the broker as a target: each property read and write is
 * forwarded to an IVirtualTabStrip proxy, addressed by mObjectId, that InitializeVirtual builds
 * from mUri. InitializeVirtual must therefore run before any member that touches the proxy.
 * SelectedIndexChanged keeps one broker subscription however many local handlers exist, and
 * SetSelectedIndex with a timeout pairs the broker call with a named wait event. Replace re-points
 * mUri and mObjectId but keeps the proxy already created.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Generic;

using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;

using MyTargetType = RaltaRix.Adapters.MhTab.Targets.MhTabTarget;

namespace RaltaRix.Adapters.MhTab.Targets
{
	[Designer("RaltaRix.Adapters.MhTab.Design.MhTabDesigner,RaltaRix.Adapters.MhTab.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class MhTabTarget : VirtualControlContainer, ITabStripTarget, ISynchronousTabStripTarget
	{
		#region Instance Variables

		// Instance Variables
		protected ObjectUri mObjectId;
		/// <summary>
		/// Null until InitializeVirtual runs; every broker-backed member below dereferences it
		/// without a check.
		/// </summary>
		IVirtualTabStrip mVirtualTabStrip = null;

		/// <summary>
		/// Holds the keys of events that already have a broker-side subscription, so each one is
		/// wired to the broker at most once.
		/// </summary>
		readonly List<object> mSubscribedEvents = new List<object>();

		protected List<ITarget> mTargets = new List<ITarget>();

		#endregion

		#region Class Variables

		// Class Variables
		protected static readonly object SelectedIndexChangedEvent = new object();

		#endregion

		#region IVirtualTabStrip Implementation

		// Public for translators
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void InitializeVirtual()
		{
			// The object id is taken from mUri here and again in Replace, and it is passed by ref
			// to every broker call.
			mObjectId = new ObjectUri(mUri.ObjectId);

			mVirtualTabStrip = RaltaRixIPCProxy.CreateProxy<IVirtualTabStrip>(mUri, mContainerHelper.InvokeManager, true, false);

			// A null proxy is treated as a broker without tab-strip support and fails
			// initialization.
			if (mVirtualTabStrip == null)
				throw new Exception("IVirtualTabStrip interface not implemented by broker");
		}

		[Description("Gets a list of the tab names contained in this control.")]
		public string[] Tabs
		{
			get
			{
				return mVirtualTabStrip.GetTabs(ref mObjectId);
			}
		}

		[Description("Gets or sets the index of the currently selected tab in this control.")]
		public int SelectedIndex
		{
			get
			{
				return mVirtualTabStrip.GetSelectedIndex(ref mObjectId);
			}
			set
			{
				mVirtualTabStrip.SetSelectedIndex(ref mObjectId, value);
			}
		}
		[Description("Occurs when the SelectedIndex property is changed.")]
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				// The local handler is always stored, but the broker is hooked only for the first
				// subscriber: adding three handlers leaves exactly one broker subscription.
				AddEventHandler(SelectedIndexChangedEvent, value);

				if (!SubscribedEvents.Contains(SelectedIndexChangedEvent))
				{
					mVirtualTabStrip.SelectedIndexChanged += SelectedIndexChangedEventHandler;

					SubscribedEvents.Add(SelectedIndexChangedEvent);
				}

			}
			remove
			{
				RemoveEventHandler(SelectedIndexChangedEvent, value);

				// The broker is unhooked only when the last local handler has gone; while
				// destroying, the broker call is skipped but the bookkeeping is still cleared, so
				// a later add subscribes again.
				if (!IsEventHandlerRegister(SelectedIndexChangedEvent) && SubscribedEvents.Contains(SelectedIndexChangedEvent))
				{
					if (!IsDestroying)
						mVirtualTabStrip.SelectedIndexChanged -= SelectedIndexChangedEventHandler;

					SubscribedEvents.Remove(SelectedIndexChangedEvent);
				}
			}
		}
		/// <summary>
		/// Relays the broker notification to local handlers; false is the same value the ...ing
		/// handlers below return when nothing cancels.
		/// </summary>
		private bool SelectedIndexChangedEventHandler()
		{
			FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);
			return false;
		}
		#endregion

		// Selects the tab in the broker and waits, up to timeout milliseconds, for the broker to signal the change done.
		public void SetSelectedIndex(int tabIndex, int timeout)
		{
			EventWaitHandle ewh;
			// A new GUID gives every call its own system-wide event name, so overlapping calls
			// never share a handle.
			string eventName = Guid.NewGuid().ToString();
			// created is false when an event with this name already exists, and that case is
			// refused instead of reusing it.
			if (!GetEventWaitHandle(eventName, out ewh))
				throw new Torrovio.Exceptions.BaseApplicationException("Unable to create event for synchronous SetSelectedIndex.");
			try
			{
				// A separate synchronous proxy is created for each call, and the event name
				// travels with the request.
				RaltaRixIPCProxy.CreateProxy<IVirtualSynchronousTabStrip>(mUri, mContainerHelper.InvokeManager, true, false).SetSelectedIndex(ref mObjectId, tabIndex, eventName);
				// The WaitOne result is discarded, so a timeout returns normally with no sign of
				// whether the selection completed; -1 waits without limit.
				ewh.WaitOne(timeout, false);
			}
			finally
			{
				// Runs in finally so the handle is released even when the broker call throws.
				ewh.Close();
			}
		}

		#region IpcWaitHandle Acl Support

		/// <summary>
		/// Creates a non-signaled, manual-reset named event whose ACL grants the World SID Modify
		/// rights, so a process under any account can set it; returns whether a new event was made.
		/// </summary>
		private static bool GetEventWaitHandle(string eventName, out EventWaitHandle handle)
		{
			bool created;
			EventWaitHandleSecurity eventSecurity = new EventWaitHandleSecurity();

			eventSecurity.AddAccessRule(new EventWaitHandleAccessRule(
			  new SecurityIdentifier(WellKnownSidType.WorldSid, null),
			  EventWaitHandleRights.Modify, AccessControlType.Allow));

			handle = EventWaitHandleAcl.Create(false, EventResetMode.ManualReset, eventName, out created, eventSecurity);
			return created;
		}

		#endregion

		#region Control support
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(NativeControlName)")]
		[ReadOnly(true)]
		public string NativeControlName
		{
			[DebuggerStepThrough()]
			get
			{
				return mVirtualTabStrip.GetName(ref mObjectId);
			}
		}

		[Description("Gets the ID of the control that is assigned in its application.")]
		[DisplayName("(ID)")]
		[ReadOnly(true)]
		public string ID
		{
			[DebuggerStepThrough()]
			get
			{
				return mVirtualTabStrip.GetId(ref mObjectId);
			}
		}

		[Description("Gets the virtual class name of the control.")]
		[ReadOnly(true)]
		public string VirtualClassName
		{
			[DebuggerStepThrough()]
			get
			{
				return mVirtualTabStrip.GetVirtualClassName(ref mObjectId);
			}
		}
		#endregion

		#region Overrides
		[Browsable(true)]
		public override string Name { get { return this.NativeControlName; } }

		public override string NativeTypeName { get { return VirtualClassName; } }
		public override string ObjectId
		{
			get
			{
				// Built from the whole Uri, not from mObjectId.
				return Uri.ToString();
			}
		}
		public override void Attach(IControl control)
		{
			// The broker attaches first; if it throws, base.Attach never runs.
			mVirtualTabStrip.Attach(ref mObjectId);

			base.Attach(control);
		}
		public override void Detach()
		{
			try
			{
				// If the broker call fails, base.Detach is skipped; either failure is published
				// and swallowed, so Detach never throws.
				mVirtualTabStrip.Detach(ref mObjectId);

				base.Detach();
			}
			catch (Exception e)
			{
				Diagnostic.PublishException(e, null);
			}
		}

		/// <summary>
		/// Matches this target only while it is live, marked for idle matching and visible,
		/// searching its attached parent's controls first and otherwise the attached process's;
		/// SyncRoot serializes the check and the match.
		/// </summary>
		protected void OnMatchRequest(object sender, EventArgs e)
		{
			try
			{

				lock (SyncRoot)
				{
					if (!IsDisposed && MatchOnIdle && Visible)
					{
						ControlList list = null;

						// this is to support MhTab cases, where the encapsulating target
						// needs to be matched first
						if (Parent != null && Parent.IsAttached)
						{
							list = Parent.Control.Controls;
						}
						else if (Process.IsAttached)
						{
							list = Process.Control.Controls;
						}
						if (list != null)
						{
							// match this target.
							MatchingService.MatchTarget(this, list);
						}
					}
				}
			}
			finally
			{
				// if this target is still attached, we should have matched it and need to set
				// match on idle to false.
				if (IsAttached)
				{
					MatchOnIdle = false;
				}
			}
		}

		[Conditional("DEBUG")]
		protected void LogEvent(string eventName)
		{
		}

		[Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			// Calls to this overload are compiled only in DEBUG builds; for details {a, b} the
			// text becomes " ( a, b )".
			string nativeName = string.Empty;

			if (Control != null)
			{
				nativeName = Control.Site.Name;
			}

			string detailsText = string.Empty;

			if (details != null && details.Length > 0)
			{
				detailsText = " (";

				for (int i = 0; i < details.Length; i++)
				{
					if (i > 0)
					{
						detailsText += ",";
					}

					detailsText += " " + details[i];
				}

				detailsText += " )";
			}
		}

		#endregion

		#region Interactions

		/// <summary>
		/// Each handler in these regions re-raises one broker notification as the matching Window
		/// event.
		/// </summary>
		private bool ClickEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.ClickEvent, EventArgs.Empty);

			return false;
		}

		private bool ClickingEventHandler()
		{
			// Listeners may set Cancel, and its final value is returned to the caller as the
			// cancellation flag.
			CancelEventArgs cancel = new CancelEventArgs();

			FireEvent(RaltaRix.Adapters.Windows.Window.ClickingEvent, cancel);

			return cancel.Cancel;
		}

		private bool RightClickEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.RightClickEvent, EventArgs.Empty);

			return false;
		}

		private bool RightClickingEventHandler()
		{
			CancelEventArgs cancel = new CancelEventArgs();

			FireEvent(RaltaRix.Adapters.Windows.Window.RightClickingEvent, cancel);

			return cancel.Cancel;
		}


		private bool DoubleClickEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.DoubleClickEvent, EventArgs.Empty);

			return false;
		}

		private bool DoubleClickingEventHandler()
		{
			CancelEventArgs cancel = new CancelEventArgs();

			FireEvent(RaltaRix.Adapters.Windows.Window.DoubleClickingEvent, cancel);

			return cancel.Cancel;
		}
		#endregion

		#region Behavior Events
		private bool EnabledChangedEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.EnabledChangedEvent, EventArgs.Empty);

			return false;
		}

		private bool GotFocusEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.GotFocusEvent, EventArgs.Empty);

			return false;
		}

		private bool LostFocusEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.LostFocusEvent, EventArgs.Empty);

			return false;
		}

		private bool TextChangedEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.TextChangedEvent, EventArgs.Empty);

			return false;
		}

		private bool VisibleChangedEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.VisibleChangedEvent, EventArgs.Empty);

			return false;
		}
		private bool HiddenEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.HiddenEvent, EventArgs.Empty);

			return false;
		}
		private bool ShownEventHandler()
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.ShownEvent, EventArgs.Empty);

			return false;
		}

		/// <summary>
		/// The text received is handed to listeners inside CutCopyPasteEventArgs.
		/// </summary>
		private bool CutEventHandler(string text)
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.CutEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool CopyEventHandler(string text)
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.CopyEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool PasteEventHandler(string text)
		{
			FireEvent(RaltaRix.Adapters.Windows.Window.PasteEvent, new CutCopyPasteEventArgs(text));
			return false;
		}
		#endregion

		public virtual void Replace(IpcUri newUri)
		{
			// Only the address changes here; the existing proxy and the event subscriptions are
			// left as they are.
			mUri = newUri;
			mObjectId = new ObjectUri(newUri.ObjectId);
		}

		[Description("Gets a list of targets contained by this target.")]
		[ReadOnly(true)]
		public List<ITarget> Targets
		{
			[DebuggerStepThrough()]
			get { return mTargets; }
			[DebuggerStepThrough()]
			set { mTargets = value; }
		}

		// Use this property to retrieve the parent target.
		public override ITarget ParentTarget { get { return Parent; } }

		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}

		public override string ToString()
		{
			// Yields the runtime type name with mUri in brackets, for example "MhTabTarget["
			// followed by mUri's text and "]".
			return String.Format("{0}[{1}]", GetType().Name, mUri);
		}
	}
}
