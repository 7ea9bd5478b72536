/*
 * Wraps a remote MDI child window as a target: queries and window commands go to the
 * IVirtualMdiChild interface with this object's id, and the remote Activated, Closing and
 * Deactivated notifications are raised again as local events. Initialize must run first, to bind
 * that interface and start the focus timer; SubscribeToEvents then hooks the top parent form's
 * foreground events and caches the window text. Activation sets a focus flag and restarts the
 * timer, and deactivation clears the flag, so foreground changes of the top form are passed on
 * only while this child has focus. When focus is lost, FormLostFocus reports the milliseconds
 * since the last timer restart together with the cached text.
 */
using System;
using System.ComponentModel;
using Torrovio.Remoting;
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual.VirtualControls;
using System.Windows.Forms;
using System.Data.Common;
using RaltaRix.Extensions;
using System.Reflection;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Summary description for VirtualMDIChild.
	/// </summary>
	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualMdiChildDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualMdiChild : VirtualControl , IMdiChildTarget
	{
		/// <summary>
		/// Taken from the array passed to Initialize; every property and command calls it with
		/// mObjectId by reference.
		/// </summary>
		protected IVirtualMdiChild mVirtualMdiChild;
		/// <summary>
		/// Length of the last focus period in milliseconds. Only FireFormLostFocus sets it, and
		/// Duration returns it, so it is zero until the first focus loss.
		/// </summary>
		protected long mDuration;
		/// <summary>
		/// Environment.TickCount at the last timer restart. For example, a restart at 10000 and a
		/// focus loss at 13500 give mDuration 3500.
		/// </summary>
		protected long mGotFocusTime;

		/// <summary>
		/// Set by the Activated handler and cleared by the Deactivated and FormLostFocus handlers.
		/// The top form's foreground events are passed on only while it is true.
		/// </summary>
		private bool mHasFocus;
		/// <summary>
		/// Records that GotForeground was raised with no LostForeground after it, so that closing
		/// raises exactly one LostForeground.
		/// </summary>
		private bool mHasForeground;
		/// <summary>
		/// Filled during SubscribeToEvents and reused by FireFormLostFocus, so reporting a focus
		/// loss does not read Text again.
		/// </summary>
		private string mCachedText;

		private IFormBaseTarget mTopParentForm;

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The explicit cast throws InvalidCastException if the object found is not an
			// IVirtualMdiChild.
			mVirtualMdiChild = (IVirtualMdiChild)GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
			// Starting the timer here means a focus loss before any activation is measured from
			// initialization.
			ResetDurationTimer();
			mHasFocus = false;
		}

		public override void SubscribeToEvents()
		{
			// this gets the "best" foreground
			// window that this can find which may
			// not be the actual window hosting this
			// target -- if the app hasnt' set foreground ie via .Focus() or something
			mTopParentForm = VirtualControlContainer.GetTopParentForm() as IFormBaseTarget;

			// If the container finds no form, or the form is not an IFormBaseTarget, nothing is
			// relayed from a top form, and GotForeground and LostForeground come only from the
			// Activated and Closing handlers.
			if (mTopParentForm != null)
			{
				mTopParentForm.GotForeground += new EventHandler(TopFormGotForeground);
				mTopParentForm.LostForeground += new EventHandler(TopFormLostForeground);
			}

			// cache text
			try
			{
				// Reads Text and stores it in mCachedText.
				GetText(false);
			}
			catch (TargetInvocationException x)
			{
				// On failure the cache becomes an empty string, so later focus-loss reports carry
				// empty text rather than null. Only TargetInvocationException is caught; any other
				// exception leaves this method before base.SubscribeToEvents runs.
				mCachedText = string.Empty;
				Diagnostic.TraceError(TraceCategory.ADAPTERS, "Failed to get VirtualMdiChild Text value during target creation");
				Diagnostic.PublishException(x, null);
			}

			base.SubscribeToEvents();
		}

		protected override void Dispose(bool disposing)
		{
			// The new delegate instances compare equal to the ones added in SubscribeToEvents,
			// because delegate equality compares target and method, so these lines detach those
			// handlers.
			if (mTopParentForm != null)
			{
				mTopParentForm.GotForeground -= new EventHandler(TopFormGotForeground);
				mTopParentForm.LostForeground -= new EventHandler(TopFormLostForeground);
			}

			base.Dispose(disposing);
		}

		public override long Duration
		{
			get { return mDuration; }
		}

		public bool IsMinimized
		{
			// Each read makes a remote call; the result is not cached.
			get { return mVirtualMdiChild.IsMinimized(ref mObjectId); }
		}

		public bool IsMaximized
		{
			get { return mVirtualMdiChild.IsMaximized(ref mObjectId); }
		}

		public void Close()
		{
			mVirtualMdiChild.Close(ref mObjectId);
		}

		public void Maximize()
		{
			mVirtualMdiChild.Maximize(ref mObjectId);
		}

		public void Minimize()
		{
			mVirtualMdiChild.Minimize(ref mObjectId);
		}

		public void Restore()
		{
			mVirtualMdiChild.Restore(ref mObjectId);
		}


        public void Move(int new_top, int new_left)
        {
            mVirtualMdiChild.Move(ref mObjectId, new_top, new_left);
        }

        public void Resize(int new_width, int new_height)
        {
            mVirtualMdiChild.Resize(ref mObjectId, new_width, new_height);
        }

        public void MoveAndResize(int new_top, int new_left, int new_width, int new_height)
        {
            mVirtualMdiChild.MoveAndResize(ref mObjectId, new_top, new_left, new_width, new_height);
        }


		#region IHasHotlist

		public IFormBaseTarget GetFormBelow()
		{
			// The remote side returns an ObjectUri whose Id is 0 when there is no form below.
			ObjectUri uri = mVirtualMdiChild.GetFormBelow(ref mObjectId);

			if (uri.Id != 0)
			{
				// Copies this target's own URI and changes only the object id, so the lookup goes
				// to the same endpoint.
				IpcUri ipcUri = new IpcUri(mUri);
				ipcUri.ObjectId = uri.Id;
				return mVirtualControlContainer.ContainerHelper.GetVirtualObject(ipcUri) as IFormBaseTarget;
			}

			return null;
		}
		public IFormBaseTarget GetFormAbove()
		{
			// not supported
			return null;
		}
		/// <summary>
		/// Returns the active form only if it belongs to prototype, meaning its Control is
		/// prototype itself or one of prototype.Clones; otherwise it returns null. prototype is
		/// dereferenced whenever a form with a non-null Control that is not prototype is found.
		/// </summary>
		public IFormBaseTarget GetActiveForm(ICloneableControl prototype)
		{
			IFormBaseTarget activeForm = null;

			ObjectUri uri = mVirtualMdiChild.GetActiveForm(ref mObjectId);

			if (uri.Id != 0)
			{
				IpcUri ipcUri = new IpcUri(mUri);
				ipcUri.ObjectId = uri.Id;
				activeForm = mVirtualControlContainer.ContainerHelper.GetVirtualObject(ipcUri) as IFormBaseTarget;
			}

			// must return null is nothing is found OR
			// what we found does not belong to us
			if (activeForm != null)
			{
				// For example, a found form whose Control is neither prototype nor in its Clones
				// is discarded, and so is a found form with a null Control.
				if (activeForm.Control == null || (activeForm.Control != prototype && ! prototype.Clones.Contains(activeForm.Control)))
				{
					activeForm = null;
				}
			}

			return activeForm;
		}
		#endregion

		#region Events

		/// <summary>
		/// Keys for AddEventHandler and FireEvent. They are static and matched by identity alone,
		/// so every instance uses the same keys.
		/// </summary>
		protected static readonly object GotForegroundEvent = new object();
		protected static readonly object LostForegroundEvent = new object();
		protected static readonly object ActivatedEvent = new object();
		protected static readonly object ClosingEvent = new object();
		protected static readonly object DeactivatedEvent = new object();
		protected static readonly object FormLostFocusEvent = new object();

		public event EventHandler Activated
		{
			add
			{
				// Local handlers are always stored, but the remote event is hooked only on the
				// first add; SubscribedEvents records that the hook exists.
				AddEventHandler(ActivatedEvent, value);

				if (!SubscribedEvents.Contains(ActivatedEvent))
				{
					mVirtualMdiChild.Activated += new VirtualEventDelegate(ActivatedEventHandler);
					SubscribedEvents.Add(ActivatedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(ActivatedEvent, value);

				// The remote hook is removed only after the last local handler is gone. While the
				// container is being destroyed the remote detach is skipped, but the key is still
				// removed, so a later add hooks again.
				if (!IsEventHandlerRegister(ActivatedEvent) && SubscribedEvents.Contains(ActivatedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMdiChild.Activated -= new VirtualEventDelegate(ActivatedEventHandler);
					}

					SubscribedEvents.Remove(ActivatedEvent);
				}
			}
		}
		/// <summary>
		/// Same subscription scheme as Activated; the remote handler returns the local Cancel flag.
		/// </summary>
		public event CancelEventHandler Closing
		{
			add
			{
				AddEventHandler(ClosingEvent, value);

				if (!SubscribedEvents.Contains(ClosingEvent))
				{
					mVirtualMdiChild.Closing += new VirtualEventDelegate(ClosingEventHandler);
					SubscribedEvents.Add(ClosingEvent);
				}
			}

			remove
			{
				RemoveEventHandler(ClosingEvent, value);

				if (!IsEventHandlerRegister(ClosingEvent) && SubscribedEvents.Contains(ClosingEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMdiChild.Closing -= new VirtualEventDelegate(ClosingEventHandler);
					}

					SubscribedEvents.Remove(ClosingEvent);
				}
			}
		}

		public event EventHandler Deactivated
		{
			add
			{
				AddEventHandler(DeactivatedEvent, value);

				if (!SubscribedEvents.Contains(DeactivatedEvent))
				{
					mVirtualMdiChild.Deactivated += new VirtualEventDelegate(DeactivatedEventHandler);
					SubscribedEvents.Add(DeactivatedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(DeactivatedEvent, value);

				if (!IsEventHandlerRegister(DeactivatedEvent) && SubscribedEvents.Contains(DeactivatedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMdiChild.Deactivated -= new VirtualEventDelegate(DeactivatedEventHandler);
					}

					SubscribedEvents.Remove(DeactivatedEvent);
				}
			}
		}

		#region IWindow Events

		/// <summary>
		/// No remote subscription: ActivatedEventHandler and TopFormGotForeground raise this event
		/// directly.
		/// </summary>
		public event EventHandler GotForeground
		{
			add
			{
				AddEventHandler(GotForegroundEvent, value);
			}

			remove
			{
				RemoveEventHandler(GotForegroundEvent, value);
			}
		}

		/// <summary>
		/// Raised only from TopFormLostForeground and ClosingEventHandler.
		/// </summary>
		public event EventHandler LostForeground
		{
			add
			{
				AddEventHandler(LostForegroundEvent, value);
			}

			remove
			{
				RemoveEventHandler(LostForegroundEvent, value);
			}
		}

		private void ResetDurationTimer()
		{
			mGotFocusTime = Environment.TickCount;
		}

		/// <summary>
		/// Relays only while this child has focus, and restarts the timer, so the next duration
		/// counts from regaining foreground.
		/// </summary>
		private void TopFormGotForeground(object sender, EventArgs args)
		{
			if (mHasFocus)
			{
				mHasForeground = true;
				FireEvent(GotForegroundEvent, EventArgs.Empty);
				ResetDurationTimer();
			}
		}

		private void TopFormLostForeground(object sender, EventArgs args)
		{
			// Raises FormLostFocus as well, but leaves mHasFocus set, so a later GotForeground
			// from the top form is relayed again.
			if (mHasFocus)
			{
				mHasForeground = false;
				FireEvent(LostForegroundEvent, EventArgs.Empty);
				FireFormLostFocus();
			}
		}

		/// <summary>
		/// Returns false, which for Closing would mean not cancelled; the other handlers never ask
		/// for cancellation.
		/// </summary>
		private bool ActivatedEventHandler()
		{
			mHasFocus = true;
			ResetDurationTimer();
			FireEvent(ActivatedEvent, EventArgs.Empty);

			// When the container is already in the foreground, activation raises GotForeground at
			// once and marks the foreground as held.
			if (VirtualControlContainer.IsForeground)
			{
				mHasForeground = true;
				FireEvent(GotForegroundEvent, EventArgs.Empty);
			}

			return false;
		}

		/// <summary>
		/// Local Closing handlers can set Cancel, and that value goes back to the remote side.
		/// LostForeground is raised whenever the foreground was held, whether or not the close is
		/// cancelled.
		/// </summary>
		private bool ClosingEventHandler()
		{
			CancelEventArgs args = new CancelEventArgs();
			FireEvent(ClosingEvent, args);

			if (mHasForeground)
			{
				mHasForeground = false;
				FireEvent(LostForegroundEvent, EventArgs.Empty);
			}

			return args.Cancel;
		}

		private bool DeactivatedEventHandler()
		{
			mHasFocus = false;
			FireEvent(DeactivatedEvent, EventArgs.Empty);
			return false;
		}

		#endregion

		#region IFormBase Events

		/// <summary>
		/// Hooks a second handler onto the remote Deactivated event, so when both Deactivated and
		/// FormLostFocus have listeners, one remote deactivation runs both handlers.
		/// </summary>
		public event FormLostFocusEventHandler FormLostFocus
		{
			add
			{
				AddEventHandler(FormLostFocusEvent, value);

				if (!SubscribedEvents.Contains(FormLostFocusEvent))
				{
					mVirtualMdiChild.Deactivated += new VirtualEventDelegate(FormLostFocusEventHandler);
					SubscribedEvents.Add(FormLostFocusEvent);
				}
			}

			remove
			{
				RemoveEventHandler(FormLostFocusEvent, value);

				if (!IsEventHandlerRegister(FormLostFocusEvent) && SubscribedEvents.Contains(FormLostFocusEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMdiChild.Deactivated -= new VirtualEventDelegate(FormLostFocusEventHandler);
					}

					SubscribedEvents.Remove(FormLostFocusEvent);
				}
			}
		}

		private bool FormLostFocusEventHandler()
		{
			mHasFocus = false;
			FireFormLostFocus();
			return false;
		}

		private void FireFormLostFocus()
		{
			// Elapsed milliseconds since the last timer restart, e.g. 13500 - 10000 = 3500.
			mDuration = Environment.TickCount - mGotFocusTime;
			// Uses the cached text. The key is sent only when Control implements IMatchControl;
			// otherwise it is null.
			FireEvent(FormLostFocusEvent, new FormLostFocusEventArgs(mDuration, GetText(true), Control is IMatchControl ? ((IMatchControl)Control).Key : null));
		}

		/// <summary>
		/// With useCache false it reads Text into the cache first; with true it returns whatever
		/// was cached, possibly null if SubscribeToEvents never ran.
		/// </summary>
		private string GetText(bool useCache)
		{
			if (!useCache)
			{
				mCachedText = Text;
			}
			return mCachedText;
		}

		#endregion

		#endregion
	}
}
