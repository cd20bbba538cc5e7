// Stand-in for UnityEngine.Gizmos (editor debug drawing): nothing is drawn.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
