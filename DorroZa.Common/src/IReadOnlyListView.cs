/*
 * An enumerable sequence with indexed read access, lookup by item and a count, but no mutation.
 */
using System.Collections.Generic;

namespace DorroZa.Common
{
	public interface IReadOnlyListView<T> : IEnumerable<T>
	{
		T this[int index] { get; }
		int IndexOf(T item);
		bool Contains(T item);
		int Count { get; }
	}
}
