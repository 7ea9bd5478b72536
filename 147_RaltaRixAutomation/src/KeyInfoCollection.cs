using System;
using System.Drawing.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Collection of <see cref="KeyInfo"/>.
	/// </summary>
	public class KeyInfoCollection : RaltaRix.Collection
	{
        /// <summary>
		/// Constructor.
		/// </summary>
		public KeyInfoCollection() 
		{
		}

        /// <summary>
		/// Constructor specifying an array of <see cref="KeyInfo"/>.
		/// </summary>
        /// <param name="keyInfos">Array of KeyInfo</param>
        public KeyInfoCollection(KeyInfo[] keyInfos)
        {
            // Items are added in array order. A null array throws NullReferenceException when the
            // foreach starts.
            foreach (KeyInfo keyInfo in keyInfos)
                this.Add(keyInfo);
        }

		/// <summary>
		/// Adds a KeyInfo.
		/// </summary>
        /// <param name="keyInfo"><see cref="KeyInfo"/></param>
		public void Add(KeyInfo keyInfo)
		{
            // This method itself checks for neither null nor duplicates.
            List.Add(keyInfo);
		}

        /// <summary>
		/// Inserts a KeyInfo at specified index.
		/// </summary>
        /// <param name="index">Index</param>
        /// <param name="keyInfo">KeyInfo</param>
        public void Insert(int index, KeyInfo keyInfo)
        {
            List.Insert(index, keyInfo);
        }

		/// <summary>
		/// Removes a KeyInfo Object at specified index.
		/// </summary>
        /// <param name="index">Index</param>
		public  void Remove(int index)
		{
			List.RemoveAt(index);
		}

		/// <summary>
		/// Removes a KeyInfo object.
		/// </summary>
        /// <param name="keyInfo">KeyInfo</param>
		public void Remove(KeyInfo keyInfo)
		{
			// Removing a KeyInfo that is not in the collection does nothing. KeyInfo does not
			// override Equals, so matching is by reference, not by field values.
			if(Contains(keyInfo))
			{
				List.Remove(keyInfo);
			}
		}

		/// <summary>
		/// Gets the index of the KeyInfo object.
		/// </summary>
        /// <param name="keyInfo">KeyInfo</param>
        /// <returns>index of the element.</returns>
		public int IndexOf(KeyInfo keyInfo)
		{
			return (List.IndexOf(keyInfo));
		}

		/// <summary>
		/// Checks if the collection contains a KeyInfo.
		/// </summary>
        /// <param name="keyInfo">KeyInfo</param>
        /// <returns>true is the collection contains it else false.</returns>
		public bool Contains(KeyInfo keyInfo)
		{
			return (List.Contains(keyInfo));
		}

        /// <summary>
		/// Indexer for KeyInfoCollection.
		/// </summary>
		public KeyInfo this[int index]
		{
			get  
			{
                // An out-of-range index returns null instead of throwing, so it looks the same as
                // a null or non-KeyInfo entry. The setter has no such check.
                if (index < 0 || index >= this.List.Count)
                    return null;

                return List[index] as KeyInfo; 
            }
            set { List[index] = value; }
		}
	}
}
