/*
 * Predicate-based search and removal over an IList. Loops that remove items run from the last
 * index down, so items that shift after a removal have already been visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NExtensions
{
	public static class IListExtensions
	{
		public static void RemoveAll<T>(this IList<T> list, Predicate<T> predicate)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i])) list.RemoveAt(i);
			}
		}

		public static int IndexOf<T>(this IList<T> list, Predicate<T> predicate)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (predicate(list[i])) return i;
			}
			return -1;
		}
		
		public static int LastIndexOf<T>(this IList<T> list, Predicate<T> predicate)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i])) return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Yields matching indexes from highest to lowest, lazily, reading the list only as the
		/// sequence is enumerated.
		/// </summary>
		public static IEnumerable<int> IndexesOf<T>(this IList<T> list, Predicate<T> predicate)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i])) yield return i;
			}
		}

		/// <summary>
		/// Removes items in the reverse of the given order: for 1, 3 it removes index 3 and then
		/// index 1.
		/// </summary>
		public static void RemoveAt<T>(this IList<T> list, IEnumerable<int> indexesProcessedInReverseOrder)
		{
			foreach (var i in indexesProcessedInReverseOrder.Reverse())
				list.RemoveAt(i);
		}
	}
}
