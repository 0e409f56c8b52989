/*
 * Looks up the first element of a sequence that matches a condition without throwing when there is
 * none, for code that branches on whether it was found.
 */
using System;
using System.Collections.Generic;

public static class EnumerableExtensions
{
	public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T first)
	{
		foreach (T item in source)
		{
			if (predicate(item))
			{
				first = item;
				return true;
			}
		}
		first = default(T);
		return false;
	}
}
