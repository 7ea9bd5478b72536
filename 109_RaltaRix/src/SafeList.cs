/*
 * Wraps a private List<T> behind IList<T> and guards its members with one ReaderWriterLock, so
 * that several readers can run together while a writer waits for exclusive access. Lock and Unlock
 * let a caller hold the writer lock across several calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RaltaRix
{
	/// <summary>
	/// Summary description for SafeList.
	/// </summary>
	public class SafeList<T> : IList<T>
	{
		#region Ctros

		public SafeList()
			: this(0)
		{
		}

		public SafeList(int capacity)
		{
			mList = new List<T>(capacity);
		}

		public SafeList(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			// Count<T>() sizes the inner list to the number of items first, so AddRange can copy
			// them without growing it.
			this.mList = new List<T>(collection.Count<T>());
			AddRange(collection);
		}
		#endregion

		#region Lock mechanism

		/// <summary>
		/// Shared by every guarded member; the -1 passed to each Acquire call means wait with no
		/// timeout, so a call blocks until the lock is granted.
		/// </summary>
		private readonly ReaderWriterLock mLock = new ReaderWriterLock();

		/// <summary>
		/// Lock and Unlock must be paired on the same thread, since ReleaseWriterLock throws
		/// ApplicationException when the calling thread does not hold the writer lock.
		/// </summary>
		public void Lock()
		{
			mLock.AcquireWriterLock(-1);
		}

		public void Unlock()
		{
			mLock.ReleaseWriterLock();
		}

		#endregion

		#region IList<T> Members

		/// <summary>
		/// Takes no lock; the constructor uses it while the list is not yet reachable from other
		/// threads.
		/// </summary>
		public void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			mList.AddRange(collection);
		}

		public int IndexOf(T item)
		{
			mLock.AcquireReaderLock(-1); //This is conceptually a read (solve potential AB/BA race with .Contains())  
			try
			{
				return mList.IndexOf(item);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public void Insert(int index, T item)
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				mList.Insert(index, item);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public void RemoveAt(int index)
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				mList.RemoveAt(index);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public T this[int index]
		{
			get
			{
				mLock.AcquireReaderLock(-1); //This is conceptually a read (solve potential AB/BA race with .Contains())  
				try
				{
					return mList[index];
				}
				finally
				{
					mLock.ReleaseReaderLock();
				}
			}
			set
			{
				mLock.AcquireWriterLock(-1);
				try
				{
					mList[index] = value;
				}
				finally
				{
					mLock.ReleaseReaderLock();
				}
			}
		}
		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				mList.Add(item);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public void Clear()
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				mList.Clear();
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public bool Contains(T item)
		{
			mLock.AcquireReaderLock(-1); //This is conceptually a read (solve potential AB/BA race with .Contains())  
			try
			{
				return mList.Contains(item);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				mList.CopyTo(array, arrayIndex);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// The value can change as soon as the reader lock is released, so a check-then-act
		/// sequence across calls needs Lock and Unlock around it.
		/// </summary>
		public int Count
		{
			get
			{
				mLock.AcquireReaderLock(-1); //This is conceptually a read (solve potential AB/BA race with .Contains())  
				try
				{
					return mList.Count;
				}
				finally
				{
					mLock.ReleaseReaderLock();
				}
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(T item)
		{
			mLock.AcquireWriterLock(-1);
			try
			{
				return mList.Remove(item);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}
		#endregion

		#region IEnumerable<T> Members

		/// <summary>
		/// The lock covers only creating the enumerator; iteration then runs on the inner list, and
		/// a List&lt;T&gt; enumerator throws InvalidOperationException if the list changes while it
		/// is in use.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				return (IEnumerator<T>) mList.GetEnumerator();
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}
		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			mLock.AcquireReaderLock(-1); //This is conceptually a read (solve potential AB/BA race with .Contains())  
			try
			{
				return (IEnumerator<T>) mList.GetEnumerator();
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region Privates

		/// <summary>
		/// Created once in a constructor and never handed out, so every access goes through the
		/// members above.
		/// </summary>
		private readonly List<T> mList;

		#endregion
	}
}
