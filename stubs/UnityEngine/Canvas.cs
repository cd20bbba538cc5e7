// Stand-in for UnityEngine.Canvas and CanvasGroup: nothing is drawn; the group keeps its alpha and input flags.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}
