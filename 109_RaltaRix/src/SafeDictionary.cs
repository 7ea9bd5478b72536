using System.Collections.Generic;

namespace RaltaRix
{
	/// <summary>
	/// A Dictionary that returns the default Value when attempting to
	/// retrieving a Value with a non-existant Key.  This is particuarly
	/// useful for string-Keyed Dictionaries where it is safe to return
	/// null.
	/// </summary>
	/// <typeparam name="TKey">The type of the key.</typeparam>
	/// <typeparam name="TValue">The type of the value.</typeparam>
	public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		#region Constructors

		public SafeDictionary()
			: base()
		{
		}

		public SafeDictionary(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
		}

		public SafeDictionary(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}

		public SafeDictionary(int capacity)
			: base(capacity)
		{
		}

		public SafeDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
			: base(dictionary, comparer)
		{
		}

		public SafeDictionary(int capacity, IEqualityComparer<TKey> comparer)
			: base(capacity, comparer)
		{
		}

		#endregion

		#region Overload this[]

		/// <summary>
		/// Hides the base indexer. A missing key reads as default(TValue) instead of throwing. This
		/// only applies through a SafeDictionary reference, and a null key still throws from
		/// TryGetValue.
		/// </summary>
		public new TValue this[TKey key]
		{
			get
			{
				TValue value;
				if (this.TryGetValue(key, out value))
				{
					return value;
				}
				return default(TValue);
			}

			// Removes and then re-adds the entry; the stored result matches a plain assignment.
			set
			{
				// .NET 3.5 compatible version
				if (this.ContainsKey(key))
				{
					this.Remove(key);
				}
				base[key] = value;
			}
		}
		#endregion
	}
}
