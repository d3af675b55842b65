using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
	/// Singleton that implements IEnumerable but has no items.
	/// </summary>
	public class EmptyEnumerable<T> : IEnumerable, IEnumerable<T>
	{
		private EmptyEnumerable() { }

		public static readonly EmptyEnumerable<T> Instance = new EmptyEnumerable<T>();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			yield break;
		}
	}
}
