/*
 * Wraps an HtmlElementCollection and exposes its elements as WebControl objects, creating each
 * control only when its index is first read. GetControlAtIndex is the single path to a control: it
 * range-checks the index, verifies the element, builds the control through
 * WebControl.CreateControl with the stored adapter when the element has none, and then verifies
 * the result. The nested enumerator and CopyTo both go through that path, so enumerating or
 * copying can create controls as a side effect. Derived collections can tighten the checks by
 * overriding VerifyElement and VerifyControl.
 */
using System;
using System.Collections;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.Controls
{
    /// <summary>
    /// Represents a collection of WebControls.
    /// </summary>
    public class BaseWebControlCollection : ICollection
    {
        #region Constructors, Destructors, and Finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWebControlCollection"/> class.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public BaseWebControlCollection(HtmlElementCollection elements, IAdapter automationAdapter = null)
        {
            mElements = elements;
            // The adapter may be null; it is passed unchanged to WebControl.CreateControl whenever
            // a control has to be built.
            AutomationAdapter = automationAdapter;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Gets an enumerator for this collection.
        /// </summary>
        /// <returns>An enumerator for this collection.</returns>
        public IEnumerator GetEnumerator()
        {
            return new BaseWebControlCollectionEnumerator(this);
        }

        #endregion


        #region Protected Properties

        protected IAdapter AutomationAdapter
        {
            get;
            set;
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Throws BaseApplicationException naming the index when the element is null; it is virtual
        /// so derived collections can add their own checks.
        /// </summary>
        protected virtual void VerifyElement(HtmlElement element, int index)
        {
            if (element == null)
            {
                throw new BaseApplicationException(
                    string.Format("Element at index {0} is null.", index));
            }
        }

        protected virtual void VerifyControl(WebControl control, int index)
        {
            if (control == null)
            {
                throw new BaseApplicationException(
                    string.Format("Control at index {0} is null.", index));
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1; with 3 elements, index 3 throws
        /// ArgumentOutOfRangeException before any element is read.
        /// </summary>
        protected virtual WebControl GetControlAtIndex(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException("index", index, "Index is out of range.");

            HtmlElement elem = mElements[index];
            VerifyElement(elem, index);

            // The return value is not used: the control is read back from elem.WebControl, so if
            // creation leaves it null, VerifyControl throws for that index. An element that
            // already has a control keeps it, so repeated reads return the same instance.
            if (elem.WebControl == null) WebControl.CreateControl(elem, AutomationAdapter);

            VerifyControl(elem.WebControl, index);

            return elem.WebControl;
        }
        #endregion


        #region Protected Classes

        /// <summary>
        /// Enumerator for a <see cref="BaseWebControlCollection"/>.
        /// </summary>
        protected class BaseWebControlCollectionEnumerator : IEnumerator
        {
            private int mIndex;
            private int mLength;
            private WebControl mCurrent;
            private BaseWebControlCollection mCollection;

            /// <summary>
            /// The length is taken once here; elements added later are not enumerated, and if the
            /// collection shrinks, GetControlAtIndex throws for the missing index.
            /// </summary>
            public BaseWebControlCollectionEnumerator(BaseWebControlCollection collection)
            {
                mIndex = -1;
                mCollection = collection;
                mLength = mCollection.Count;
            }

            /// <summary>
            /// Moves to the next element in the collection.
            /// </summary>
            /// <returns></returns>
            public bool MoveNext()
            {
                // Current is null before the first MoveNext, and after the last one it still holds
                // the final control because mCurrent is not cleared.
                mIndex++;
                if (mIndex < mLength)
                {
                    mCurrent = mCollection.GetControlAtIndex(mIndex);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Only rewinds the position; the length captured by the constructor is kept.
            /// </summary>
            public void Reset()
            {
                mIndex = -1;
                mCurrent = null;
            }

            public object Current
            {
                get
                {
                    return mCurrent;
                }
            }

        }

        #endregion


        #region Fields

        private HtmlElementCollection mElements;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the number of elements in this collection.
        /// </summary>
        public int Count { get { return mElements.Count; } }

        #endregion


        /// <summary>
        /// Writes one control per element starting at index, so an array with fewer than index +
        /// Count slots makes SetValue throw partway, after the earlier slots are filled.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            WebControl webControl = null;
            int count = mElements.Count;
            for (int i = 0; i < count; i++)
            {
                webControl = GetControlAtIndex(i);
                array.SetValue(webControl, index);
                index++;
            }
        }

        /// <summary>
        /// No locking is done here; SyncRoot is the collection itself.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }
    }
}
