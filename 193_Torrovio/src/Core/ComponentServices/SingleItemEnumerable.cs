using System.Collections;
using System.Collections.Generic;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// An enumerable holding exactly one item.
    /// </summary>
    public class SingleItemEnumerable<T> : IEnumerable<T>
    {
        private readonly T mItem;

        public SingleItemEnumerable(T item)
        {
            mItem = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return mItem;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
