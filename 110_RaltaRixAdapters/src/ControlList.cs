/*
 * An ordered list of IControl objects that keeps each member's Parent pointing at the list's
 * owner. Typed adds and inserts set Parent to the owner control, and typed removals set it back to
 * null. Add rejects duplicates and Insert moves an item that is already present. The untyped IList
 * members cast to IControl and delegate to the typed ones, except the untyped indexer, which
 * writes straight to the inner ArrayList. Equality checks come from ArrayList, so they use each
 * item's Equals.
 */
using System.Collections;

using RaltaRix.Automation;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Provides a collection of IControl objects.
	/// </summary>
	public class ControlList : IList
	{
		#region Control List Field

        /// <summary>
        /// A reference to the parent control.
        /// </summary>
        private IControl mParent;

		/// <summary>
		/// The ArrayList of IControl objects
		/// </summary>
		private ArrayList mList = new ArrayList();

		#endregion

		#region Constructors

        /// <summary>
        /// Initializes a new instance of ControlList class.
        /// </summary>
		public ControlList() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of ControlList class.
        /// </summary>
        public ControlList(IControl parent)
        {
            // May be null, in which case added controls get a null Parent.
            mParent = parent;
        }

		#endregion

		#region IList Members

		/// <summary>
        /// Gets or sets the control at the specified index.
		/// </summary>
        public IControl this[int index]
		{
			get
			{
				return ((IControl)mList[index]);
			}
			set
			{
                // The slot is replaced by removing the old control by value and inserting the new
                // one at the same index. Example: for [A, B], setting index 0 to C removes A to
                // leave [B], then inserts C to give [C, B]; A's Parent is cleared and C's Parent
                // is set. If the slot holds null, nothing is removed, so C goes in front of it and
                // the list grows by one.
                IControl oldControl = mList[index] as IControl;
                if (oldControl != value)
                {
                    if (oldControl != null)
                    {
                        mList.Remove(oldControl);
                        oldControl.Parent = null;
                    }

                    mList.Insert(index, value);
                    // value must not be null, because its Parent is set here.
                    value.Parent = mParent;
                }
			}
		}

        /// <summary>
        /// Inserts a control into the list at the given index.
        /// </summary>
        /// <param name="index">Zero-based index of where to place the control.</param>
        /// <param name="control">The control to insert.</param>
        public void Insert(int index, IControl control)
        {
            if (mList.Contains(control))
            {
                // Removing the control first shifts every later item left by one, so a target
                // after the old position moves back one. Example: with [A, B, C], Insert(3, A)
                // finds A at 0 < 3, uses index 2, removes A to give [B, C], and inserts at 2 to
                // give [B, C, A]; Parent is untouched because A already belonged to the list.
                if (mList.IndexOf(control) < index)
                {
                    index--;
                }

                mList.Remove(control);
                mList.Insert(index, control);
            }
            else
            {
                // Only controls new to the list are adopted by setting Parent.
                mList.Insert(index, control);
                control.Parent = mParent;
            }
        }

		/// <summary>
		/// Returns whether or not the list contains the object.
		/// </summary>
        /// <param name="control">The object to search for in the list.</param>
        /// <returns>True if the object is inside of the list, otherwise false.</returns>
        /// <remarks>This method essentially does a contains match comparison and not an exact match comparison.  Meaning that if their properties match, that is common enough for this method to return true.</remarks>
		public bool Contains(IControl control)
		{
			// ArrayList.Contains compares with Equals, so whether a match is by reference depends
			// on how the IControl implementation defines Equals.
			return mList.Contains(control);
		}

		/// <summary>
		/// Removes the specified object from the list.
		/// </summary>
        /// <param name="control">The object to remove from the list.</param>
        public void Remove(IControl control)
        {
            // Parent is cleared only when a matching item was found; a control not in the list
            // keeps its Parent.
            if (mList.Contains(control))
            {
                mList.Remove(control);
                control.Parent = null;
            }
        }

		/// <summary>
		/// Removes the item at the specified index from the list.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			// An index outside the list throws ArgumentOutOfRangeException from the inner
			// ArrayList. Removal is by value, so if equal items exist, the first equal one is
			// removed, and it may sit before index.
			IControl control = this[index];
			if (control != null)
			{
				Remove(control);
			}
		}

		/// <summary>
		/// Returns the zero-based index of the specified object in the list.
		/// </summary>
        /// <param name="control">The object to return the index of.</param>
        /// <returns>-1 if the control was not found, otherwise the index.</returns>
		/// <remarks>This method does not return the index based on a reference comparison, but based on a contents comparison.  See the remarks section for Contains.</remarks>
		public int IndexOf(IControl control)
		{
            return mList.IndexOf(control);
		}

		/// <summary>
		/// Adds a control to the end of the list.
		/// </summary>
        /// <param name="control">The object to add to the collection.</param>
        ///<returns>The index of the control.</returns>
        public int Add(IControl control)
        {
            // A control already present is not added again; its existing index is returned and its
            // Parent is left as it is. Example: adding B to [A, B] returns 1.
            if (!mList.Contains(control))
            {
                int retVal = mList.Add(control);
                control.Parent = mParent;

                return retVal;
            }
            else
            {
                return mList.IndexOf(control);
            }
        }

        /// <summary>
        /// Adds a list of controls to the end of the list.
        /// </summary>
        /// <param name="controlList"></param>
        public void AddRange(IList controlList)
        {
            // Every element is cast to IControl, so a foreign object throws InvalidCastException
            // partway through and leaves the earlier elements added.
            foreach (IControl control in controlList)
            {
                Add(control);
            }
        }

		/// <summary>
		/// Returns whether or not the list is read only.
		/// </summary>
        /// <value></value>
        /// <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public bool IsReadOnly
		{
			get
			{
				return mList.IsReadOnly;
			}
		}

		object IList.this[int index]
		{
			get
			{
                return mList[index];
			}
			set
			{
                // Skips the typed setter: the value is stored with no IControl check, and Parent
                // is not touched on the old or the new item.
                mList[index] = value;
			}
		}

		void IList.Insert(int index, object value)
		{
			// Each untyped member casts to IControl, so a non-IControl argument throws
			// InvalidCastException; null passes the cast.
			Insert(index, (IControl)value);
		}

		void IList.Remove(object value)
		{
			Remove((IControl)value);
		}

		bool IList.Contains(object value)
		{
			return Contains((IControl)value);
		}

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
		{
			// Removed controls keep their Parent.
			mList.Clear();
		}

		int IList.IndexOf(object value)
		{
			return IndexOf((IControl)value);
		}

		int IList.Add(object value)
		{
			return Add((IControl)value);
		}

		#endregion

        /// <summary>
        /// Returns whether or not the list is a fixed size.
        /// </summary>
        /// <value></value>
        /// <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public bool IsFixedSize
		{
			get
			{
				return mList.IsFixedSize;
			}
		}

        /// <summary>
        /// Gets a value indicating whether access to the IList is synchronized (thread safe).
        /// </summary>
        /// <value></value>
        /// <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public bool IsSynchronized
		{
			get
			{
				return mList.IsSynchronized;
			}
		}

        /// <summary>
        /// The number of elements contained in the list.
        /// </summary>
        /// <value></value>
        ///  <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public int Count
		{
			get
			{
				return mList.Count;
			}
		}

        /// <summary>
        /// Copies the elements of the ICollection to an Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from ICollection. The Array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        ///  <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public void CopyTo(System.Array array, int index)
		{
			mList.CopyTo(array, index);
		}

        /// <summary>
        /// Creates a controls array from the collection.
        /// </summary>
        /// <returns>An array of the controls within the collection.</returns>
        public IControl[] ToArray()
        {
            // Copying into an IControl array throws if an item stored through the untyped indexer
            // is not an IControl.
            IControl[] array = new IControl[this.Count];
            this.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the list.
        /// </summary>
        /// <value></value>
        ///  <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public object SyncRoot
		{
			get
			{
				// Callers can lock this object to make a sequence of calls atomic; the list itself
				// takes no locks.
				return mList.SyncRoot;
			}
		}

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that can be used to iterate over all items in the collection.
		/// </summary>
		/// <returns>IEnumerator</returns>
        ///  <remarks>Returns the value from the list's inner ArrayList.</remarks>
		public IEnumerator GetEnumerator()
		{
			// The ArrayList enumerator throws InvalidOperationException if the list is changed
			// during enumeration.
			return mList.GetEnumerator();
		}

		#endregion
	}
}
