// Stand-in for UnityEngine.Assertions.Assert: a failed assertion is logged as an error (Unity's default,
// raiseExceptions = false).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition)
		{
			if (!condition)
				Debug.LogError("Assertion failed. Value was False" + System.Environment.NewLine + "Expected: True");
		}
	}
}
