using System;
using System.Collections.Generic;


namespace Halfling.Collections
{
    /// <summary>
    /// Extension methods for ICollection.
    /// </summary>
    public static class ExtensionsICollection
    {
        /// <summary>
        /// Adds the given items to this <see cref="ICollection{T}"/>.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null) { throw new ArgumentNullException("collection"); }
            if (items == null) { throw new ArgumentNullException("items"); }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Copies the contents of this <see cref="ICollection{T}"/> to a new array of type T.
        /// </summary>
        public static T[] ToArray<T>(this ICollection<T> collection)
        {
            if (collection == null) { throw new ArgumentNullException("collection"); }

            T[] arr = new T[collection.Count];
            collection.CopyTo(arr, 0);
            return arr;
        }
    }
}
