using System;
using System.Collections.Generic;


/// <summary>
/// Extension class containing custom methods for Lists.
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Searches an array for a given value using an <see cref="ComparisonComparer{T}"/>.
	/// </summary>
	public static int BinarySearch<T>(this List<T> list, T item, Func<T, T, int> compare)
	{
		// The list must be sorted in the order compare defines. A negative result is the bitwise
		// complement of the insertion index.
		var comparer = new ComparisonComparer<T>(compare);	
		return list.BinarySearch(item, comparer);
	}
	public static int BinarySearch<T>(this List<T> list, Func<T, int> compare)
		where T : class
	{	
		Func<T, T, int> comparer = (a, b) => compare(a);
		// The item argument is null, and the wrapped comparison ignores it. compare judges each
		// probed element against the sought position alone.
		return list.BinarySearch(default(T), comparer);
	}
	
	public static T BinarySearchOrDefault<T>(this List<T> list, T item, Func<T, T, int> compare)
	{
		int index = list.BinarySearch(item, compare);
		// A not-found result returns default(T), which cannot be told apart from a stored default.
		return index >= 0? list[index] : default(T);
	}
	
	/// <summary>
	/// Indices come out unsorted: the found index first, then descending below it, then ascending
	/// above it. The result is empty when nothing matches. Requires a sorted list.
	/// </summary>
	public static List<int> BinarySearchMultiple<T>(this List<T> list, T item, Func<T, T, int> compare)
	{
		// Get all ranking items that have equal rank to any others
		// Start by finding any instance with the correct rank.  If the found
		// index has a rank above the one searched for, return it. Otherwise,
		// walk outward from that index until there is a ranking that is less than
		// the ranking currently being searched for. Store all of these values and
		// return them as collection.
		
		List<int> results = new List<int>();
		
		int foundIndex = list.BinarySearch(item, compare);
		
		// If we found anything
		if (foundIndex >= 0)
		{
			results.Add(foundIndex);
			
			// Search downward
			int i = foundIndex;
			while (--i >= 0)
			{
				int r = compare(list[i], item);
				// Downward stops at the first element ordered before item; upward stops at the
				// first one ordered after it.
				if (r < 0) break;
				
				results.Add(i);
			}
			
			// Search upward
			int maxCount = list.Count;
			i = foundIndex;
			while (++i < maxCount)
			{
				int r = compare(list[i], item);
				if (r > 0) break;
				
				results.Add(i);
			}
		}
		
		return results;
	}
}
