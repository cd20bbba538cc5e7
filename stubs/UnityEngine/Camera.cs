// Stand-in for UnityEngine.Camera: no rendering; keeps the settings the game reads and does the screen/world
// projection with a plain pinhole (or orthographic) model over the full Screen, from the camera's Transform
// (the camera looks along its local +z).
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

		/// <summary>The first enabled, active camera tagged "MainCamera"; if none is tagged, the first enabled one.</summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera cam in FindObjectsOfType<Camera>())
				{
					if (cam == null || !cam.isActiveAndEnabled)
						continue;
					if (cam.gameObject.CompareTag("MainCamera"))
						return cam;
					if (first == null)
						first = cam;
				}
				return first;
			}
		}

		static float aspect => (float)Screen.width / Screen.height;

		/// <summary>Copies the settings and the transform's position and rotation of another camera.</summary>
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			nearClipPlane = other.nearClipPlane;
			cullingMask = other.cullingMask;
			backgroundColor = other.backgroundColor;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		/// <summary>Screen pixels (z = distance along the view direction) to a world point.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float nx = position.x / Screen.width * 2f - 1f;
			float ny = position.y / Screen.height * 2f - 1f;
			float h = HalfHeight;
			float scale = orthographic ? 1f : position.z;
			var local = new Vector3(nx * h * aspect * scale, ny * h * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		/// <summary>A world point to screen pixels; z is its distance along the view direction.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight;
			float scale = orthographic ? 1f : local.z;
			if (scale == 0f)
				scale = 1e-6f;
			float nx = local.x / (h * aspect * scale);
			float ny = local.y / (h * scale);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}

		/// <summary>The ray from the near plane through a screen point (its z is ignored).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
