using System;
using System.Collections;
using RaltaRix.Adapters.Web.WebBase.Targets;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Represents a collection of WebControls over the element targets of a page collection (the rows of a table,
    /// the cells of a row ...). The control of an element is the one attached to it, or one made for it.
    /// </summary>
    public class BaseWebControlCollection : ICollection
    {
        private readonly VirtualHtmlCollection mElements;

        public BaseWebControlCollection(VirtualHtmlCollection elements)
        {
            mElements = elements;
        }

        /// <summary>
        /// Gets the number of elements in this collection.
        /// </summary>
        public int Count { get { return mElements.Count; } }

        /// <summary>
        /// Gets the control at the given index.
        /// </summary>
        public WebControl this[int index]
        {
            get { return GetControlAtIndex(index); }
        }

        public IEnumerator GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
                yield return GetControlAtIndex(i);
        }

        protected virtual void VerifyElement(VirtualHtmlElementTarget element, int index)
        {
            if (element == null)
                throw new BaseApplicationException(string.Format("Element at index {0} is null.", index));
        }

        protected virtual void VerifyControl(WebControl control, int index)
        {
            if (control == null)
                throw new BaseApplicationException(string.Format("Control at index {0} is null.", index));
        }

        protected virtual WebControl GetControlAtIndex(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException("index", index, "Index is out of range.");

            VirtualHtmlElementTarget element = mElements[index] as VirtualHtmlElementTarget;
            VerifyElement(element, index);

            WebControl control = element.Control as WebControl ?? WebControl.CreateControl(element);
            VerifyControl(control, index);
            return control;
        }

        void ICollection.CopyTo(Array array, int index)
        {
            int count = Count;
            for (int i = 0; i < count; i++)
                array.SetValue(GetControlAtIndex(i), index++);
        }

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
