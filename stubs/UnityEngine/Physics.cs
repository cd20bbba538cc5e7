// Stand-in for UnityEngine.Physics, Ray, RaycastHit and Plane. There is no physics scene: the host names what is
// under the finger by setting Physics.PointedCollider (stand-in only), and a ray cast hits that collider, if it is
// enabled, active in the hierarchy and on a layer the mask lets through. The hit point is the point on the ray
// nearest the collider's centre.
using System;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>Stand-in only: the collider under the host's pointer; null when nothing is pointed at.</summary>
		public static Collider PointedCollider { get; set; }

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			Collider pointed = PointedCollider;
			hitInfo = default(RaycastHit);
			if (pointed == null || (layerMask & (1 << pointed.gameObject.layer)) == 0)
				return false;
			return pointed.Raycast(ray, out hitInfo, maxDistance);
		}
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin => m_Origin;
		public Vector3 direction => m_Direction;
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

		public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		/// <summary>Distance along the ray to the plane; false if the ray is parallel to it or points away.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float denom = Vector3.Dot(ray.direction, m_Normal);
			float num = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Math.Abs(denom) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = num / denom;
			return enter > 0f;
		}
	}
}
