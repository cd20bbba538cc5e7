namespace Grand.Util
{
	using UnityEngine;

	/// <summary>
	/// Checks that log an error when they fail and return whether they held, so the caller can
	/// bail out instead of throwing.
	/// </summary>
	public static class Assert
	{
		public static bool IsTrue(bool condition, string message)
		{
			if (!condition)
			{
				Debug.LogError("Assert failed: " + message);
			}
			return condition;
		}

		public static bool IsNotNull(object obj, string message)
		{
			return IsTrue(!IsNullObject(obj), message);
		}

		public static bool IsNull(object obj, string message)
		{
			return IsTrue(IsNullObject(obj), message);
		}

		/// <summary>
		/// Marks a value as deliberately unused.
		/// </summary>
		public static void NotUsed(object obj)
		{
		}

		/// <summary>
		/// A destroyed engine object counts as null.
		/// </summary>
		private static bool IsNullObject(object obj)
		{
			var engineObject = obj as UnityEngine.Object;
			if (!ReferenceEquals(engineObject, null))
			{
				return engineObject == null;
			}
			return obj == null;
		}
	}
}
