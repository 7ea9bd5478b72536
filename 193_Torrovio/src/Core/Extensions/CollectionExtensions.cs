/*
 * Adds each element of a sequence to a collection in order, treating a null sequence as nothing to
 * add.
 */
namespace Torrovio.Core.Extensions
{
    using global::RaltaRix.Utils.Extensions;
    using System.Collections.Generic;

    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            items.ForEach((item) => collection.Add(item), false);
        }
    }
}
