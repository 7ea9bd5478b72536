using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for sequences.
    /// </summary>
    public static class LinqExtension
    {
        /// <summary>
        /// Runs the action on each item. With safe set, the items are first copied, so that the
        /// action may change the sequence it walks.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration, Action<T> action, bool safe = false)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            foreach (T item in safe ? enumeration.ToList() : enumeration)
                action(item);
            return enumeration;
        }

        /// <summary>
        /// Runs the action on each item of an untyped sequence, taking each as a T.
        /// </summary>
        public static IEnumerable ForEach<T>(this IEnumerable enumeration, Action<T> action, bool safe = false)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            foreach (object item in safe ? enumeration.Cast<object>().ToList() : enumeration)
                action((T)item);
            return enumeration;
        }

        /// <summary>
        /// The first item that is a T, or default.
        /// </summary>
        public static T FindFirst<T>(this IEnumerable enumeration)
        {
            if (enumeration == null)
                return default(T);
            foreach (object item in enumeration)
            {
                if (item is T found)
                    return found;
            }
            return default(T);
        }

        /// <summary>
        /// The first item, or default when there is none.
        /// </summary>
        public static T FindFirst<T>(this IEnumerable<T> enumeration)
        {
            return enumeration == null ? default(T) : enumeration.FirstOrDefault();
        }

        /// <summary>
        /// Cuts the array into consecutive pieces of at most size items.
        /// </summary>
        public static IEnumerable<T[]> Split<T>(this T[] array, int size)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            if (size < 1)
                throw new ArgumentOutOfRangeException(nameof(size), size, "The size of a piece must be at least 1.");
            for (int start = 0; start < array.Length; start += size)
            {
                var piece = new T[Math.Min(size, array.Length - start)];
                Array.Copy(array, start, piece, 0, piece.Length);
                yield return piece;
            }
        }

        /// <summary>
        /// The value stored under the key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        /// <summary>
        /// The pairs as a URL query string ("?a=1&amp;b=2"), keys and values escaped; empty for no pairs.
        /// </summary>
        public static string ToQueryString(this IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null)
                return string.Empty;
            var pairs = parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)).ToList();
            return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }
    }
}
