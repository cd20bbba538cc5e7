using UnityEngine;

/// <summary>
/// On the hotel camera. HotelTouchManager hands it, each late update in the hotel view, the
/// position that the drag or pinch asks for (UpdatePosition); a swipe sets velocity, which keeps
/// moving the camera after the finger lifts and dies away at the rate drag. GetNormalizedZoom
/// gives the camera's distance as 0 at minZoom (nearest) to 1 at maxZoom (farthest).
/// </summary>
public class CameraHelper : MonoBehaviour
{
	/// <summary>
	/// Fraction of the swipe speed lost per second.
	/// </summary>
	public float drag = 4f;

	/// <summary>
	/// Below this speed (world units per second) the glide stops.
	/// </summary>
	[SerializeField]
	private float m_StopSpeed = 0.05f;

	public Vector3 velocity { get; set; }

	public void ResetVelocity()
	{
		velocity = Vector3.zero;
	}

	public void UpdatePosition(Vector3 cameraPos)
	{
		Vector3 currentVelocity = velocity;
		if (currentVelocity != Vector3.zero)
		{
			float dt = Time.deltaTime;
			cameraPos += currentVelocity * dt;
			currentVelocity *= Mathf.Clamp01(1f - drag * dt);
			velocity = currentVelocity.magnitude < m_StopSpeed ? Vector3.zero : currentVelocity;
		}
		transform.position = cameraPos;
	}

	public float GetNormalizedZoom()
	{
		HotelTouchManager touchManager = HotelTouchManager.Instance;
		if (null == touchManager || touchManager.maxZoom <= touchManager.minZoom)
		{
			return 0f;
		}
		// The hotel camera looks down +z at the z = 0 plane, so its distance is -z.
		float distance = -transform.position.z;
		return Mathf.Clamp01((distance - touchManager.minZoom) / (touchManager.maxZoom - touchManager.minZoom));
	}
}
