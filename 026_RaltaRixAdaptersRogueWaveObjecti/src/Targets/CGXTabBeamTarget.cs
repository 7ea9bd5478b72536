/*
 * Exposes a tab strip in another process as a target whose properties and events are forwarded
 * through an IPC proxy. InitializeVirtual must run once the target has its URI. It sets the object
 * id and proxy that every property getter, Attach and Detach use, so those members cannot work
 * before it. SelectedIndexChanged hooks the remote event only for the first local handler and
 * unhooks it when the last one goes, tracking this in the subscribed-events list. Replace changes
 * only the URI and object id. The private handlers turn remote callbacks into local events,
 * returning a cancel flag where the event can be cancelled.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;

using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.RogueWave.ObjectiveGrid.Targets
{
	/// <summary>
	/// The designer is found from these assembly-qualified type names, so they must match the
	/// designer's actual type and assembly.
	/// </summary>
	[Designer("RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design.CGXTabBeamDesigner,RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design", 
		"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class CGXTabBeamTarget : VirtualControlContainer, ITabStripTarget
	{
		/// <summary>
		/// Key for this event both in the base handler store and in mSubscribedEvents; being
		/// static, every instance uses the same key.
		/// </summary>
		protected static readonly object SelectedIndexChangedEvent = new object();
		/// <summary>
		/// Passed by ref to every proxy call; set in InitializeVirtual and again in Replace.
		/// </summary>
		protected RaltaRix.Virtual.Interfaces.ObjectUri		 mObjectId;
		/// <summary>
		/// Holds the keys of events whose remote subscription is active, so each remote event is
		/// hooked at most once per target.
		/// </summary>
		readonly List<object>	mSubscribedEvents = new List<object>();
		private RaltaRix.Virtual.Interfaces.IVirtualTabStrip mVirtualTabStrip;
		
		protected List<ITarget>	mTargets = new List<ITarget>();	// Objects this object contains

		#region Members for ITarget Implementation

		/// <summary>
		/// Special Initialization for the Target to accommodate the virtual flow.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(RaltaRix.TypeManagement.MemberVisibilityLevel.Global)]
		public void InitializeVirtual()
		{
			// Object id taken from the URI; it has to exist before any proxy call because all of
			// them pass it.
			mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
			mVirtualTabStrip = RaltaRixIPCProxy.CreateProxy<RaltaRix.Virtual.Interfaces.IVirtualTabStrip>
				(mUri, mContainerHelper.InvokeManager, true, false);
			// Throwing here means a target that got through InitializeVirtual always holds a
			// proxy.
			if (mVirtualTabStrip == null) 
				throw new Exception("IVirtualTabStripEx interface not implemented by broker");
		}

		[Description("Gets a list of the tab names contained in this control.")]
		public string[] Tabs
		{
			get 
			{
				// Every read is a remote call; nothing is cached.
				return mVirtualTabStrip.GetTabs(ref mObjectId);
			}
		}
		/// <summary>
		/// Gets or sets the index of the currently selected tab in the control.
		/// </summary>
		[Description("Gets or sets the index of the currently selected tab in this control.")]
		public int SelectedIndex
		{
			get 
			{
				return mVirtualTabStrip.GetSelectedIndex(ref mObjectId);
			}
			set 
			{
				// The value goes to the remote object with no range check on this side.
				mVirtualTabStrip.SetSelectedIndex(ref mObjectId, value);
			}
		}


		/// <summary>
		/// Occurs when the selected tab changes.
		/// </summary>
		[Description("Occurs when the SelectedIndex property is changed.")]
		public event EventHandler SelectedIndexChanged
		{
			add 
			{
				// Every local handler is stored, but the remote hook is added only once: adding
				// two handlers gives one remote subscription and one key in SubscribedEvents.
				AddEventHandler(SelectedIndexChangedEvent, value);
				if (!SubscribedEvents.Contains(SelectedIndexChangedEvent)) 
				{
					mVirtualTabStrip.SelectedIndexChanged += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(SelectedIndexChangedEventHandler);
					SubscribedEvents.Add(SelectedIndexChangedEvent);
				}
			}
			remove 
			{
				RemoveEventHandler(SelectedIndexChangedEvent, value);
				// The remote hook is removed only after the last local handler has gone, which is
				// when the Events entry reads null.
				if (SubscribedEvents.Contains(SelectedIndexChangedEvent) && Events[SelectedIndexChangedEvent] == null) 
				{
					// While the target is being destroyed the remote call is skipped, yet the key
					// is still removed, so a later add would subscribe again.
					if (!IsDestroying) 
					{
						// A new delegate over the same method and instance is equal to the one
						// added, so this removes that earlier subscription.
						mVirtualTabStrip.SelectedIndexChanged -= new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(SelectedIndexChangedEventHandler);
					}
					SubscribedEvents.Remove(SelectedIndexChangedEvent);
				}
			}
		}


		/// <summary>
		/// Returns false to the remote caller; the cancelable handlers below instead return the
		/// Cancel flag.
		/// </summary>
		private bool SelectedIndexChangedEventHandler()
		{
			FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);
			return false;
		}

		/// <summary>
		/// Creates or opens a named manual-reset event, initially unsignaled, whose ACL grants
		/// Modify to the world SID; the result is true only when this call created it.
		/// </summary>
		private static bool GetEventWaitHandle(string eventName, out System.Threading.EventWaitHandle handle)
		{
			bool createdNew;
			var eventwhs = new System.Security.AccessControl.EventWaitHandleSecurity();
			eventwhs.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.EventWaitHandleRights.Modify, System.Security.AccessControl.AccessControlType.Allow));

			handle = System.Threading.EventWaitHandleAcl.Create(false, System.Threading.EventResetMode.ManualReset, eventName, out createdNew, eventwhs);
            return createdNew;
		}
		#endregion

		#region Target Overrides

		/// <summary>
		/// Gets the current name of the control in the application from the proxied MomObject.
		/// </summary>
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(NativeControlName)")]
		[ReadOnly(true)]
		public string NativeControlName
		{ 
			[DebuggerStepThrough]
			get 
			{ 
				// Name reads through this property, so it too is a remote call each time.
				return mVirtualTabStrip.GetName(ref mObjectId);

			}
		}

		/// <summary>
		/// Gets the current name of the UI element in the application from the proxied MomObject.
		/// </summary>
		[Description("Gets the ID of the control that is assigned in its application.")]
		[DisplayName("(ID)")]
		[ReadOnly(true)]
		public string ID
		{ 
			[DebuggerStepThrough]
			get 
			{ 
				return mVirtualTabStrip.GetId(ref mObjectId);
			}
		}

		/// <summary>
		/// Gets the class name from the proxied MomObject.
		/// </summary>
		[Description("Gets the virtual class name of the control.")]
		[ReadOnly(true)]
		public string VirtualClassName
		{
			[DebuggerStepThrough]
			get 
			{ 
				return mVirtualTabStrip.GetVirtualClassName(ref mObjectId);
			}
		}
		/// <summary>
		/// Returns the native name of the object as the "general purpose" Name property
		/// </summary>
		[Browsable(true)]
		public override string Name
		{
			get
			{
				return this.NativeControlName;
			}
		}
		/// <summary>
		/// Gets the class of the underlying/translated type.
		/// </summary>
		public override string NativeTypeName
		{
			get
			{
				return this.VirtualClassName;
			}
		}
		/// <summary>
		/// Gets the RaltaRix.Virtual Object Id (MomObject id) as a string
		/// </summary>
		public override string ObjectId
		{
			get
			{
				// Uses the whole URI text, not only the object id part.
				return this.Uri.ToString();
			}
		}

		public override void Attach(IControl control) 
		{

			// The remote attach comes first; if it throws, base.Attach is never reached.
			mVirtualTabStrip.Attach(ref mObjectId);
			base.Attach(control);
		}

		/// <summary>
		/// Detaches from the virtual object referenced in the target.
		/// </summary>
		public override void Detach() 
		{
			// Any exception, from the proxy or from base.Detach, is published and swallowed, so
			// Detach never throws; a failed remote detach also skips base.Detach.
			try 
			{
				// call the parent object's detach routine
				mVirtualTabStrip.Detach(ref mObjectId);
				base.Detach();


			} 
			catch (Exception e) 
			{
				Diagnostic.PublishException(e, null);
			}
		}

		/// <summary>
		/// Run the match service against this Window if the MatchOnIdle Flag is set.
		/// Note, match is done only if the handler is able to obtain a lock.
		/// </summary>
		protected void OnMatchRequest(object sender, EventArgs e) 
		{
			try 
			{
				// Holding SyncRoot keeps matching from overlapping with other code that locks the
				// same object.
				lock(SyncRoot) 
				{
					if (!IsDisposed)
					{
						if(base.MatchOnIdle && Visible) 
						{
							ControlList controls = null;
							// Controls come from the attached parent if there is one, otherwise
							// from the attached process; with neither attached no match runs.
							if (Parent != null && Parent.IsAttached) 
							{
								controls = Parent.Control.Controls;
							}
							else if (Process.IsAttached) 
							{
								controls = Process.Control.Controls;
							}
							if (controls != null) 
							{
								MatchingService.MatchTarget(this, controls);
							}
						}
					}
				}
			}
			finally 
			{
				// Runs even after an exception, but clears MatchOnIdle only if the target ended up
				// attached, so an unattached target keeps asking for a match.
				if (IsAttached) 
				{
					MatchOnIdle = false;
				}
			}
		}

		/// <summary>
		/// Used to log events received by the target from the underlying object.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void LogEvent(string eventName)
		{
			// Both overloads are marked Conditional("DEBUG"), so calls to them are dropped from
			// non-DEBUG builds.
			LogEvent(eventName, null);
		}

		/// <summary>
		/// Used to log events received by the target from the underlying object, including
		/// details passed to the event handler
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			string controlname = string.Empty;
			if (Control != null)
			{
				controlname = Control.Site.Name;
			}

			string eventinfo = string.Empty;
			if (details != null && details.Length > 0)
			{
				// Example: details {1, null, "x"} builds " ( 1, , x )", a null entry adding an
				// empty item.
				eventinfo = " (";
				for (int i = 0; i < details.Length; i++)
				{
					if (i > 0)
					{
						eventinfo += ",";
					}
					eventinfo += " " + (details[i] == null ? string.Empty : details[i].ToString());
				}
				eventinfo += " )";
			}
		}

		/// <summary>
		/// These handlers share one shape: raise the matching base event locally and return false,
		/// meaning nothing was cancelled.
		/// </summary>
		private bool ClickEventHandler()
		{
			FireEvent(ClickEvent, EventArgs.Empty);
			return false;
		}

		private bool ClickingEventHandler()
		{
			// A local handler can set Cancel to true, and that flag is returned to the remote
			// caller.
			CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			
			FireEvent(ClickingEvent, e);
			
			return e.Cancel;
		}

        private bool RightClickEventHandler()
		{
			FireEvent(RightClickEvent, EventArgs.Empty);
			return false;
		}

        private bool RightClickingEventHandler()
        {
			CancelEventArgs e = new System.ComponentModel.CancelEventArgs();

            FireEvent(RightClickingEvent, e);

			return e.Cancel;
        }

        private bool DoubleClickEventHandler()
		{
			FireEvent(DoubleClickEvent, EventArgs.Empty);
			return false;
		}

		private bool DoubleClickingEventHandler()
		{
			CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			
			FireEvent(DoubleClickingEvent, e);

			return e.Cancel;
		}

		private bool EnabledChangedEventHandler()
        {
            FireEvent(EnabledChangedEvent, EventArgs.Empty);
            return false;
        }

		private bool GotFocusEventHandler()
		{
			FireEvent(GotFocusEvent, EventArgs.Empty);
			return false;
		}

		private bool LostFocusEventHandler()
		{
			FireEvent(LostFocusEvent, EventArgs.Empty);
			return false;
		}

		private bool TextChangedEventHandler()
		{
			FireEvent(TextChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool VisibleChangedEventHandler()
		{
			FireEvent(VisibleChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool HiddenEventHandler()
		{
			FireEvent(HiddenEvent, EventArgs.Empty);
			return false;
		}

		private bool ShownEventHandler()
		{
			FireEvent(ShownEvent, EventArgs.Empty);
			return false;
		}

		/// <summary>
		/// Cut, copy and paste pass the text on to local handlers in CutCopyPasteEventArgs.
		/// </summary>
		private bool CutEventHandler(string text)
		{
			FireEvent(CutEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool CopyEventHandler(string text)
		{
			FireEvent(CopyEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		private bool PasteEventHandler(string text)
		{
			FireEvent(PasteEvent, new CutCopyPasteEventArgs(text));
			return false;
		}

		/// <summary>
		/// Repoints the underlying proxy - required for MDI target replacement.
		/// </summary>
		public virtual void Replace(IpcUri newUri)
		{
			// The existing proxy is kept; only the URI and the object id it will pass change.
			mUri = newUri;
			mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(newUri.ObjectId);
		}

		#endregion Target Overrides

		/// <summary>
		/// Gets a list of targets contained by this target.
		/// </summary>
		[Description("Gets a list of targets contained by this target.")]
		[ReadOnly(true)] 
		public List<ITarget> Targets 
		{ 
			[DebuggerStepThrough] get { return mTargets; } 
			// The setter swaps the list reference, so code still holding the old list no longer
			// sees this target's contents.
			[DebuggerStepThrough] set { mTargets = value; }
		}

		/// <summary>
		/// Override that gets the parent target of this (this is a child of another
		/// object). 
		/// </summary>
		public override ITarget ParentTarget 
		{
			// The parent target is the Parent container itself.
			get { return this.Parent; }
		}

		protected List<object> SubscribedEvents
		{
			get 
			{
				return mSubscribedEvents;
			}
		}

		public override string ToString()
		{
			// Gives the type name followed by the URI in brackets, for example
			// CGXTabBeamTarget[uri text].
			return string.Format("{0}[{1}]", this.GetType().Name, mUri);
		}
	}

}
