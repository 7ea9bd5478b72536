/*
 * Keeps an observable collection ordered by the items' own IComparable<T> implementation. Single
 * inserts and bulk adds both pick their position with a linear scan in GetItemIndex. Update moves
 * an item whose sort key changed, which raises a Move notification rather than a remove and an
 * add.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torrovio.Studio.Shared.Collections
{
    public class SortedObservableCollection<T> : RangeObservableCollection<T>, IComparer, IComparer<T>
        where T : class
    {
        #region Constructors

        public SortedObservableCollection()
            : base()
        {
        }

        public SortedObservableCollection(IEnumerable<T> collection)
            : base()
        {
            AddRange(collection);
        }

        #endregion
        #region IComperer implementation

        /// <summary>
        /// Non-generic bridge: both arguments are cast to T before comparing.
        /// </summary>
        public int Compare(object? x, object? y)
        {
            return Compare((T?)x, (T?)y);
        }

        /// <summary>
        /// Returns 0 when either side lacks IComparable&lt;T&gt;, or when both are the same
        /// reference; otherwise the result is x.CompareTo(y).
        /// </summary>
        public int Compare(T? x, T? y)
        {
            if (x is not IComparable<T> i1 || y is not IComparable<T> i2)
            {
                return 0;
            }

            if (i1 == i2)
            {
                return 0;
            }

            return i1.CompareTo(y);
        }

        #endregion
        #region Methods

        /// <summary>
        /// The index the caller passes is replaced, so Insert(0, x) and Add(x) put x in the same
        /// place.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            index = GetItemIndex(item, true);

            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        /// <summary>
        /// Only moves items already in the collection; any other item is ignored. Call it after
        /// changing a value the ordering depends on.
        /// </summary>
        public void Update(T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var indexOfItem = IndexOf(item);

            if (indexOfItem >= 0)
            {
                int index = GetItemIndex(item, false);

                if (index != indexOfItem)
                {
                    Move(indexOfItem, index);
                }
            }
        }

        protected override void InternalAdd(T item)
        {
            Items.Insert(GetItemIndex(item, true), item);
        }

        /// <summary>
        /// Scans for the first position whose item compares greater than or equal to the given
        /// item, passing over the item itself. For a new 4 in [1,3,5], the scan stops at 5 and
        /// returns 2. When an existing item is passed earlier in the scan, the result steps back
        /// one, because Move removes it first. Example: updating 1 to 4 in [1,3,5] stops at 5 (i =
        /// 2) and returns 1, which gives [3,4,5].
        /// </summary>
        private int GetItemIndex(T item, bool isNewItem)
        {
            bool seen = false;
            int i = 0;

            for (; i < Count; i++)
            {
                T listItem = this[i];

                if (listItem == item)
                {
                    seen = true;
                }
                else if (Compare(listItem, item) >= 0)
                {
                    break;
                }
            }

            if (isNewItem)
            {
                // If a new item is already present by reference and the scan runs off the end, the
                // result is Count - 1 rather than Count.
                return seen ? i == Count ? i - 1 : i : i;
            }

            return seen ? i > 0 ? i - 1 : i : i;
        }

        #endregion
    }
}
