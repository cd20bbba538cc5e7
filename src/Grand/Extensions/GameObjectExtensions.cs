namespace Grand.Extensions
{
	using UnityEngine;

	public static class GameObjectExtensions
	{
		/// <summary>
		/// Puts the object (and, if recursive, every object under it) on the layer, except those
		/// whose current layer is in ignoreLayerMask.
		/// </summary>
		public static void SetLayerIndexRecursively(this GameObject gameObject, int layer, bool recursive, int ignoreLayerMask)
		{
			if ((ignoreLayerMask & (1 << gameObject.layer)) == 0)
			{
				gameObject.layer = layer;
			}
			if (!recursive)
			{
				return;
			}
			Transform transform = gameObject.transform;
			for (int i = 0; i < transform.childCount; ++i)
			{
				transform.GetChild(i).gameObject.SetLayerIndexRecursively(layer, true, ignoreLayerMask);
			}
		}
	}
}
