/*
 * For one MatchControl, holds lists of candidate targets keyed by the string form of each
 * control's unique id, and lets callers step through them by index with
 * SingleControlCollectionEnumerator. The enumerator attaches the entry at the same index of each
 * list to its control, so the lists line up position by position. Reverse builds a new collection
 * with every list reversed, sharing the control and timeout.
 */
using System;
using System.Collections;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.ApplicationFramework;
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    public class SingleControlCollection : ISingleControlCollection
    {
        readonly MatchControl mMatchControl;
        /// <summary>
        /// Key is the control unique id converted to a string, as the enumerator looks it up; value
        /// is that control's targets in order.
        /// </summary>
        readonly Dictionary<string, ICollection> mTargetDictionary;

        /// <summary>
        /// Passed unchanged to the collection that Reverse creates.
        /// </summary>
        readonly int mControlWaitTimeout;
        readonly object mDictionaryLock = new object();

        public SingleControlCollection(int controlWaitTimeout, MatchControl matchControl, Dictionary<string, ICollection> targetDictionary)
        {
            mControlWaitTimeout = controlWaitTimeout;
            mMatchControl = matchControl;
            // The outer dictionary is copied, so later changes to the caller's dictionary do not
            // affect this one; the inner collections are shared, not copied.
            mTargetDictionary = new Dictionary<string, ICollection>(targetDictionary);
        }
        public int ControlWaitTimeout
        {
            get { return this.mControlWaitTimeout; }
        }

        public MatchControl MatchControl
        {
            get { return this.mMatchControl; }
        }

        public Dictionary<string, ICollection> TargetDictionary
        {
            get { return this.mTargetDictionary; }
        }

        #region ISingleControlCollection Members

        public ISingleControlCollection Reverse()
        {
            Dictionary<string, ICollection> targetDictionary = new Dictionary<string, ICollection>();
            foreach (var k in TargetDictionary)
            {
                // Each list is copied into a new ArrayList before reversing, so the original
                // collections keep their order.
                ArrayList targetCollectionExternal = new ArrayList(k.Value);
                targetCollectionExternal.Reverse(0, targetCollectionExternal.Count);
                targetDictionary.Add(k.Key, targetCollectionExternal);
            }

            SingleControlCollection singleControlCollection = new SingleControlCollection(mControlWaitTimeout, this.mMatchControl, targetDictionary);
            return singleControlCollection;
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new SingleControlCollectionEnumerator(this);
        }

        #endregion
        #region ICollection Members

        public int Count
        {
            get
            {
                // Count is the length of the first list the dictionary enumerates, or 0 when the
                // dictionary is empty or that list is null; the other lists are taken to have the
                // same length.
                if (TargetDictionary.Count == 0 || TargetDictionary.ElementAt(0).Value == null)
                    return 0;

                return TargetDictionary.ElementAt(0).Value.Count;
            }
        }

        /// <summary>
        /// Reports no built-in synchronization; callers that need it lock SyncRoot.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this.mDictionaryLock;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            var x = mTargetDictionary.Values;
            // Copies the per-control collections themselves, one element per dictionary entry, not
            // the individual targets.
            x.ToArray().CopyTo(array, index);
        }

        #endregion
    }
}
