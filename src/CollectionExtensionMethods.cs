using System;
using System.Collections.Generic;

/// <summary>
/// CollectionExtensions.Extensions in the global namespace, for the files that call GetAs,
/// TryGetElementAt, Random or Shuffle without importing CollectionExtensions. Being global, these
/// are found before the imported ones, so no call is ambiguous.
/// </summary>
public static class CollectionExtensionMethods
{
	public static TResult GetAs<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, TResult def = default(TResult))
	{
		return CollectionExtensions.Extensions.GetAs(dictionary, key, def);
	}

	public static TResult GetAs<TResult>(this IDictionary<string, object> dictionary, string key, TResult def = default(TResult))
	{
		return CollectionExtensions.Extensions.GetAs(dictionary, key, def);
	}

	public static float GetAsFloat<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, float def = 0f)
	{
		return CollectionExtensions.Extensions.GetAsFloat(dictionary, key, def);
	}

	public static bool TryGetElementAt<T>(this IList<T> list, int index, out T value)
	{
		return CollectionExtensions.Extensions.TryGetElementAt(list, index, out value);
	}

	public static void ForeachNoAlloc<T>(this T[] array, Action<T> action)
	{
		CollectionExtensions.Extensions.ForeachNoAlloc(array, action);
	}

	public static T Random<T>(this IList<T> list)
	{
		return CollectionExtensions.Extensions.Random(list);
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		CollectionExtensions.Extensions.Shuffle(list);
	}
}
