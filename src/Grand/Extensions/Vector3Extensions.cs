namespace Grand.Extensions
{
	using UnityEngine;

	public static class Vector3Extensions
	{
		/// <summary>
		/// The screen point at the normalized position (0..1 of the screen's width and height),
		/// keeping the vector's z.
		/// </summary>
		public static Vector3 NormalizedScreenPoint(this Vector3 vector, float normalizedX, float normalizedY)
		{
			return new Vector3(Screen.width * normalizedX, Screen.height * normalizedY, vector.z);
		}
	}
}
