/*
 * Presents elements from one of three sources as an indexed, enumerable collection: a live native
 * mshtml collection, an object array of native elements, or an already wrapped HtmlElement array.
 * Count and the indexer check these sources in a fixed order. Native items are wrapped through the
 * owning document's CreateElement, and that call is marshalled through the target process's Invoke
 * when made from another thread. The enumerator takes Count once when it is created and reads each
 * item through the indexer.
 */
namespace RaltaRix.Adapters.Web
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using RaltaRix.Adapters.Windows;
	using RaltaRix.ApplicationFramework;
	using Design = RaltaRix.Adapters.Design;
	using Diag = RaltaRix.Diagnostics;

	public class HtmlElementCollection : MarshalByRefObject, IIndexedCollection
	{
		// delegates
		protected delegate HtmlElement GetByIndexDelegate(int index);
		
		
		private readonly object[] mNativeArray;
		private readonly HtmlElement[] mArray;
		private readonly HtmlDocument mDocument;
		private readonly IWindowsProcess mProcess;
		private readonly mshtml.IHTMLElementCollection mNativeCollection;

		#region Constructors
		public HtmlElementCollection()
		{
		}

		public HtmlElementCollection(HtmlDocument document, object[] array)
		{
			mDocument = document;
			// Requires the document's InternetExplorerServer to be a Window, because its process
			// is what GetByIndex marshals through.
			mProcess = ((Window)mDocument.InternetExplorerServer).Process;
			mNativeArray = array;
		}

		public HtmlElementCollection(HtmlElement[] array)
		{
			mArray = array;
		}

		public HtmlElementCollection(HtmlDocument document, mshtml.IHTMLElementCollection collection)
		{
			mDocument = document;
			mProcess = ((Window)mDocument.InternetExplorerServer).Process;
			mNativeCollection = collection;
		}
		#endregion

		public mshtml.IHTMLElementCollection NativeCollection
		{
			[DebuggerStepThrough]
			get { return mNativeCollection; }
		}

		public int Count
		{
			get
			{
				int count;

				// A native collection takes precedence over the arrays; with no source at all, as
				// after the parameterless constructor, the count is 0.
				if(mNativeCollection != null)
					count = mNativeCollection.length;
				else if(mArray != null)
					count = mArray.Length;
				else if(mNativeArray != null)
					count = mNativeArray.Length;
				else
					count = 0;
				return count;
			}
		}

		public HtmlElement this[int index]
		{ 
			get 
			{ 
				HtmlElement htmlElement = null;

				// Native sources are wrapped anew by GetByIndex on every read, while a wrapped
				// array is indexed directly; with no source the result is null.
				if(NativeCollection != null || mNativeArray != null)
					htmlElement = GetByIndex(index);
				else if(mArray != null)
					htmlElement = mArray[index];
				return htmlElement; 
			} 
		}

		protected HtmlElement GetByIndex(int index)
		{
			HtmlElement element = null;
			// Off the process's thread, the same method is reinvoked through the process and its
			// result is cast back to HtmlElement.
			if(mProcess.InvokeRequired)
				element = mProcess.Invoke(new GetByIndexDelegate(GetByIndex), new object[]{index}) as HtmlElement;
			else
			{
				try
				{
					mshtml.IHTMLElement nativeElement = null;
					if(NativeCollection != null)
						nativeElement = (NativeCollection.item(index,0) as mshtml.IHTMLElement);
					else if(mNativeArray != null)
						nativeElement = mNativeArray[index] as mshtml.IHTMLElement;
					// An item that is not an IHTMLElement gives null instead of a wrapper.
					if(nativeElement != null)
						element = mDocument.CreateElement(nativeElement);
				}
				catch (Exception exception)
				{
					Diag.Diagnostic.PublishException(exception);
					// The exception is published for diagnostics and then rethrown unchanged.
					throw;
				}
			}
			return element;
		}

		bool ICollection.IsSynchronized
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			[DebuggerStepThrough]
			get { return this; }
		}

		[DebuggerStepThrough]
		public IEnumerator GetEnumerator()
		{
			return new HtmlElementCollectionEnumerator(this);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			int count = Count;
			// Fills consecutive slots from index onward; for example, a count of 3 copied from
			// index 2 fills slots 2, 3 and 4.
			for(int i = 0; i < count; ++i)
			{
				array.SetValue(this[i], index);
				++index;
			}
		}

		object IIndexedCollection.this[int index]
		{
			[DebuggerStepThrough]
			get { return this[index]; }
		}

		#region HtmlElementCollectionEnumerator
		private class HtmlElementCollectionEnumerator : IEnumerator
		{
			#region Fields
			private readonly int mLength;
			private readonly HtmlElementCollection mCollection;
			private int mIndex;
			private HtmlElement mCurrent;
			#endregion

			#region Constructors
			public HtmlElementCollectionEnumerator(HtmlElementCollection collection)
			{
				mIndex = -1;
				mCollection = collection;
				// The length is fixed here, so items added to a live native collection afterwards
				// are not enumerated.
				mLength = mCollection.Count;
			}
			#endregion

			#region IEnumerator Members
			public bool MoveNext()
			{
				++mIndex;
				if(mIndex < mLength)
				{
					mCurrent = mCollection[mIndex];
					return true;
				}
				return false;
			}

			public void Reset()
			{
				mIndex = -1;
				mCurrent = null;
			}

			public object Current
			{
				[DebuggerStepThrough]
				get { return mCurrent; }
			}
			#endregion
		}
		#endregion
	}
}
