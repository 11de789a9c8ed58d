// Stand-in for the maker's helper library (namespace Ixsara.Collections), written from this
// program's calls.
// Covers: ObservableCollection<T>.AddOrReplace(T, Func<T, bool>), Replace(T, T), AddRange(IEnumerable<T>),
// ICollection<T>.AddRanges(params IEnumerable<T>[]) and IDictionary<TKey, TValue>.AddOrReplace(TKey, TValue).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixsara.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Replaces the first item that <paramref name="match"/> accepts (one Replace
        /// notification), or adds <paramref name="item"/> when none does.
        /// </summary>
        public static void AddOrReplace<T>(this ObservableCollection<T> collection, T item, Func<T, bool> match)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (match(collection[i]))
                {
                    collection[i] = item;
                    return;
                }
            }
            collection.Add(item);
        }

        /// <summary>
        /// Puts <paramref name="newItem"/> where <paramref name="oldItem"/> is, raising one
        /// Replace notification. Throws ArgumentOutOfRangeException when oldItem is not there.
        /// </summary>
        public static void Replace<T>(this ObservableCollection<T> collection, T oldItem, T newItem)
        {
            collection[collection.IndexOf(oldItem)] = newItem;
        }

        /// <summary>
        /// Adds the items one by one, so listeners get an Add notification for each (never a
        /// Reset).
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds the items of each range in turn.
        /// </summary>
        public static void AddRanges<T>(this ICollection<T> collection, params IEnumerable<T>[] ranges)
        {
            foreach (var range in ranges)
            {
                foreach (var item in range)
                {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Sets the value for the key, adding the key when it is new.
        /// </summary>
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
