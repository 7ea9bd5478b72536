using System;
using RaltaRix.Collections;
using RaltaRix.Design;
using System.Collections;
using RaltaRix.Reflection;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>Represents a collection of <see cref="Option"/> objects.</summary>
	[ListType(typeof(Option))]
	public class OptionCollection : ICollection
	{

		/// <summary>
		/// Creates a new <see cref="OptionCollection"/> instance.
		/// </summary>
		/// <param name="select">The <see cref="Select"/> control to which this collection is bound.</param>
		public OptionCollection(Select select)
		{
			this.mSelect = select;
		}

		/// <summary>
		/// Returns an <see cref="Option"/> object at a specified index.
		/// </summary>
		/// <param name="index">The index of the item to retrieve.</param>
		public Option this[int index]
		{
			get
			{
				Option option = null;
				// An index outside 0 to Count-1, or a Select without an element, yields null
				// rather than an exception.
				if ( this.mSelect.SelectElement != null && index < this.Count && index > -1 )
				{
					HtmlOptionElement html = (HtmlOptionElement)this.mSelect.SelectElement.Options[index];
					option = new Option(html);
				}
				return option;
			}
		}

		/// <summary>
		/// Indicates whether access to this collection is synchronized (i.e., thread-safe).
		/// </summary>
		bool ICollection.IsSynchronized
		{
			 get { return false; }
		}

		/// <summary>
		/// Gets the number of items in this collection.
		/// </summary>
		public int Count
		{
			get
			{
				// Zero when the Select has no element, so enumerating an unbound control yields
				// nothing.
				int count = 0;
				if ( this.mSelect.SelectElement != null )
					count = this.mSelect.SelectElement.Options.Count;

				return count;
			}
		}

		/// <summary>
		/// Copies the elements of this collection to the given array.
		/// </summary>
		/// <param name="array">The System.Array that is the destination of the elements copied from this collection.</param>
		/// <param name="index">A 32-bit integer that represents the index in the System.Array at which copying begins.</param>
		void ICollection.CopyTo(Array array, int index)
		{
			// Writes Count items starting at index. For example, 3 options copied at index 2 fill
			// slots 2, 3 and 4, so the array needs a length of at least 5.
			for (int i=0; i<this.Count; i++)
				array.SetValue(this[i], index++);
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		object ICollection.SyncRoot
		{
			 // The synchronization object is the collection itself.
			 get	{ return this; }
		}

		/// <summary>
		/// Gets an object that can be used to enumerate this collection.
		/// </summary>
		/// <returns>An object that implements System.Collections.IEnumerator.</returns>
		public IEnumerator GetEnumerator()
		{	
			// Enumerates a snapshot taken now. Options added or removed afterwards are not seen by
			// this enumerator.
			Option[] options = new Option[this.Count];
			((ICollection)this).CopyTo(options, 0);
			return options.GetEnumerator();
		}

		private Select mSelect;
	}
}
