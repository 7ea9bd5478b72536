/*
 * A linked list of bindable models with a cursor that moves forward or backward and wraps at
 * either end. Moving clears IsSelected on the item it leaves, then marks the item it lands on as
 * expanded and selected. The cursor is kept twice: as a node for the item, and as a 1-based index
 * reported through PropertyChanged. Move keeps the two in step.
 */
using System.ComponentModel;
using System.IO;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.Shared.Collections
{
    public class NavigatableCollection<T> : LinkedList<T>, INotifyPropertyChanged
        where T : ModelBindableBase
    {
        #region Fields

        /// <summary>
        /// 1-based cursor position; it starts at 0, meaning no item has been reached yet.
        /// </summary>
        private int mCurrentIndex;
        private LinkedListNode<T>? mCurrentItem;

        #endregion
        #region Properties

        public T? CurrentItem => mCurrentItem?.Value;

        public int CurrentIndex
        {
            get => mCurrentIndex;
            // Wraps instead of failing: a value past Count becomes 1 and a value below 1 becomes
            // Count. With Count 3, 4 becomes 1 and 0 becomes 3; on an empty list, Clear's 0 stays
            // 0.
            private set
            {
                if (value > Count)
                {
                    mCurrentIndex = 1;
                }
                else if (value < 1)
                {
                    mCurrentIndex = Count;
                }
                else
                {
                    mCurrentIndex = value;
                }

                RaisePropertyChanged(nameof(CurrentIndex));
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Does nothing on an empty list. With no current node, Next starts at First and Previous
        /// at Last. This matches the index wrap, where 0+1 is 1 and 0-1 wraps to Count. At either
        /// end, the null Next or Previous falls back to First or Last the same way.
        /// </summary>
        public void Move(NavigationDirection direction)
        {
            if (Count == 0)
            {
                return;
            }

            if (mCurrentItem is not null)
            {
                mCurrentItem.Value.IsSelected = false;
            }

            switch (direction)
            {
                case NavigationDirection.Next:
                    mCurrentItem = mCurrentItem?.Next ?? First;
                    CurrentIndex++;
                    break;
                case NavigationDirection.Previous:
                    mCurrentItem = mCurrentItem?.Previous ?? Last;
                    CurrentIndex--;
                    break;
                default:
                    throw new InvalidDataException("Invalid direction");
            }

            // The node cannot be null here: the list has items, so First and Last both exist.
            mCurrentItem!.Value.IsExpanded = true;
            mCurrentItem.Value.IsSelected = true;
        }

        /// <summary>
        /// Hides LinkedList.Clear to also reset the index, so the reset happens only when Clear is
        /// called through this type.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            CurrentIndex = 0;
        }

        #endregion
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Throws for a null or empty name, so a single notification for all properties cannot be
        /// raised through this method.
        /// </summary>
        protected internal virtual void RaisePropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
