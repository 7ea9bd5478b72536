/*
 * Tracks whether the SAP session behind a form is being updated and lets controls wait for it.
 * Attaching a SapFormTarget subscribes to its SessionUpdating, SessionUpdated and SessionReplaced
 * events. Updating sets a flag and resets a manual-reset event; updated or replaced clears the
 * flag, re-attaches or re-matches controls, and signals the event. WaitForSessionUpdated blocks on
 * that event, and DetachTarget unsubscribes and signals it so no waiter is left blocked.
 */
using RaltaRix.Adapters.SAP.Targets;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using System;
using System.Threading;

namespace RaltaRix.Adapters.SAP.Controls
{
	public class SapForm : Adapters.Controls.Form
	{
		#region Members / Events
		
		/// <summary>
		/// Guards only mSessionUpdating; the wait handle is used outside it.
		/// </summary>
		private readonly object mSessionUpdatedSyncRoot = new object();

		private bool mSessionUpdating;

		/// <summary>
		/// Starts signaled so waits return at once before any update begins; only OnSessionUpdating
		/// resets it.
		/// </summary>
		private ManualResetEvent mSessionUpdatedEvent = new ManualResetEvent(true);

		[EventName("FormUpdated")]
		protected static readonly object FormUpdatedEvent = new object();

		public event EventHandler FormUpdated
		{
			add
			{
				AddEventHandler(FormUpdatedEvent, value);
			}
			remove
			{
				RemoveEventHandler(FormUpdatedEvent, value);
			}
		}

		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);

            lock (TargetSynchronizationObject)
            {
                // Throws InvalidCastException if the target is not a SapFormTarget.
                SapFormTarget formTarget = (SapFormTarget)target;
                formTarget.SessionUpdating += new EventHandler(OnSessionUpdating);
                formTarget.SessionUpdated += new EventHandler(OnSessionUpdated);
                formTarget.SessionReplaced += new EventHandler(OnSessionReplaced);
            }
		}

		protected override void DetachTarget()
		{
            lock (TargetSynchronizationObject)
            {
                SapFormTarget target = Target as SapFormTarget;

                if (target != null)
                {
                    // Removing a newly built delegate works because delegates compare equal by
                    // target object and method.
                    target.SessionUpdating -= new EventHandler(OnSessionUpdating);
                    target.SessionUpdated -= new EventHandler(OnSessionUpdated);
                    target.SessionReplaced -= new EventHandler(OnSessionReplaced);
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.DetachTarget - Null target found. Events not unsubscribed."));
                }

                // Clearing the flag and setting the event lets any thread in WaitForSessionUpdated
                // go on once the form loses its target, instead of timing out.
                lock (mSessionUpdatedSyncRoot)
                {
                    mSessionUpdating = false;
                }

                mSessionUpdatedEvent.Set();

                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.DetachTarget - Event Set"));
            }

			base.DetachTarget();
		}

		public bool SessionUpdating
		{
			get
			{ 
				lock (mSessionUpdatedSyncRoot)
				{
					return mSessionUpdating; 
				}
			}
		}
		
		private void OnSessionUpdating(object sender, EventArgs args)
		{
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionUpdating - Acquiring Lock"));

			lock (mSessionUpdatedSyncRoot)
			{
				mSessionUpdating = true;
			}

			// Wait for sessionUpdated Event to be Set
			mSessionUpdatedEvent.Reset();			

			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionUpdating - Event Reset"));
		}

        private void OnSessionUpdated(object sender, EventArgs args)
		{
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionUpdated - Acquiring Lock"));

			// Cleared before AttachControls so zombie children detached there see SessionUpdating
			// false and detach fully rather than turning zombie again.
			lock (mSessionUpdatedSyncRoot)
			{
				mSessionUpdating = false;
			}

			if(IsCreated)
			{
				// Generating new sessionId in the same window							
				AttachControls(Target);
			}

			// Set only after children are re-matched, so waiters resume against the updated
			// controls.
			mSessionUpdatedEvent.Set();

			FireEventAsynchronously(FormUpdatedEvent, EventArgs.Empty);

			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionUpdated - Event Set"));
		}

		private void OnSessionReplaced(object sender, EventArgs args)
		{
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionReplaced - Acquiring Lock"));

			lock (mSessionUpdatedSyncRoot)
			{
				mSessionUpdating = false;
			}

			// A replaced session gets the form detached, with the flag already cleared so
			// SapControls detached along with it detach fully; the parent's children are then
			// matched again.
			if(IsCreated)
			{
				// Generating new sessionId in a window or popUp							
				Detach();
			}

			if((Parent != null) && Parent.IsCreated)
			{
				MatchingService.MatchTarget(Parent.Target, Parent.Controls);
			}		
	
			mSessionUpdatedEvent.Set();

			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.OnSessionReplaced - Event Set"));
		}

		public void WaitForSessionUpdated()
		{
			// Waits at most 10000 ms; the second argument is exitContext false.
			if (!mSessionUpdatedEvent.WaitOne(10000, false))
				throw new BaseApplicationException(String.Format("Session updated event did not fire for SapForm ({0})", this));
		}

		/// <summary>
		/// Same as SapControl.AttachControls, with a trace when a zombie child is detached.
		/// </summary>
		protected override void AttachControls(ITarget target)
		{
			var containerTarget = target as ITargetProvider;
			
			if (containerTarget != null)
			{
				foreach (IControl control in Controls)
				{
					// If it doesn't match now, but it was a sap control, 
					// we need to Detach it
					if(!MatchingService.MatchControl(control, containerTarget, false))
					{
						if (control is ISapControl sapControl)
						{
							if(sapControl.IsZombie)
							{
								Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, String.Format("SapForm.AttachControls - Zombie, Detaching"));

								control.Detach();
							}
						}
					}
				}
			}
		}

		#endregion
	}
}
