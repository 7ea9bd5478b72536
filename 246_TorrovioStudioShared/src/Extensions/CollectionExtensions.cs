/*
 * Small LINQ-style helpers: bulk adding to a Collection<T>, ForEach over generic and non-generic
 * sequences, a pass-through Do, a first-of-type lookup and recursive flattening. ForEach and Do
 * return their input so calls can be chained. DebuggerStepThrough makes the debugger step over all
 * of them.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Torrovio.Studio.Shared.Extensions
{
    [DebuggerStepThrough]
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds items one at a time through Add, so an ObservableCollection raises one event per
        /// item. A null items argument returns the collection unchanged.
        /// </summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            if (items is null)
            {
                return collection;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// With safe set, the sequence is copied to a list first, so the action may change the
        /// source collection while looping. The original sequence is returned, and a lazy query
        /// will run again if it is enumerated later.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration, Action<T> action, bool safe = false)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            foreach (var item in safe ? enumeration.ToList() : enumeration)
            {
                action(item);
            }

            return enumeration;
        }

        /// <summary>
        /// Non-generic version: each element is cast to T, so an element of another type throws
        /// InvalidCastException.
        /// </summary>
        public static IEnumerable ForEach<T>(this IEnumerable enumeration, Action<T> action, bool safe = false)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            foreach (var item in safe ? enumeration.Cast<T>().ToList() : enumeration)
            {
                action((T)item);
            }

            return enumeration;
        }

        public static T Do<T>(this T item, Action<T> action)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            action(item);

            return item;
        }

        /// <summary>
        /// Returns the first element that is a T, or default when there is none; null elements
        /// never match.
        /// </summary>
        public static T? FindFirst<T>(this IEnumerable enumeration)
        {
            foreach (var item in enumeration)
            {
                if (item is T)
                {
                    return (T)item;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns all source items first, then the flattened children of each item in turn,
        /// collected eagerly into one list. Example: source [R], where R has [A,B] and A has [C],
        /// gives [R, A, B, C]. A null child sequence makes ToList throw.
        /// </summary>
        public static IEnumerable<T> Flatten<T, R>(this IEnumerable<T> source, Func<T, R> recursion)
            where R : IEnumerable<T>
        {
            if (recursion is null)
            {
                throw new ArgumentNullException("recursion");
            }

            var flattened = source.ToList();

            IEnumerable<R>? items = source.Select(recursion);

            items?.ForEach(item =>
            {
                flattened.AddRange(item.Flatten(recursion));
            });

            return flattened;
        }
    }
}
