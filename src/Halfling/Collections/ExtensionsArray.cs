using System;
using System.Collections.Generic;
using System.Linq;


namespace Halfling.Collections
{
    /// <summary>
    /// Extension methods for arrays.
    /// </summary>
    public static class ExtensionsArray
    {
        /// <summary>
        /// Returns an IEnumerable&lt;T&gt; that iterates from the last item to the first.
        /// </summary>
        public static IEnumerable<T> Backwards<T>(this T[] array)
        {
            if (array == null) { throw new ArgumentNullException("array"); }

            for (int i = array.Length - 1; i >= 0; --i)
            {
                yield return array[i];
            }
        }
    }
}
