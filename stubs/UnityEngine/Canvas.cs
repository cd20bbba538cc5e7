// Stand-in for UnityEngine.Canvas and CanvasGroup: nothing is drawn; the group keeps its alpha.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
