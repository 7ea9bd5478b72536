/*
 * Extends List<T> so that string lists can be searched without regard to case. Both searches fall
 * back to the base List<T> behaviour for non-string element types and for null items. Otherwise
 * they scan the elements in order with a StringComparer.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix
{
	/// <summary>
	/// Summary description for ListEx.
	/// </summary>
	public class ListEx<T> : List<T>
	{
		public ListEx() : base()
        {
        }

        public ListEx(IEnumerable<T> collection) : base(collection)
        {
        }

        public ListEx(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Hides List&lt;T&gt;.Contains rather than overriding it, so a call through a
        /// List&lt;T&gt; or ICollection&lt;T&gt; reference uses the case-sensitive base version.
        /// For example, for {"Abc"}, Contains("abc") is true here.
        /// </summary>
        public new bool Contains(T item)
		{
			if (item == null || typeof (T) != typeof (string))
				return base.Contains(item);

			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			int len = Count;
			for (int i = 0; i < len; i++)
				if (comparer.Equals(this[i], item))
					return true;
			return false;
		}

		public int IndexOf(T item, StringComparison comparisonType)
		{
			if (item == null || typeof(T) != typeof(string))
				return base.IndexOf(item);

			StringComparer comparer;
			switch (comparisonType)
			{
				case StringComparison.CurrentCulture:
					comparer = StringComparer.CurrentCulture; break;
				case StringComparison.CurrentCultureIgnoreCase:
					comparer = StringComparer.CurrentCultureIgnoreCase; break;
				case StringComparison.InvariantCulture:
					comparer = StringComparer.InvariantCulture; break;
				case StringComparison.InvariantCultureIgnoreCase:
					comparer = StringComparer.InvariantCultureIgnoreCase; break;
				case StringComparison.Ordinal:
					comparer = StringComparer.Ordinal; break;
				case StringComparison.OrdinalIgnoreCase:
					comparer = StringComparer.OrdinalIgnoreCase; break;
				// A StringComparison value outside the six named ones gets the base IndexOf, which
				// uses default equality, so case counts.
				default:
					return base.IndexOf(item);
			}

			int len = Count;
			for (int i = 0; i < len; i++)
				if (comparer.Equals(this[i], item))
					return i;
			return -1;
		}
	}
}
