/*
 * Declares a class-level attribute that carries a ConnectionBlockColor for a block, and a
 * read-only collection of reflection MemberInfo entries. The collection is filled from the
 * constructor array, yet Add and Remove can still change it; lookups by index, by reference or by
 * case-insensitive name all read the same inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Used to identify the color of the block on the block diagram.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ConnectionBlockColorAttribute : Attribute
	{
		public ConnectionBlockColorAttribute(ConnectionBlockColor colorType)
		{
			ColorType = colorType;
		}

		public ConnectionBlockColor ColorType { get; private set; }
	}

	/// <summary>
	/// A collection specifying active properties to be shown.
	/// </summary>
	public class ConnectionInfoCollection : ReadOnlyCollectionBase
	{
		/// <summary>
		/// A null array leaves the collection empty instead of throwing.
		/// </summary>
		public ConnectionInfoCollection(System.Reflection.MemberInfo[] connectionInfos)
		{
			if (connectionInfos != null)
				this.InnerList.AddRange(connectionInfos);
		}

		public void CopyTo(System.Reflection.MemberInfo[] array, int index)
		{
			InnerList.CopyTo(array, index);
		}

        public virtual System.Reflection.MemberInfo this[int index]
        {
            get { return InnerList[index] as System.Reflection.MemberInfo; }
        }

        /// <summary>
        /// Returns the first member whose name matches ignoring case under the invariant culture,
        /// so "value" finds a member named "Value"; a null name, null entries or no match give
        /// null.
        /// </summary>
        public virtual System.Reflection.MemberInfo this[string name]
        {
            get
            {
                if (name != null)
                {
                    System.Collections.IList l = InnerList;

                    foreach (System.Reflection.MemberInfo mi in l)
                    {
                        if (mi != null && String.Compare(mi.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            return mi;
                    }
                }
                return null;
            }
        }

        public int IndexOf(System.Reflection.MemberInfo value)
        {
            return InnerList.IndexOf(value);
        }

        public bool Contains(System.Reflection.MemberInfo value)
        {
            return InnerList.Contains(value);
        }

		public void Add(System.Reflection.MemberInfo value)
		{
			InnerList.Add(value);
		}

		public void Remove(System.Reflection.MemberInfo value)
		{
			InnerList.Remove(value);
		}
    }
}
