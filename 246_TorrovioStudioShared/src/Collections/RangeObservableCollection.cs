/*
 * An observable collection that can take many items at once and raise a single Reset notification
 * instead of one Add per item. Items are written straight to the inner list through InternalAdd,
 * which derived classes override to choose where each item goes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Shared.Collections
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        #region Constructors

        public RangeObservableCollection()
            : base()
        {
        }

        public RangeObservableCollection(IEnumerable<T> collection)
            : base()
        {
            AddRange(collection);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Bypasses InsertItem, so no per-item events fire; afterwards Count, the indexer and a
        /// Reset are announced, even when items was empty. A null items argument leaves the
        /// collection untouched and raises nothing. With clear set, existing items are dropped
        /// first.
        /// </summary>
        public IEnumerable<T> AddRange(IEnumerable<T> items, bool clear = false)
        {
            if (items is null)
            {
                return this;
            }

            if (clear)
            {
                Items.Clear();
            }

            items.ForEach(i => InternalAdd(i));

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            return this;
        }
        protected virtual void InternalAdd(T item)
        {
            Items.Add(item);
        }
        #endregion
    }
}
