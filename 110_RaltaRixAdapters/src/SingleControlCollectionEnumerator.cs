/*
 * Enumerates a SingleControlCollection by index, and reading Current binds the collection's
 * MatchControl and its descendant controls to the targets at that index. For each control it
 * resets the wait handle, takes the target's TargetLock mutex, quick-attaches the target, handles
 * child controls, then raises QuickOnCreated and releases the mutex. Current therefore has side
 * effects, and it always returns the same MatchControl object, re-attached each time. MoveNext
 * bounds the index by the length of the root control's list, and Reset also detaches the root
 * control.
 */
using System;
using System.Collections;
using System.Threading;
using RaltaRix.ApplicationFramework;
using RaltaRix.Design;

namespace RaltaRix.Adapters
{
    internal class SingleControlCollectionEnumerator : IEnumerator
    {
        private readonly SingleControlCollection mCollection;
        /// <summary>
        /// Starts at -1 so the first MoveNext moves to index 0, as IEnumerator requires.
        /// </summary>
        private int mIndex;

        public SingleControlCollectionEnumerator(SingleControlCollection collection)
        {
            this.mCollection = collection;
            this.mIndex = -1;
        }

        #region IEnumerator Members

        public object Current
        {
            get
            {
                ((ManualResetEvent)mCollection.MatchControl.WaitHandle).Reset();
                // The root control's list is found by its unique id string, so a missing key
                // throws KeyNotFoundException; the wait handle above must be a ManualResetEvent or
                // the cast throws.
                var targetCollection = new ArrayList(mCollection.TargetDictionary[ExtendedProperty.GetUniqueId(mCollection.MatchControl).ToString()]);
                ITarget target = targetCollection[mIndex] as ITarget;
                try
                {
                    // The mutex is held while attaching and walking the children, and the finally
                    // block releases it even when attaching or a child throws.
                    target.TargetLock.WaitOne();
                    mCollection.MatchControl.QuickAttach(target);

                    this.MoveChildTargets(mCollection.MatchControl);

                    mCollection.MatchControl.QuickOnCreated(EventArgs.Empty);
                }
                finally
                {
                    target.TargetLock.ReleaseMutex();
                }
                return this.mCollection.MatchControl;
            }
        }

        /// <summary>
        /// Walks child controls depth-first. Children with no entry are left as they are, a null
        /// target at this index detaches a child that is matched, and a non-null target is
        /// attached, its own children are processed, and then QuickOnCreated is raised.
        /// </summary>
        private void MoveChildTargets(MatchControl control)
        {
            foreach (object o in control.Controls)
            {
                MatchControl c = o as MatchControl;
                if (mCollection.TargetDictionary.ContainsKey(ExtendedProperty.GetUniqueId(c).ToString()))
                {
                    var tc = new ArrayList(mCollection.TargetDictionary[ExtendedProperty.GetUniqueId(c).ToString()]);
                    ((ManualResetEvent)c.WaitHandle).Reset();
                    ITarget target = tc[mIndex] as ITarget;
                    if (target == null && c.IsMatched)
                    {
                        c.Detach();
                    }

                    else if (target != null)
                    {
                        try
                        {
                            target.TargetLock.WaitOne();
                            c.QuickAttach(target);
                            this.MoveChildTargets(c);
                            c.QuickOnCreated(EventArgs.Empty);
                        }
                        finally
                        {
                            target?.TargetLock?.ReleaseMutex();
                        }
                    }
                }
            }
        }

        public bool MoveNext()
        {
            mIndex++;
            // Only the root list's length limits enumeration; child lists are read at the same
            // mIndex.
            return mIndex < mCollection.TargetDictionary[ExtendedProperty.GetUniqueId(mCollection.MatchControl).ToString()].Count;
        }

        public void Reset()
        {
            this.mIndex = -1;
            // Besides rewinding, Reset detaches the root control, so it no longer holds the last
            // target.
            mCollection?.MatchControl?.Detach();
        }

        #endregion
    }
}
