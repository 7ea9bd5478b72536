using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Serialization;
using RaltaRix.Services;

namespace RaltaRix.TypeManagement
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class ReferenceCollection<T> : IReferences<T> where T : class, IReference
    {
        #region Fields

        /// <summary>
        /// This member contains the service collection associated with this Services collection.
        /// </summary>
        protected IServiceProvider mServiceProvider;

        /// <summary>
        /// This member contains the managed thread Id of the UI thread as passed in from the collection's serviceprovider.
        /// </summary>
        private int mUIThreadId;

        /// <summary>
        /// This members contains the suppressUpdates flag.
        /// </summary>
        private bool mSuppressUpdates;

        /// <summary>
        /// This members contains the deserializing flag.
        /// </summary>
        protected bool mDeserializing;

        #endregion

        #region Constants

        /// <summary>
        /// This member contains the name of the Xml element.
        /// </summary>
        protected const string REFERENCE_TAG_NAME = "Reference";

        protected const string VALUE_ATTRIBUTE = "Value";

        #endregion

        #region Constructor

        /// <summary>
        /// With no service provider, events always fire directly on the calling thread.
        /// </summary>
        public ReferenceCollection() : this(null)
        { }

        /// <remarks>
        /// Initializes a new instance of the ReferenceCollection class.
        /// </remarks>
        public ReferenceCollection(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
            // The constructing thread is taken as the UI thread, so a collection that must marshal
            // its events needs to be built on that thread.
            mUIThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// This member contains the objects referenced in this collection
        /// </summary>
        protected List<T> mReferences = new List<T>(10);

        /// <summary>
        /// Used for ensuring state management.
        /// </summary>
        protected object mReferencesLock = new object();

        #endregion

        #region Private Methods

        /// <summary>
        /// Invokes an event for the given reference on the UI thread.
        /// </summary>
        private delegate void ReferenceInvoker(T reference);

        /// <remarks>
        /// Used to fire the AddReference event from the GUI thread of a SmartStudio app.
        /// </remarks>
        private void AddItem(T item)
        {
            // Duplicates are checked again under the lock because the Contains check in Add runs
            // outside it. On the UI thread ReferenceAdded is raised while the lock is held; other
            // threads marshal it to the UI thread after the lock is released.
            bool marshal = false;
            lock (mReferencesLock)
            {
                //prevent duplicates added
                if (mReferences.Contains(item))
                {
                    return;
                }

                mReferences.Add(item);
                if (!mSuppressUpdates && ReferenceAdded != null)
                {
                    //no services means the item was requested for rendering within the property grid explorer, no
                    //point in firing the event
                    if (mServiceProvider == null || Thread.CurrentThread.ManagedThreadId == mUIThreadId)
                    {
                        //on the same thread so we can safely use the delegate
                        //the ideal implementation would be to have a singleton delegate that handles the firing
                        //of the event and is handed a 'ManagedThreadId' of the UI thread (handed off to the delegate by the service conatiner at startup)
                        //see the 'Serializing' RuntimeCollection and its interceptor for an example

                        //PLEASE NOTE: The following method will NOT allow for handlers of the ReferenceAdded event to take place on the non-UI thread!
                        ReferenceAdded(this, new ReferencesChangedEventArgs(item));
                    }
                    else
                    {
                        marshal = true;
                    }
                }
            }

            if (marshal)
            {
                IExtendedUIService OS = mServiceProvider.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
                if (OS != null)
                {
                    // Argument array matches the single T parameter of ReferenceInvoker.
                    object[] ar = { item };
                    OS.Invoke(new ReferenceInvoker(DoReferenceAdded), ar);
                }
            }
        }

        /// <remarks>
        /// Used to fire the RemoveReference event from the GUI thread of a SmartStudio app.
        /// </remarks>
        private void RemoveItem(T item)
        {
            bool marshal = false;
            lock (mReferencesLock)
            {
                // List.Remove drops the first entry Equals-matching item; with ReferenceItem that
                // is the first entry with the same name.
                mReferences.Remove(item);

                // the only time we had null searvices on this was for rendering it for the property explorer, so no point
                if (!mSuppressUpdates && ReferenceRemoved != null)
                {
                    if (mServiceProvider == null || Thread.CurrentThread.ManagedThreadId == mUIThreadId)
                    {
                        //on the same thread so we can safely use the delegate
                        //the ideal implementation would be to have a singleton delegate that handles the firing
                        //of the event and is handed a managedthreadid of the UI thread

                        //PLEASE NOTE: The following method will NOT allow for handlers of the ReferenceAdded event to take place on the non-UI thread!
                        ReferenceRemoved(this, new ReferencesChangedEventArgs(item));
                    }
                    else
                    {
                        //everything else will be handled through the singleton delegated approach as above
                        marshal = true;
                    }
                }
            }

            if (marshal)
            {
                IExtendedUIService OS = mServiceProvider.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
                if (OS != null)
                {
                    object[] ar = { item };
                    OS.Invoke(new ReferenceInvoker(DoReferenceRemoved), ar);
                }
            }
        }

        /// <remarks>
        /// Fires the AddReference event.
        /// </remarks>
        private void DoReferenceAdded(T reference)
        {
            ReferenceAdded(this, new ReferencesChangedEventArgs(reference));
        }

        /// <remarks>
        /// Fires the RemoveReference event.
        /// </remarks>
        private void DoReferenceRemoved(T reference)
        {
            ReferenceRemoved(this, new ReferencesChangedEventArgs(reference));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the reference object to be added to the collection.
        /// </summary>
        protected virtual T CreateReference(string name, IServiceProvider serviceProvider)
        {
            // When T cannot hold a ReferenceItem, `as T` yields null, so such subclasses must
            // override. Deserialize skips a null result and Add(string) rejects it with
            // ArgumentNullException.
            return new ReferenceItem(name) as T;
        }

        /// <summary>
        /// Gets the tag name to use for serializing and deserializing references.
        /// </summary>
        protected virtual string XmlTagName
        {
            get { return REFERENCE_TAG_NAME; }
        }

        /// <summary>
        /// Returns true if a reference should be written to the Xml, otherwise false to skip writing it to the Xml.
        /// </summary>
        protected virtual bool CanSerializeReference(T reference, IServiceProvider serviceProvider)
        {
            return true;
        }

        /// <summary>
        /// This method returns the value to be serialized to xml/saved in the manifest for the given reference.
        /// </summary>
        protected virtual string GetSerializeValue(T reference, IServiceProvider serviceProvider)
        {
            // Written as the Value attribute and passed back to CreateReference by Deserialize, so
            // an override must keep the two able to round-trip.
            return reference.Name;
        }

        /// <summary>
        /// Writes additional elements and attributes to the Xml for a reference.
        /// </summary>
        protected virtual void SerializeReference(T reference, XmlElement assemblyElement, XmlDocument document, IServiceProvider serviceProvider)
        {
        }

        /// <summary>
        /// Reads additional elements and attributes from the Xml into a reference.
        /// </summary>
        protected virtual void DeserializeReference(T reference, XPathNavigator navigator, IServiceProvider serviceProvider)
        {
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Gets an item with the specified name.
        /// </summary>
        public T this[string name]
        {
            get
            {
                // Matches Name with ordinal, case-sensitive ==, scans linearly and does not take
                // mReferencesLock; no match gives null.
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }

                foreach (T reference in mReferences)
                {
                    if (reference.Name == name)
                    {
                        return reference;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a new item with the specified name.
        /// </summary>
        public T Add(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // An existing reference with this name is returned rather than a new one. New
            // references are created without a service provider.
            T reference = this[name];
            if (reference == null)
            {
                reference = CreateReference(name, null);
            }
            Add(reference);
            return reference;
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            T reference = this[name];
            if (reference != null)
            {
                Remove(reference);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the collection for the presence of the specified item, returning true if found, otherwise false.
        /// </summary>
        public bool Contains(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            T reference = this[name];
            return reference != null && Contains(reference);
        }

        /// <remarks>
        /// Adds the items to this IReferences collection.
        /// First clears the collection.
        /// </remarks>
        public void AddRange(IReferences<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Clear raises no ReferenceRemoved. When items is this same collection, it is emptied
            // here first, so nothing is added back.
            Clear();

            foreach (T reference in items)
            {
                Add(reference);
            }
        }

        /// <remarks>
        /// Begins an udpate, which will cause events to not be fired on item addition or removal.
        /// </remarks>
        public void BeginUpdate()
        {
            // A flag, not a counter: nested calls end at the first EndUpdate, and changes made
            // meanwhile are not reported afterwards.
            mSuppressUpdates = true;
        }

        /// <remarks>
        /// Ends an update, so that events fire again for items added or removed afterwards.
        /// </remarks>
        public void EndUpdate()
        {
            mSuppressUpdates = false;
        }

        #endregion

        #region IReferences<T> Members

        /// <remarks>
        /// Occurs when an item is added to the collection.
        /// </remarks>
        public event ReferenceAddedEventHandler ReferenceAdded;

        /// <remarks>
        /// Occurs when an item is removed from the collection.
        /// </remarks>
        public event ReferenceRemovedEventHandler ReferenceRemoved;

        #endregion

        #region ICollection<IReferences> Members

        /// <remarks>
        /// Adds an item to the collection.
        /// </remarks>
        public void Add(T item)
        {
            // Contains throws for a null item. Duplicates are judged by Equals, which for
            // ReferenceItem means the same name.
            if (!Contains(item))
            {
                AddItem(item);
            }
        }

        /// <remarks>
        /// Removes all items from the collection.
        /// </remarks>
        public void Clear()
        {
            // Takes no lock and raises no ReferenceRemoved for the dropped entries.
            mReferences.Clear();
        }

        /// <remarks>
        /// Returns true if the specified item is in the collection, otherwise false.
        /// </remarks>
        public bool Contains(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return mReferences.Contains(item);
        }

        /// <remarks>
        /// Copies the items in the collection to the specified array.
        /// </remarks>
        public void CopyTo(T[] array, int index)
        {
            mReferences.CopyTo(array, index);
        }

        /// <remarks>
        /// Returns the count of items in the collection.
        /// </remarks>
        public int Count
        {
            get { return mReferences.Count; }
        }

        /// <remarks>
        /// Returns false always;
        /// </remarks>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <remarks>
        /// Removes the specified item from the collection.
        /// </remarks>
        public bool Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (Contains(item))
            {
                RemoveItem(item);
                return true;
            }
            return false;
        }

        /// <remarks>
        /// Retrieves a collection enumerator.
        /// </remarks>
        public IEnumerator<T> GetEnumerator()
        {
            return mReferences.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <remarks>
        /// Retrieves a collection enumerator.
        /// </remarks>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mReferences.GetEnumerator();
        }

        #endregion

        #region IComparer<T> Members

        /// <remarks>
        /// Compares the specified X and Y references for sorting.
        /// </remarks>
        public virtual int Compare(T x, T y)
        {
            // Culture-sensitive ordering, used only to sort the Serialize output; equality
            // elsewhere uses ordinal ==.
            return String.Compare(x.Name, y.Name);
        }

        #endregion

        #region Implicit IComparer Members

        /// <remarks>
        /// Compares the specified X and Y items for sorting.
        /// </remarks>
        int IComparer.Compare(object x, object y)
        {
            return Compare((T)x, (T)y);
        }

        #endregion

        #region IEqualityComparer<T> Members

        /// <remarks>
        /// Returns true if the specified references are equal.
        /// </remarks>
        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            // Either argument being null throws NullReferenceException.
            if (x.Name == y.Name)
            {
                return true;
            }
            return false;
        }

        /// <remarks>
        /// Gets the hash code for the specified references.
        /// </remarks>
        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            return obj.Name.GetHashCode();
        }

        #endregion

        #region Implicit IEqualityComparer Members

        /// <remarks>
        /// Returns true if the specified references are equal.
        /// </remarks>
        bool IEqualityComparer.Equals(object x, object y)
        {
            return ((IEqualityComparer<T>)this).Equals((T)x, (T)y);
        }

        /// <remarks>
        /// Gets the hash code for the specified references.
        /// </remarks>
        int IEqualityComparer.GetHashCode(object obj)
        {
            return ((IEqualityComparer<T>)this).GetHashCode((T)obj);
        }

        #endregion

        #region ICustomSerialization Members

        /// <summary>
        /// Serializes the references in this class into the specified document.
        /// </summary>
        XmlElement ICustomSerialization.Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            System.ComponentModel.Design.ITypeResolutionService resolver = serviceProvider.GetService(typeof(System.ComponentModel.Design.ITypeResolutionService)) as System.ComponentModel.Design.ITypeResolutionService;
            if (resolver == null)
            {
                throw new ServiceNotAvailableException(typeof(System.ComponentModel.Design.ITypeResolutionService));
            }

            // Requires an ITypeResolutionService and throws without one. A sorted copy is written,
            // so the XML order follows Compare regardless of insertion order, and mReferences
            // itself is not reordered.
            XmlElement element = document.CreateElement(name);
            if (mReferences.Count > 0)
            {
                T[] array = new T[mReferences.Count];
                mReferences.CopyTo(array, 0);
                Array.Sort<T>(array, this);

                foreach (T reference in array)
                {
                    if (CanSerializeReference(reference, serviceProvider))
                    {
                        XmlElement refElement = document.CreateElement(XmlTagName);
                        SerializationHelper.AddAttribute(refElement, VALUE_ATTRIBUTE, GetSerializeValue(reference, serviceProvider));
                        element.AppendChild(refElement);
                        // Called after AppendChild, so overrides receive an element already
                        // attached to the document.
                        SerializeReference(reference, refElement, document, serviceProvider);
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// Deserializes the Xml into the references.
        /// </summary>
        void ICustomSerialization.Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            // BUG 331209: NUllReferenceException occured during loading RaltaRix, eg. when its manifest was corrupted
            // so we do not raise an exception if navigator is empty
            if (!navigator.HasChildren)
            {
                return;
            }

            // Method used to resolve the type of any element
            System.ComponentModel.Design.ITypeResolutionService resolver = serviceProvider.GetService(typeof(System.ComponentModel.Design.ITypeResolutionService)) as System.ComponentModel.Design.ITypeResolutionService;
            if (resolver == null)
            {
                throw new ServiceNotAvailableException(typeof(System.ComponentModel.Design.ITypeResolutionService));
            }

            // Entries are appended straight to mReferences: existing ones are kept, duplicates are
            // not filtered, no lock is taken and no ReferenceAdded fires.
            mDeserializing = true;
            try
            {
                // Moves the caller's navigator; after the loop it is left on the last child.
                navigator.MoveToFirstChild();
                do
                {
                    if (navigator.Name == XmlTagName)
                    {
                        string value = navigator.GetAttributeValue(VALUE_ATTRIBUTE, null);
                        T reference = CreateReference(value, serviceProvider);
                        if (reference != null)
                        {
                            // Clone lets overrides move freely without disturbing the sibling
                            // iteration.
                            DeserializeReference(reference, navigator.Clone(), serviceProvider);
                            mReferences.Add(reference);
                        }
                    }

                } while (navigator.MoveToNext());
            }
            finally
            {
                // Reset even when a reference throws; references read before the failure stay in
                // the list.
                mDeserializing = false;
            }
        }

        #endregion
    }
}
