/*
 * Adapts an mshtml element collection to IIndexedCollection and hands out wrapper objects instead
 * of raw DOM elements. Subclasses pick the wrapper type through CreateWrapper. The indexer builds
 * each wrapper once and caches it, so the indexer, CopyTo and the enumerator all return the same
 * wrapper instances.
 */
using System;
using System.Collections;
using mshtml;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public abstract class DomCollection : IIndexedCollection
	{
		private IHTMLElementCollection mDomCollection;
		/// <summary>
		/// Wrapper cache keyed by the object that item returns. Entries are never removed, so the
		/// cache grows with each distinct element seen.
		/// </summary>
		private IDictionary mWrappers;

		protected abstract object CreateWrapper(object domObject);

		public DomCollection(object domCollection)
		{
			mDomCollection = (IHTMLElementCollection)domCollection;
			mWrappers = new Hashtable();
		}

		public object this[int index]
		{
			get
			{
				// A later lookup returns the cached wrapper when the returned object compares
				// equal in the Hashtable. Otherwise CreateWrapper runs once and its result is
				// stored.
				object o = mDomCollection.item(index, 0);
				if (mWrappers.Contains(o))
				{
					return mWrappers[o];
				}
				else
				{
					object wrapper = CreateWrapper(o);
					mWrappers.Add(o, wrapper);
					return wrapper;
				}
			}
		}

		public int Count
		{
			get { return mDomCollection.length; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			int max = Count;
			for (int i = 0; i < max; i++)
			{
				array.SetValue(this[i], index);
				index++;
			}
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return false; }
		}

		public IEnumerator GetEnumerator()
		{
			return new DomCollectionEnumerator(this);
		}

		private class DomCollectionEnumerator : IEnumerator
		{
			private readonly int mLength;
			private readonly DomCollection mCollection;
			private int mIndex = -1;
			private object mCurrent;

			public DomCollectionEnumerator(DomCollection collection)
			{
				mCollection = collection;
				// The length is fixed here, so elements added after enumeration starts are not
				// visited.
				mLength = mCollection.Count;
			}

			public bool MoveNext()
			{
				mIndex++;
				if (mIndex < mLength)
				{
					mCurrent = mCollection[mIndex];
					return true;
				}
				else
				{
					return false;
				}
			}

			public void Reset()
			{
				mIndex = -1;
				mCurrent = null;
			}

			public object Current
			{
				get { return mCurrent; }
			}
		}
	}
}
