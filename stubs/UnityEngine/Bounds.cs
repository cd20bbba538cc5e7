// Stand-in for UnityEngine.Bounds (axis-aligned box struct): the members the game and the stand-in's colliders use.
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center => m_Center;
		public Vector3 size => m_Extents * 2f;
		public Vector3 extents => m_Extents;
		public Vector3 min => m_Center - m_Extents;
		public Vector3 max => m_Center + m_Extents;

		public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
	}
}
