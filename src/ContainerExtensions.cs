/*
 * Extension helpers for dictionaries, bool sequences and lists, each a thin wrapper over one LINQ
 * or collection call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ContainerExtensions
{
	public static V GetValueOrDefault<K, V>(this Dictionary<K, V> dict, K key)
	{
		if (dict.TryGetValue(key, out var value)) {
			return value;
		}
		// For a missing key this returns the type's default, such as null or 0.
		return default;
	}
	
	public static bool AllTrue(this IEnumerable<bool> source) {
		// On an empty sequence, both AllTrue and AllFalse return true.
		return source.All(x => x);
	}

	public static bool AllFalse(this IEnumerable<bool> source)
	{
		return source.All(x => !x);
	}

	public static List<T> AsList<T>(this T item)
	{
		return new List<T> { item };
	}

	public static void SetElements<T>(this List<T> destination, List<T> source)
	{
		// The list is cleared before copying, so passing the same list as both arguments leaves it
		// empty.
		destination.Clear();
		destination.AddRange(source);
	}
	
	public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
	{  
		return source.Where(x => x != null);
	}
}
