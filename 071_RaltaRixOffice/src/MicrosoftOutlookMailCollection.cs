/*
 * Keeps MicrosoftOutlookMail wrappers in a CollectionBase list, with a typed indexer and Add,
 * Remove and Contains methods that reject null. It can also hold an Outlook Items collection
 * passed to its constructor. That constructor only stores the reference: the list starts empty and
 * is filled only through Add. Dispose drops the Items reference, disposes each mail that is not
 * yet disposed, and then empties the list.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

namespace RaltaRix.Office
{
	/// <summary>
	/// A strongly-typed collection of <see cref="MicrosoftOutlookMail"/> couriers.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
	public class MicrosoftOutlookMailCollection: System.Collections.CollectionBase, IDisposable
	{
        private Microsoft.Office.Interop.Outlook.Items mItems;

		/// <summary>
		/// The base constructor sets an initial capacity of 20 elements, and the list still grows
		/// past that when more mails are added.
		/// </summary>
		public MicrosoftOutlookMailCollection(): base(20)
		{
		}

        /// <summary>
        /// Initializes collection with <see cref="MicrosoftOutlookMail"/> instances wrapping <paramref name="items"/>.
        /// </summary>
        public MicrosoftOutlookMailCollection(Microsoft.Office.Interop.Outlook.Items items): this()
        {
            mItems = items;
        }

		public void Dispose()
		{
            mItems = null;
			if ( List != null && List.Count > 0 )
			{
				// Mails that are already disposed are skipped, so no mail is disposed twice.
				foreach ( MicrosoftOutlookMail mail in List )
				{
					if ( !mail.IsDisposed )
					{
						mail.Dispose();
					}
				}
				// The list is emptied after disposing so the indexer cannot return disposed
				// wrappers; a second Dispose call only nulls mItems again.
				List.Clear();
			}
		}

		/// <summary>
		/// Gets an element in the collection using the overloaded default indexer in C#.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>A <see cref="MicrosoftOutlookMail"/> courier.</returns>
		public MicrosoftOutlookMail this[int index]
		{
			get
			{
				// The "as" cast yields null instead of throwing for an element of another type,
				// but an index outside 0..Count-1 still throws from List.
				return this.List[index] as MicrosoftOutlookMail;
			}
		}

        /// <summary>
        /// The underlying Office <c>Items</c> collection, or null.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Items Items 
        {
            get { return mItems; }
        }

		/// <summary>
		/// Adds a courier to the collection.
		/// </summary>
        /// <param name="item">Courier to add.</param>
        /// <returns>Position of the courier.</returns>
		public int Add( MicrosoftOutlookMail item )
		{
			if ( item == null )
			{
				throw new ArgumentNullException( "item" );
			}
			// Returns the zero-based slot of the appended mail, for example 0 for the first Add;
			// the same mail can be added more than once.
			return this.List.Add( item );
		}

		/// <summary>
		/// Removes a courier from the collection.
		/// </summary>
		/// <param name="item">Courier to remove.</param>
		public void Remove( MicrosoftOutlookMail item )
		{
			if ( item == null )
			{
				throw new ArgumentNullException( "item" );
			}
			// Only the first occurrence is removed, and CollectionBase throws ArgumentException
			// when the mail is not in the list.
			this.List.Remove( item );
		}

		/// <summary>
		/// Determines whether a courier is in the collection.
		/// </summary>
		/// <param name="item">Courier to search.</param>
		/// <returns>Returns true of the courier is an element of the collection.</returns>
		public bool Contains( MicrosoftOutlookMail item )
		{
			if ( item == null )
			{
				throw new ArgumentNullException( "item" );
			}
			return this.List.Contains( item );
		}
	}
}
