using System.Collections.Generic;

namespace Torrovio.Brokers.Platform.DotNet
{
	#region class ObjectRefInfo ---------//

	/// <summary>
	/// Holds info for an object referenced in .Net.
	/// </summary>
	public class ObjectRefInfo
	{
		#region Constructors and Destructors --------//

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="objectId">Unique Id of the object.</param>
		public ObjectRefInfo(ulong objectId)
		{
			// The id is fixed for the lifetime of this instance. Reference counts are kept
			// separately for each referencing virtual control.
			ObjectId = objectId;
		}

		#endregion

		#region Properties...

		/// <summary>
		/// Gets the unique Id of the tracked object.
		/// </summary>
		public ulong ObjectId { get; }

		/// <summary>
		/// Gets a value indicating whether or not the tracked object is referenced.
		/// </summary>
		public bool IsReferenced
		{
			get
			{
				// Entries are removed when their count reaches zero, so any entry left means some
				// control still holds a reference.
				lock (mRefCountFromControlId)
				{
					return mRefCountFromControlId.Count > 0;
				}
			}
		}

		#endregion

		#region Public...

		/// <summary>
		/// Adds a reference to the tracked object.
		/// </summary>
		/// <param name="virtualControlId">The id of the virtual control referencing this object.</param>
		/// <returns>The reference count of this object from the specified control.</returns>
		public ulong AddReference(ulong virtualControlId)
		{
			ulong referenceCount;
			lock (mRefCountFromControlId)
			{
				// The first add from a control creates its count at 1, and each further add
				// increments it: three adds give 3.
				if (mRefCountFromControlId.TryGetValue(virtualControlId, out referenceCount))
				{
					// Update refcount for this control
					referenceCount++;
					mRefCountFromControlId[virtualControlId] = referenceCount;
				}
				else
				{
					// Create refcount for this control
					referenceCount = 1;
					mRefCountFromControlId.Add(virtualControlId, referenceCount);
				}
			}
			return referenceCount;
		}

		/// <summary>
		/// Removes a reference to the tracked object.
		/// </summary>
		/// <param name="virtualControlId">The id of a virtual control referencing this object.</param>
		/// <returns>The reference count of this object from the specified control.</returns>
		public ulong RemoveReference(ulong virtualControlId)
		{
			ulong referenceCount;
			lock (mRefCountFromControlId)
			{
				// A count of 1 removes the entry instead of storing 0, which keeps IsReferenced
				// accurate. An unknown control changes nothing and returns 0.
				if (mRefCountFromControlId.TryGetValue(virtualControlId, out referenceCount))
				{
					// We have an entry for this control
					if (referenceCount > 1)
					{
						// Update refcount for this control
						referenceCount--;
						mRefCountFromControlId[virtualControlId] = referenceCount;
					}
					else
					{
						// Free refcount for this control
						referenceCount = 0;
						mRefCountFromControlId.Remove(virtualControlId);
					}
				}
				else
				{
					// We don't have an entry for this control. Ignore the RemoveReference and return 0.
				}
			}
			return referenceCount;
		}

		/// <summary>
		/// Gets a reference count from the tracked object.
		/// </summary>
		/// <param name="virtualControlId">The id of a virtual control referencing this object.</param>
		/// <returns>The reference count of this object from the specified control.</returns>
		public ulong GetReferenceCount(ulong virtualControlId)
		{
			lock (mRefCountFromControlId)
			{
				ulong referenceCount;
				return mRefCountFromControlId.TryGetValue(virtualControlId, out referenceCount) ? referenceCount : 0;
			}
		}

		/// <summary>
		/// Frees all references from a virtual control to this tracked object.
		/// </summary>
		/// <param name="virtualControlId">The id of a virtual control referencing this object.</param>
		public void FreeAllReferences(ulong virtualControlId)
		{
			lock (mRefCountFromControlId)
			{
				// This drops the control's count whatever its value, and does nothing if the
				// control has no entry.
				mRefCountFromControlId.Remove(virtualControlId);
			}
		}

		#endregion

		#region Fields ------------------------//

		private readonly Dictionary<ulong, ulong> mRefCountFromControlId = new Dictionary<ulong, ulong>();

		#endregion
	}

	#endregion

	internal class ControlHwndMap : IControlHwndMap
	{
		#region IControlHwndMap Members

		public void AddOrUpdate(ulong controlId, System.IntPtr hwnd)
		{
			// Assigning through the indexer replaces any handle already stored for the control.
			lock (mLock) { mControlHwndMap[controlId] = hwnd; }
		}

		public bool Contains(ulong controlId)
		{
			lock (mLock) { return mControlHwndMap.ContainsKey(controlId); }
		}

		public System.IntPtr GetHwnd(ulong controlId)
		{
			lock (mLock)
			{
				// Contains takes mLock again on the same thread. Monitor locks are reentrant, so
				// this does not deadlock.
				if (Contains(controlId))
					return mControlHwndMap[controlId];
				// An unknown control yields a zero handle instead of throwing.
				return new System.IntPtr(0);
			}
		}

		public bool Remove(ulong controlId)
		{
			lock (mLock)
			{
				if (Contains(controlId))
					return mControlHwndMap.Remove(controlId);
				return false;
			}
		}

		private object mLock = new object();
		private Dictionary<ulong, System.IntPtr> mControlHwndMap = new Dictionary<ulong, System.IntPtr>();
		#endregion
	}
}
