using System;
using System.Collections;
using System.Drawing;

namespace RaltaRix.Adapters.Windows.Controls
{	
	/// <summary>
	/// Wraps an ArrayList of ControlRegion. The IList members cast to ControlRegion, so any other
	/// type throws InvalidCastException. Rectangle lookups compare the four edges exactly.
	/// </summary>
	public class ControlRegionList : IList, IRectangleContainer
	{
        /// <summary>
        /// Gets and sets an instance of ControlRegion in a ControlRegionList.
        /// </summary>
        internal ControlRegion this[int index]
		{
			get
			{
				return (ControlRegion)mList[index];
			}
			set
			{
				// Remove-then-insert keeps the position. With a region listed twice, RemoveAt
				// drops the first occurrence, which may sit before index.
				this.RemoveAt(index);
				Insert(index, value);
			}
		}

		/// <summary>
		/// Remove an instance of ControlRegion from a ControlRegionList.
		/// </summary>
        /// <param name="index">The index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the ArrayList.
			ControlRegion cr = this[index];
			Remove(cr);
        }

		/// <summary>
		/// Insert an instance of ControlRegion into a ControlRegionList.
		/// </summary>
		/// <param name="item">The item to insert into the collection.</param>
		internal void Insert( int index, ControlRegion item )
		{
			// Index may equal Count to append. Larger values throw.
			mList.Insert ( index, item );
		}

        /// <summary>
        /// Remove an instance of ControlRegion from a ControlRegionList.
        /// </summary>
        /// <param name="item">The item to remove from the collection.</param>
        internal void Remove(ControlRegion item)
		{
			// Removing a region that is not in the list does nothing.
			mList.Remove ( item );
		}

        /// <summary>
        /// Get the index of a ControlRegion within a ControlRegionList.
        /// </summary>
        /// <param name="item">The item to get the index for.</param>
        /// <returns>The zero-based index of the item or -1 if not found.</returns>
        internal int IndexOf(ControlRegion item)
		{
			return mList.IndexOf ( item );
		}

		/// <summary>
		/// Add an instance of ControlRegion to a ControlRegionList.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <returns>The index at which the item was added.</returns>
        public int Add(ControlRegion item)
		{
			// Duplicates are not rejected. The same region can be added twice.
			int index = mList.Add ( item );
			return index;          
        }

        public bool IsReadOnly
        {
            get { return mList.IsReadOnly; }
        }


        #region IList Members

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (ControlRegion) value;
            }
        }

        void IList.Insert(int index, object value)
        {
            Insert (index, (ControlRegion) value);
        }

        void IList.Remove(object value)
        {
            this.Remove ((ControlRegion) value);
        }

        bool IList.Contains(object value)
        {
            return this.Contains ((ControlRegion) value);
        }

        /// <summary>
        /// Clear the list.
        /// </summary>
        public void Clear()
        {
            // Clear snapshots into an array first, because calling Remove while enumerating mList
            // would invalidate the enumerator.
            ControlRegion[] regions = new ControlRegion[mList.Count];
            mList.CopyTo(regions, 0);

            foreach (ControlRegion region in regions)
                this.Remove(region);

            // The list is already empty after the loop. This also clears anything left over.
            mList.Clear ();
        }

        /// <summary>
        /// Determine if a ControlRegionList contains a particular element.
        /// </summary>
        /// <param name="item">The item to check for.</param>
        /// <returns>A bool indicating whether the element is present.</returns>
        internal bool Contains(ControlRegion item) 
        {
            return mList.Contains ( item );
        }

        int IList.IndexOf(object value)
        {
            return IndexOf ((ControlRegion) value);
        }

        int IList.Add(object value)
        {
            return Add ((ControlRegion) value);
        }


        public bool IsFixedSize
        {
            get { return mList.IsFixedSize; }
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
		{
			get
			{
				return mList.IsSynchronized;
			}
		}

        /// <summary>
        /// Gets the number items in a ControlRegionList.
        /// </summary>  
        public int Count
		{
			get
			{
				return mList.Count;
			}			
		}

        /// <param name="array">Array to copy to.</param>
        /// <param name="index">Index of where to copy.</param>		
		public void CopyTo(Array array, int index)
		{
			mList.CopyTo (array, index);
		}

        public object SyncRoot
		{
			get
			{
				return mList.SyncRoot;
			}
		}
		#endregion

		#region IEnumerable Members

        /// <summary>
        /// Enumerates the underlying ArrayList directly. Changing the list during a foreach makes
        /// the next step throw InvalidOperationException.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
		{
			return mList.GetEnumerator();
		}
		#endregion 
		
        protected ArrayList mList = new ArrayList();

		#region IRectangleContainer Members
		private ArrayList mRectangles = new ArrayList();

        public ArrayList Rectangles
		{
			get
			{
				// Rebuilt from the regions on every get, which discards any list given to the
				// setter. The same ArrayList instance is returned each time, so an earlier result
				// changes too.
				mRectangles.Clear ();
				foreach (ControlRegion r in this)
				{
					mRectangles.Add(r.Rectangle);
				}
				return mRectangles;
			}
			set
			{
				// Only holds until the next get, which clears and refills the list.
				mRectangles = value;
			}
		}

        public Rectangle SelectedRectangle
		{
			get
			{
				// The first selected region in list order wins. Returns Rectangle.Empty when none
				// is selected.
				foreach (ControlRegion r in this)
				{
					if (r.Selected == true)
					{						
						return r.Rectangle;
					}
				}
				return Rectangle.Empty;
			}
			set
			{
				foreach (ControlRegion r in this)
				{
					// Selects every region whose four edges equal value and deselects all others,
					// so setting Rectangle.Empty clears the selection unless a region is empty.
					if (value.Left == r.Rectangle.Left &&
						value.Right == r.Rectangle.Right &&
						value.Top == r.Rectangle.Top &&
						value.Bottom == r.Rectangle.Bottom)
						r.Selected = true;
					else
						r.Selected = false;					
				}
			}
		}

        public Rectangle InRectangle(Point point)
		{	
			foreach (ControlRegion r in this)
			{
                // Right and Bottom are inclusive. For Rectangle(10,10,20,20), Right is 30, and
                // point (30,15) counts as inside here. With overlaps, the first region in list
                // order wins.
                if (point.X >= r.Rectangle.Left &&
                    point.X <= r.Rectangle.Right &&
                    point.Y >= r.Rectangle.Top &&
                    point.Y <= r.Rectangle.Bottom)
                {
                    return r.Rectangle;
                }
			}
           
			return Rectangle.Empty;	
		}

        public bool IsSelected(Rectangle rect)
		{	
			foreach (ControlRegion r in this)
			{
				// True only when the edges match and that region is selected. A matching but
				// unselected region is skipped.
				if (rect.Left == r.Rectangle.Left &&
					rect.Right == r.Rectangle.Right &&
					rect.Top == r.Rectangle.Top &&
                    rect.Bottom == r.Rectangle.Bottom &&
                    r.Selected == true)
				{
					return true;
				}			
			}
			return false;	
		}

        public void DeleteRectangle(Rectangle rect)
        {
            // Find the matching rectangle
            foreach (ControlRegion region in this)
            {
                if (rect.Left == region.Rectangle.Left &&
                    rect.Right == region.Rectangle.Right &&
                    rect.Top == region.Rectangle.Top &&
                    rect.Bottom == region.Rectangle.Bottom)
                {
                    // Found one! Remove the item and exit the method.
                    this.Remove(region);
                    // The break is required: removing during foreach would make the next iteration
                    // throw. Only the first matching region is removed.
                    break;
                }
            }
        }
		#endregion
	}
}
