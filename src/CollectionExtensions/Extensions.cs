using System;
using System.Collections.Generic;
using System.Globalization;

namespace CollectionExtensions
{
	/// <summary>
	/// Typed reads from the rows CSVReader makes (boxed int, float or string cells) and small list
	/// helpers.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// The value under key as TResult; def when the key is missing, the value is null or it does
		/// not convert (a blank cell read as a number, say).
		/// </summary>
		public static TResult GetAs<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, TResult def = default(TResult))
		{
			TValue value;
			if (null == dictionary || null == key || !dictionary.TryGetValue(key, out value))
			{
				return def;
			}
			return ConvertOr((object)value, def);
		}

		public static TResult GetAs<TResult>(this IDictionary<string, object> dictionary, string key, TResult def = default(TResult))
		{
			return GetAs<string, object, TResult>(dictionary, key, def);
		}

		/// <summary> The value under key as a float, whether the cell held an int or a float. </summary>
		public static float GetAsFloat<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, float def = 0f)
		{
			return GetAs<TKey, TValue, float>(dictionary, key, def);
		}

		public static bool TryGetElementAt<T>(this IList<T> list, int index, out T value)
		{
			if (null == list || index < 0 || index >= list.Count)
			{
				value = default(T);
				return false;
			}
			value = list[index];
			return true;
		}

		public static void ForeachNoAlloc<T>(this T[] array, Action<T> action)
		{
			for (int i = 0; i < array.Length; ++i)
			{
				action(array[i]);
			}
		}

		/// <summary> A random element, drawn with the engine's random generator. </summary>
		public static T Random<T>(this IList<T> list)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		/// <summary> Fisher-Yates shuffle in place, with the engine's random generator. </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; --i)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}

		static TResult ConvertOr<TResult>(object value, TResult def)
		{
			if (value is TResult)
			{
				return (TResult)value;
			}
			if (null == value || "".Equals(value))
			{
				return def;
			}
			try
			{
				return (TResult)Convert.ChangeType(value, typeof(TResult), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return def;
			}
		}
	}
}
