/*
 * Reimplements a few LINQ element and counting queries over IEnumerable<T> so the code works
 * without System.Linq. Each method rejects a null source first. It then takes a fast path when the
 * source already exposes an indexer or a stored count, and otherwise walks an enumerator that a
 * using block disposes. The methods share no state, so each call stands alone.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace RaltaRix.Translators.DotNet.WPF.Utilities
{
    public class DotNetv20Helper
    {
        /// <summary>
        /// Returns the final element. An empty list does not return default; it falls through to
        /// the exception at the end of the method.
        /// </summary>
        public static TSource Last<TSource>(IEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // An IList lets the last element be read by index in constant time instead of walking
            // the whole sequence.
            IList<TSource> list = source as IList<TSource>;
            if (list != null)
            {
                int count = list.Count;
                if (count > 0)
                {
                    return list[count - 1];
                }
            }
            else
            {
                using (IEnumerator<TSource> iterator = source.GetEnumerator())
                {
                    if (iterator.MoveNext())
                    {
                        TSource current;
                        // current is overwritten on every step, so when MoveNext finally fails it
                        // holds the final element; for 3, 5, 7 it ends holding 7.
                        do
                        {
                            current = iterator.Current;
                        }
                        while (iterator.MoveNext());
                        return current;
                    }
                }
            }
            // Reached both for an empty list and for an empty enumerated sequence.
            throw new InvalidOperationException("DotNetv20Helper.Last: IEnumerable contains no elements");
        }

        /// <summary>
        /// Unlike Last, an empty source returns default(TSource) (null for reference types, zero
        /// for numbers) instead of throwing.
        /// </summary>
        public static TSource FirstOrDefault<TSource>(IEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            IList<TSource> list = source as IList<TSource>;
            if (list != null)
            {
                if (list.Count > 0)
                {
                    return list[0];
                }
            }
            else
            {
                using (IEnumerator<TSource> enumerator = source.GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        return enumerator.Current;
                    }
                }
            }
            return default(TSource);
        }

        public static TSource ElementAt<TSource>(IEnumerable<TSource> source, int index)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // For lists the range check is left to the list's own indexer, so a negative or
            // too-large index raises whatever that indexer throws.
            IList<TSource> list = source as IList<TSource>;
            if (list != null)
            {
                return list[index];
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                // index counts down as elements pass, so index 2 returns the third element after
                // two decrements; running out of elements means the index was past the end.
                while (enumerator.MoveNext())
                {
                    if (index == 0)
                    {
                        return enumerator.Current;
                    }
                    index--;
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Prefers a stored Count from the generic or the non-generic ICollection before falling
        /// back to enumerating every element.
        /// </summary>
        public static int Count<TSource>(IEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            ICollection<TSource> genericCollection = source as ICollection<TSource>;
            if (genericCollection != null)
            {
                return genericCollection.Count;
            }
            ICollection collection = source as ICollection;
            if (collection != null)
            {
                return collection.Count;
            }
            int count = 0;
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // checked makes a sequence longer than int.MaxValue throw OverflowException
                    // rather than wrap to a negative count.
                    count = checked(count+1);
                }
            }
            return count;
        }
    }
}
