/*
 * Stores fields in a SortedList keyed by each field's Position, so indexing, enumeration and
 * CopyTo all run in ascending position order rather than insertion order. The ICollection members
 * pass straight through to the list or its value collection.
 */
using System;
using System.Collections;

using RaltaRix.Adapters.Text.NativeClasses;


namespace RaltaRix.Adapters.Text.Utilities
{
  /// <summary>
  /// A collection of <see cref="NativeField"/>s. 
  /// </summary>
	public class FieldCollection : ICollection
	{
    /// <summary>
    /// Keys are the fields' int positions; at most one field per position can be stored.
    /// </summary>
    SortedList mList = new SortedList();
    /// <summary>
    /// Create an empty field collection.
    /// </summary>
		public FieldCollection()
		{
		}

    /// <summary>
    /// Add a field to the collection.
    /// </summary>
    /// <param name="field">The field to be added.</param>
    public void AddField(NativeField field)
    {
      // SortedList.Add throws ArgumentException when a field already occupies this position, and a
      // null field fails on reading Position.
      mList.Add(field.Position, field);
    }

    /// <summary>
    /// Get a field by its index.
    /// </summary>
    /// <param name="index">The field's index.</param>
    /// <returns>The field at the specified index.</returns>
    public NativeField GetFieldByIndex(int index)
    {
      // The index is the field's rank in position order, not its position; an index outside 0 to
      // Count - 1 throws ArgumentOutOfRangeException.
      return (NativeField)mList.GetByIndex(index);
    }

    /// <summary>
    /// Get a field by its position (key).
    /// </summary>
    /// <param name="position">The field's position.</param>
    /// <returns>The field at the specified position.</returns>
    public NativeField GetFieldByPosition(int position)
    {
      // The SortedList indexer returns null for a missing key, so an unknown position yields null
      // rather than an exception.
      return mList[position] as NativeField;
    }

    /// <summary>
    /// Removes all fields from the collection.
    /// </summary>
    public void Clear()
    {
      mList.Clear();
    }

    /// <summary>
    /// Determines if there is a field at the specified position.
    /// </summary>
    /// <param name="position">the position</param>
    /// <returns>True if a field is stored at the specified position.</returns>
    public bool ContainsFieldAtPosition(int position)
    {
      return mList.ContainsKey(position);
    }
		#region ICollection Members

		/// <summary>
		/// returns true if access to the collection is thread-safe (always false in this implementation);
		/// </summary>
		public bool IsSynchronized
		{
			get { return mList.IsSynchronized; }
		}

		/// <summary>
		/// returns the number of items contained in the collection;
		/// </summary>
		public int Count
		{
			get { return mList.Count; }
		}

		/// <summary>
		/// copies the entire collection to the passed in <see cref="System.Array"/>;
		/// </summary>
		/// <param name="array">The <see cref="System.Array"/> to copy the collection into.</param>
		/// <param name="index">The index at which to begin copying the collection into the <see cref="System.Array"/>.</param>
		
		public void CopyTo(Array array, int index)
		{
			// Copies only the fields, not key/value pairs, in position order.
			this.mList.Values.CopyTo(array, index);
		}

		/// <summary>
		/// returns the object on whose behalf synchronization is attempted;
		/// </summary>
		public object SyncRoot
		{
			get { return mList.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

    /// <summary>
    /// Gets an enumerator for the fields.
    /// </summary>
    /// <returns>An enumerator to the list of fields.</returns>
		public IEnumerator GetEnumerator()
		{
			// Yields fields in position order; adding or clearing while enumerating invalidates
			// the enumerator.
			return mList.Values.GetEnumerator();
		}

		#endregion

	}
}
