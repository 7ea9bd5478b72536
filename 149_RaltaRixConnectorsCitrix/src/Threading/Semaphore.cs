/*
 * Counting semaphore built on Monitor. mCount holds the available units, from 0 to mMaxCount, and
 * is guarded by mSyncLock; waiters block in Monitor.Wait and every release wakes them with
 * PulseAll. A second monitor, mStarvationLock, is pulsed whenever the count reaches zero, so
 * WaitForStarvation callers can wait for all units to be taken. AcquireAll gathers every unit one
 * at a time and gives back what it got if it fails.
 */
using System;
using System.Threading;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	/// Summary description for Semaphore.
	/// </summary>
	public class Semaphore
	{
		private int mCount = 0;
		private int mMaxCount;
		private readonly object mSyncLock;
		private readonly object mStarvationLock;

		/// <summary>
		/// Starts full, with all maxCount units available.
		/// </summary>
		public Semaphore(int maxCount) : this(maxCount, maxCount)
		{
		}

		public Semaphore(int initialCount, int maxCount)
		{
			if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount must be >= 0.");
			if (maxCount < 1) throw new ArgumentOutOfRangeException("maxCount must be > 1.");
			if (initialCount > maxCount) throw new ArgumentOutOfRangeException("initialCount must be <= maxCount.");

			mCount = initialCount;
			mMaxCount = maxCount;
			mSyncLock = new object();
			mStarvationLock = new object();
		}

		public int Count
		{
			get
			{
				lock (mSyncLock)
				{
					return mCount;
				}

			}
		}

		public int MaxCount
		{
			get 
			{
				return mMaxCount;
			}
		}

		public bool Acquire()
		{
			return Acquire(Timeout.Infinite);
		}

		public bool Acquire(int millisecondsTimeout)
		{
			lock (mSyncLock)
			{
				while (mCount == 0)
				{
					try
					{
						// Returns false on timeout without taking a unit.
						if (!Monitor.Wait(mSyncLock, millisecondsTimeout))
						{
							return false;
						}
					}
					catch
					{
						// Passes the wake-up on to another waiter before rethrowing. This way a
						// pulse consumed by a thread that leaves on an exception, such as an
						// interrupt, is not lost.
						Monitor.Pulse(mSyncLock);
						throw;
					}
				}
				mCount--;

				if (mCount == 0)
				{
					// Locks are always taken in the order mSyncLock, then mStarvationLock.
					lock (mStarvationLock)
					{
						Monitor.PulseAll(mStarvationLock);
					}
				}

				return true;
			}
		}

		public bool AcquireAll()
		{
			return AcquireAll(Timeout.Infinite);
		}

		public bool AcquireAll(int millisecondsTimeout)
		{
			int acquiredCount = 0;
			int quantumWait = 0;
			DateTime startTime = DateTime.Now;
			int timeout = millisecondsTimeout;
			for (int i = 0; i < mMaxCount; i++)
			{
				try
				{
					if (!Acquire(timeout))
					{
						if (acquiredCount > 0) Release(acquiredCount);
						return false;
					}
					else
					{
						// Example: with a 1000 ms timeout, if 300 ms have passed once a unit is
						// taken, the next Acquire waits at most 700 ms. When the budget is spent,
						// the timeout is clamped to 0, which succeeds only when a unit is already
						// free.
						quantumWait = (int)(DateTime.Now - startTime).TotalMilliseconds;
						timeout = millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite : millisecondsTimeout - quantumWait;
						if (timeout < 0 && millisecondsTimeout != Timeout.Infinite)
						{
							timeout = 0;
						}

						acquiredCount++;
					}
				}
				catch
				{
					if (acquiredCount > 0) Release(acquiredCount);
					throw;
				}
			}
			lock (mStarvationLock)
			{
				Monitor.PulseAll(mStarvationLock);
			}

			return true;
		}

		public void Release()
		{
			Release(1);
		}

		public void Release(int releaseCount)
		{
			if (releaseCount < 1) throw new ArgumentOutOfRangeException("releaseCount must be >= 1.");

			lock (mSyncLock)
			{
				// Throws instead of clamping. TryRelease makes the same check but returns false.
				if (mCount + releaseCount > mMaxCount) throw new ArgumentOutOfRangeException("releaseCount would cause the semaphore's count to exceed maxCount.");
				
				mCount += releaseCount;
				Monitor.PulseAll(mSyncLock);
			}
		}

		public bool TryRelease()
		{
			return TryRelease(1);
		}

		public bool TryRelease(int releaseCount)
		{
			if (releaseCount <= 0) return false;

			lock (mSyncLock)
			{
				if (mCount + releaseCount > mMaxCount) return false;
				
				mCount += releaseCount;
				Monitor.PulseAll(mSyncLock);
				return true;
			}
		}

		public void ReleaseAll()
		{
			lock (mSyncLock)
			{
				// Restores the full count whatever the current value is.
				mCount = mMaxCount;
				Monitor.PulseAll(mSyncLock);
			}
		}

		public void WaitForStarvation()
		{
			lock (mStarvationLock)
			{
				// CompareExchange with 0 and 0 only reads mCount atomically. When the count is
				// already zero the method returns at once; otherwise it waits for a single pulse.
				if (Interlocked.CompareExchange(ref mCount, 0, 0) != 0)
				{
					Monitor.Wait(mStarvationLock);
				}
			}
		}
		
	}
}
