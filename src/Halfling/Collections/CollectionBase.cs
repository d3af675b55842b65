using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Base for collections that supply their own storage; Contains and CopyTo walk the
    /// enumerator.
    /// </summary>
    public abstract class CollectionBase<T> : ICollection<T>
    {
        public abstract int Count { get; }

        public abstract IEnumerator<T> GetEnumerator();

        public abstract void Add(T item);

        public abstract void Clear();

        public abstract bool Remove(T item);

        /// <summary>
        /// Compares with the default equality of T.
        /// </summary>
        public bool Contains(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            foreach (T i in this)
            {
                if (comparer.Equals(i, item)) { return true; }
            }
            return false;
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            foreach (T i in this)
            {
                array[arrayIndex++] = i;
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
