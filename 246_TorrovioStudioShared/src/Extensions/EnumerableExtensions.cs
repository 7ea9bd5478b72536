/*
 * Sequence helpers: SelectAll returns the roots followed by every descendant, level by level;
 * IndexOf finds a position with an optional equality comparer.
 */
namespace Torrovio.Studio.Shared.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> SelectAll<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
        {
            if (selector is null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            IEnumerable<T> result = source.SelectAllChildren(selector);

            return source.Concat(result);
        }

        /// <summary>
        /// Builds a lazy chain with one level per recursive call, stopping at the first level with
        /// no children. Each level's selector calls are repeated every time the chain is
        /// enumerated. Example: roots [R], where R has [A,B] and A has [C], yield A, B, C;
        /// SelectAll puts R in front.
        /// </summary>
        public static IEnumerable<T> SelectAllChildren<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
        {
            if (selector is null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            IEnumerable<T> selectMany = source.SelectMany(selector);

            if (!selectMany.Any())
            {
                return selectMany;
            }

            return selectMany.Concat(SelectAllChildren(selectMany, selector));
        }

        /// <summary>
        /// Returns the zero-based position of the first match, or -1; a null comparer falls back to
        /// EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T item, IEqualityComparer<T>? comparer = null)
        {
            int index = 0;

            foreach (var itemValue in enumerable)
            {
                if ((comparer is not null && comparer
                    .Equals(itemValue, item)) || (comparer is null && EqualityComparer<T>.Default
                    .Equals(itemValue, item)))
                {
                    return index;
                }

                ++index;
            }

            return -1;
        }
    }
}
