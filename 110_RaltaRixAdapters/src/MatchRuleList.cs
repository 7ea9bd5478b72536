/*
 * Ordered list of match rules owned by a single match control. Rules enter through Add, Insert or
 * the typed indexer, and those paths set each new rule's Control to the owning control. Remove and
 * RemoveAt clear Control again. Add and Remove also clear the owning control's clone blueprints,
 * because changing the rule set invalidates them. Duplicates are never stored twice: Add returns
 * the existing index, and Insert moves the rule instead. Storage is a plain ArrayList, so every
 * IList member except the typed operations passes straight through to it.
 */
using System.Collections;

namespace RaltaRix.Adapters
{
    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using RaltaRix;
    using RaltaRix.TypeManagement;

    /// <summary>
    /// Represents a collection of <see cref="IMatchRule"/> objects
    /// that are associated with a <see cref="MatchControl"/>.
    /// </summary>
    public class MatchRuleList : IList
    {
        private IMatchControl mControl;
        private ArrayList mList = new ArrayList();

        public MatchRuleList(IMatchControl control)
        {
            mControl = control;
        }

        public IMatchRule this[int index]
        {
            get
            {
                return (IMatchRule)mList[index];
            }
            set
            {
                // Replacing a rule removes the old one and inserts the new one at the same index,
                // so the position is kept. For example, with [A,B,C] and index 1 set to D, B is
                // removed and the list becomes [A,C,D]. D is then inserted at 1, giving [A,D,C].
                // The old rule is detached from the control, while setting the same instance again
                // does nothing.
                IMatchRule oldValue = mList[index] as IMatchRule;
                if (oldValue != value)
                {
                    if (oldValue != null)
                    {
                        mList.Remove(oldValue);
                        oldValue.Control = null;
                    }

                    mList.Insert(index, value);
                    value.Control = mControl;
                }
            }
        }

        public void Insert(int index, IMatchRule rule)
        {
            // An existing rule is moved, not duplicated, and its Control is left as it is. If it
            // sits before the target index, removing it shifts later items down by one, so the
            // index is decremented. For example, moving B in [A,B,C,D] to index 3 removes B,
            // giving [A,C,D], and inserts it at 2, giving [A,C,B,D].
            if (mList.Contains(rule))
            {
                if (mList.IndexOf(rule) < index)
                {
                    index--; // Account for the existing addition BEFORE re-adding
                }

                mList.Remove(rule);
                mList.Insert(index, rule);
                return;
            }

            mList.Insert(index, rule);
            rule.Control = mControl;
        }

        public bool Contains(IMatchRule rule)
        {
            return mList.Contains(rule);
        }

        public void Remove(IMatchRule rule)
        {
            // Blueprints are cleared through the rule's current control before the rule is
            // detached, while that reference is still available. A rule not in the list is
            // ignored.
            if (mList.Contains(rule))
            {
                if (rule.Control != null)
                {
                    rule.Control.ClearCloneComponentBluePrints();
                }

                mList.Remove(rule);
                rule.Control = null;
            }
        }

        public void RemoveAt(int index)
        {
            IMatchRule rule = this[index];
            if (rule != null)
            {
                Remove(rule);
            }
        }

        public int IndexOf(IMatchRule rule)
        {
            return mList.IndexOf(rule);
        }

        public int Add(IMatchRule rule)
        {
            // A rule already present is not re-added and its Control is not reassigned, but its
            // current index is still returned.
            if (!mList.Contains(rule))
            {
                int add = mList.Add(rule);
                rule.Control = mControl;
                if (mControl != null)
                {
                    mControl.ClearCloneComponentBluePrints();
                }

                return add;
            }
            else
            {
                return mList.IndexOf(rule);
            }
        }

        public bool IsReadOnly
        {
            get { return mList.IsReadOnly; }
        }

        object IList.this[int index]
        {
            get
            {
                return mList[index];
            }
            set
            {
                // Assigns straight to the backing list and skips the Control bookkeeping done by
                // the typed indexer.
                mList[index] = value;
            }
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (IMatchRule)value);
        }

        void IList.Remove(object value)
        {
            Remove((IMatchRule)value);
        }

        bool IList.Contains(object value)
        {
            // A value that is not an IMatchRule is looked up as null, so no exception is thrown
            // here.
            return Contains(value as IMatchRule);
        }

        public void Clear()
        {
            mList.Clear();
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as IMatchRule);
        }

        int IList.Add(object value)
        {
            return Add((IMatchRule)value);
        }

        public bool IsFixedSize
        {
            get { return mList.IsFixedSize; }
        }

        public bool IsSynchronized
        {
            get { return mList.IsSynchronized; }
        }

        public int Count
        {
            get { return mList.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            mList.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return mList.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return mList.GetEnumerator();
        }
    }
}
