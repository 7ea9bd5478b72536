/*
 * Raises the Fired event for an owning component. Handlers receive a fresh args object with a
 * cloned key container and the given args as its inner args. When a tracker is present, the new
 * args is registered with it only while the handlers run. The wait handle is signalled after every
 * Fire call, whether or not any handler is attached.
 */
using System.Threading;
using System.ComponentModel;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Will trigger a common event.
	/// </summary>
	public class EventTrigger
	{
		// The component that will fire the event.
		private IComponent mOwner;
		IExecutionTracker mExecutionTracker;
		AutoResetEvent mWaitHandle = new AutoResetEvent(false);

		public event ExecutionEventHandler Fired;

		public EventTrigger(IComponent owner)
		{
			mOwner = owner;
			// The tracker is fetched only outside design mode. In the designer it stays null, so
			// Fire skips registration and the optional registerArgsEvent signal.
			if (!owner.Site.DesignMode)
			{
				mExecutionTracker = owner.Site.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
			}
		}

		public AutoResetEvent WaitHandle
		{
			get
			{
				return mWaitHandle;
			}
		}

		public void Fire(ExecutionEventArgs args)
		{
			Fire(args, (AutoResetEvent)null);
		}

		public void Fire(ExecutionEventArgs args, AutoResetEvent registerArgsEvent)
		{
			if (Fired != null)
			{
                var newArgs = new ExecutionEventArgs(args.KeyContainer.Clone(), args.LocalStack, args);

                if (mExecutionTracker != null)
				{
					mExecutionTracker.RegisterArgs(newArgs);

                    if (registerArgsEvent != null)
                    {
                        registerArgsEvent.Set();
                    }
                }

				try
				{
					Fired(mOwner, newArgs);
				}
				finally
				{
					if (mExecutionTracker != null)
					{
						mExecutionTracker.UnregisterArgs(newArgs);
					}
				}
			}

			mWaitHandle.Set();
		}
	}
}
