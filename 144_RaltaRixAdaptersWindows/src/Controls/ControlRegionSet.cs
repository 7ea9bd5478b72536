using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows.Controls
{
	/// <summary>
	/// Holds a parent control and its regions. Clone copies the list and each region, but not the
	/// parent.
	/// </summary>
	public class ControlRegionSet : ICloneable
	{	
        
        private IControl mParent;
		private ControlRegionList mList = new ControlRegionList();

        [Description("Gets or Sets a list of control regions in a control.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ControlRegionList ControlRegionList
		{
			get
			{
				return mList;
			}
			set
			{
				// Replaces the list reference, so code holding the old list no longer sees this
				// set's changes.
				mList = value;
			}
		}
        
        [Description("Gets or Sets the parent Win32Control for this set.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IControl Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }

        
		/// <summary>
		/// Get the number of items in the set.
		/// </summary>
		[Description("Get the number of items in the set.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Count
		{
			get
			{
				return mList.Count;
			}			
		}

		/// <summary>
		/// Add a new ControlRegion to the current set.
		/// </summary>
		/// <param name="item">The ControlRegion to Add to the collection.</param> 
        [Description("Add a new ControlRegion to the current set.")]
		public void Add(ControlRegion item)
		{
			mList.Add(item);
		}

		/// <summary>
		/// Removes a ControlRegion from the current set.
		/// </summary>
		/// <param name="item">The ControlRegion to remove.</param>
		public void Remove(ControlRegion item)
		{
			mList.Remove(item);
		}

		/// <summary>
		/// Clone a ControlRegion set.
		/// </summary>
		/// <returns>A new ControlRegion set.</returns>
		public object Clone()
		{
			// MemberwiseClone alone would share mList, so a fresh list is built from region
			// clones. Each region clone is itself shallow.
			ControlRegionSet crs = (ControlRegionSet)this.MemberwiseClone ();
			crs.mList = new ControlRegionList();
            // The parent is shared with the original, not cloned.
            crs.Parent = mParent;
			foreach (ControlRegion cr in this.mList)
			{
				crs.mList.Add(cr.Clone ());
			}
			return crs;
		}
	}
}
