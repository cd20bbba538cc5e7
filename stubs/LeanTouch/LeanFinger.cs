// Stand-in for Lean Touch (old 2.x API, namespace Lean): LeanFinger, one finger touching the screen, as
// LeanTouch (LeanTouch.cs) updates it each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
	public class LeanFinger
	{
		/// <summary>A recorded position of the finger, with the finger's age when it was there.</summary>
		public class Snapshot
		{
			public float Age;
			internal Vector2 ScreenPosition;

			public Vector3 GetWorldPosition(float distance)
			{
				Camera camera = Camera.main;
				if (camera == null)
				{
					Debug.LogError("Failed to find camera");
					return Vector3.zero;
				}
				return camera.ScreenToWorldPoint(new Vector3(ScreenPosition.x, ScreenPosition.y, distance));
			}
		}

		internal int Index;
		internal float Age;                 // seconds since the finger went down (since it went up, once inactive)
		internal bool Set;                  // touching this frame
		internal bool LastSet;              // touching last frame
		internal bool Tap;
		internal bool Swipe;
		internal bool OverGui;
		internal Vector2 StartScreenPosition;
		internal Vector2 LastScreenPosition;

		public Vector2 ScreenPosition;
		public bool StartedOverGui;
		public int TapCount;
		/// <summary>Distance in pixels the finger has moved since it went down.</summary>
		public float TotalDeltaMagnitude;
		public List<Snapshot> Snapshots = new List<Snapshot>();

		internal bool Down { get { return Set && !LastSet; } }
		internal bool Up { get { return !Set && LastSet; } }

		/// <summary>Whether the finger is over a UI element now (the simulated input says so).</summary>
		public bool IsOverGui { get { return OverGui; } }

		/// <summary>Movement over the last LeanTouch.TapThreshold seconds, scaled by LeanTouch.ScalingFactor.</summary>
		public Vector2 ScaledSwipeDelta { get { return SwipeDelta * LeanTouch.ScalingFactor; } }

		internal Vector2 SwipeDelta
		{
			get
			{
				Vector2 from = StartScreenPosition;
				float since = Age - LeanTouch.TapThreshold;
				foreach (Snapshot s in Snapshots)
				{
					if (s.Age > since) break;
					from = s.ScreenPosition;
				}
				return ScreenPosition - from;
			}
		}

		public Ray GetRay(Camera camera = null)
		{
			if (camera == null) camera = Camera.main;
			if (camera == null)
			{
				Debug.LogError("Failed to find camera");
				return default(Ray);
			}
			return camera.ScreenPointToRay(ScreenPosition);
		}
	}
}
