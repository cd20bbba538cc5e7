// Stand-in for Lean Touch (old 2.x API, namespace Lean): LeanTouch, the static touch state and the static
// delegate fields the game subscribes to (fields, not events: the game assigns null to them).
// Input comes from the stand-in-only driver below (SimulateTap, SimulateDrag), which the host calls; each
// frame (UnityEngine.Engine.FrameUpdate) the fingers are updated and, per finger, OnFingerDown, OnFingerUp,
// OnFingerTap and OnFingerSwipe are raised, then OnMultiTap, OnSoloDrag, OnMultiDrag and OnPinch; the game only
// clears the other delegate fields, so they are never raised. A finger stays in Fingers during the frame it goes
// up. When the engine stand-in's clock is seen to have gone back (Engine.Reset), simulated input and fingers from
// before are dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
	public class LeanTouch : MonoBehaviour
	{
		internal const float TapThreshold = 0.2f;    // seconds: longest tap; also the swipe window
		internal const float SwipeThreshold = 50f;   // scaled pixels

		public static LeanTouch Instance;
		public static List<LeanFinger> Fingers = new List<LeanFinger>();
		public static List<LeanFinger> InactiveFingers = new List<LeanFinger>();

		public static Vector2 DragDelta;
		public static Vector2 SoloDragDelta;
		public static Vector2 MultiDragDelta;
		public static float TwistDegrees;
		public static float TwistRadians;
		public static float PinchScale = 1f;

		public static Action<LeanFinger> OnFingerDown;
		public static Action<LeanFinger> OnFingerSet;
		public static Action<LeanFinger> OnFingerUp;
		public static Action<LeanFinger> OnFingerDrag;
		public static Action<LeanFinger> OnFingerTap;
		public static Action<LeanFinger> OnFingerSwipe;
		public static Action<LeanFinger> OnFingerHeldDown;
		public static Action<LeanFinger> OnFingerHeldSet;
		public static Action<LeanFinger> OnFingerHeldUp;
		public static Action<int> OnMultiTap;
		public static Action<Vector2> OnDrag;
		public static Action<Vector2> OnSoloDrag;
		public static Action<Vector2> OnMultiDrag;
		public static Action<float> OnPinch;
		public static Action<float> OnTwistDegrees;
		public static Action<float> OnTwistRadians;

		/// <summary>Reference DPI / screen DPI; the stand-in's screen has no DPI, so 1.</summary>
		public static float ScalingFactor { get { return 1f; } }

		public static Vector2 GetCenterOfFingers()
		{
			return Average(f => f.ScreenPosition);
		}

		public static Vector2 GetLastCenterOfFingers()
		{
			return Average(f => f.LastScreenPosition);
		}

		static Vector2 Average(Func<LeanFinger, Vector2> pick)
		{
			if (Fingers == null || Fingers.Count == 0) return Vector2.zero;
			float x = 0f, y = 0f;
			foreach (LeanFinger f in Fingers)
			{
				Vector2 p = pick(f);
				x += p.x;
				y += p.y;
			}
			return new Vector2(x / Fingers.Count, y / Fingers.Count);
		}

		// ---- Stand-in only: simulated input, driven by the host ----

		sealed class ScriptedTouch
		{
			internal LeanFinger finger;
			internal readonly Queue<Vector2> positions = new Queue<Vector2>();
			internal int overGuiPoints;   // the first points played are over the UI
			internal int played;
		}

		static readonly List<ScriptedTouch> s_Touches = new List<ScriptedTouch>();
		static int s_HighestFingerCount;
		static bool s_GestureTapped;
		static int s_LastFrame;

		static LeanTouch()
		{
			UnityEngine.Engine.FrameUpdate += UpdateFingers;
		}

		/// <summary>Stand-in only: a finger goes down at the position next frame and up the frame after.</summary>
		public static void SimulateTap(Vector2 screenPosition)
		{
			Simulate(new[] { screenPosition }, 0);
		}

		/// <summary>Stand-in only: a finger goes down at from, moves evenly to reach to after the given number
		/// of frames (at least 1), and goes up the frame after. With overGuiPoints, the finger is over a UI element
		/// for the path's first overGuiPoints points (the press included) and over the world after them, as a
		/// drag from a UI control into the scene.</summary>
		public static void SimulateDrag(Vector2 from, Vector2 to, int frames, int overGuiPoints = 0)
		{
			Vector2[] path = new Vector2[frames + 1];
			for (int i = 0; i <= frames; i++)
			{
				float t = (float)i / frames;
				path[i] = new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
			}
			Simulate(path, overGuiPoints);
		}

		/// <summary>Stand-in only: whether simulated input is still being played.</summary>
		public static bool IsSimulating { get { return s_Touches.Count > 0; } }

		static void CheckEngineReset()
		{
			int frame = Time.frameCount;
			if (frame < s_LastFrame)
			{
				s_Touches.Clear();
				if (Fingers != null) Fingers.Clear();
				if (InactiveFingers != null) InactiveFingers.Clear();
				s_HighestFingerCount = 0;
				s_GestureTapped = false;
			}
			s_LastFrame = frame;
		}

		static void Simulate(Vector2[] path, int overGuiPoints)
		{
			CheckEngineReset();
			ScriptedTouch touch = new ScriptedTouch { overGuiPoints = overGuiPoints };
			foreach (Vector2 p in path) touch.positions.Enqueue(p);
			s_Touches.Add(touch);
		}

		static void UpdateFingers()
		{
			CheckEngineReset();
			if (Fingers == null || InactiveFingers == null) return;
			float dt = Time.unscaledDeltaTime;

			// Fingers that went up last frame become inactive; inactive ones keep ageing (for TapCount).
			for (int i = Fingers.Count - 1; i >= 0; i--)
			{
				LeanFinger f = Fingers[i];
				if (f.Set) continue;
				Fingers.RemoveAt(i);
				f.Age = 0f;
				InactiveFingers.Add(f);
			}
			foreach (LeanFinger f in InactiveFingers) f.Age += dt;
			if (s_Touches.Count == 0 && Fingers.Count == 0) return;

			foreach (ScriptedTouch touch in s_Touches.ToArray())
			{
				if (touch.positions.Count > 0) Press(touch, touch.positions.Dequeue(), dt);
				else
				{
					Release(touch.finger, dt);
					s_Touches.Remove(touch);
				}
			}

			int count = Fingers.Count;
			if (count > s_HighestFingerCount) s_HighestFingerCount = count;
			ComputeGestures();
			try
			{
				RaiseEvents();
			}
			catch (Exception e)
			{
				// As in the engine: an exception in a handler ends this frame's touch update and is logged.
				Debug.LogException(e);
			}
		}

		static void RaiseEvents()
		{
			foreach (LeanFinger f in Fingers.ToArray())
			{
				if (f.Down) Raise(OnFingerDown, f);
				if (f.Up)
				{
					Raise(OnFingerUp, f);
					if (f.Tap)
					{
						s_GestureTapped = true;
						Raise(OnFingerTap, f);
					}
					if (f.Swipe) Raise(OnFingerSwipe, f);
				}
			}

			bool allUp = Fingers.TrueForAll(f => !f.Set);
			if (allUp)
			{
				if (s_GestureTapped && OnMultiTap != null) OnMultiTap(s_HighestFingerCount);
				s_GestureTapped = false;
				s_HighestFingerCount = 0;
			}
			if (SoloDragDelta != Vector2.zero && OnSoloDrag != null) OnSoloDrag(SoloDragDelta);
			if (MultiDragDelta != Vector2.zero && OnMultiDrag != null) OnMultiDrag(MultiDragDelta);
			if (PinchScale != 1f && OnPinch != null) OnPinch(PinchScale);
		}

		static void Press(ScriptedTouch touch, Vector2 position, float dt)
		{
			LeanFinger f = touch.finger;
			if (f == null)
			{
				// A new touch soon after another one's release continues that finger's tap count.
				f = InactiveFingers.Find(x => x.Age <= TapThreshold);
				if (f != null) InactiveFingers.Remove(f);
				else f = new LeanFinger();
				touch.finger = f;
				f.Index = NextIndex();
				f.Age = 0f;
				f.Set = false;
				f.Tap = false;
				f.Swipe = false;
				f.StartScreenPosition = position;
				f.ScreenPosition = position;
				f.TotalDeltaMagnitude = 0f;
				f.Snapshots.Clear();
				f.StartedOverGui = touch.overGuiPoints > 0;
				Fingers.Add(f);
			}
			else f.Age += dt;
			f.OverGui = touch.played++ < touch.overGuiPoints;
			f.LastSet = f.Set;
			f.Set = true;
			f.LastScreenPosition = f.ScreenPosition;
			f.ScreenPosition = position;
			f.TotalDeltaMagnitude += (position - f.LastScreenPosition).magnitude;
			f.Snapshots.Add(new LeanFinger.Snapshot { Age = f.Age, ScreenPosition = position });
		}

		static void Release(LeanFinger f, float dt)
		{
			if (f == null) return;
			f.Age += dt;
			f.LastSet = f.Set;
			f.Set = false;
			f.LastScreenPosition = f.ScreenPosition;
			if (f.Age <= TapThreshold && f.TotalDeltaMagnitude * ScalingFactor < SwipeThreshold)
			{
				f.Tap = true;
				f.TapCount++;
			}
			else f.TapCount = 0;
			f.Swipe = f.ScaledSwipeDelta.magnitude >= SwipeThreshold;
		}

		static int NextIndex()
		{
			int index = 0;
			while (Fingers.Exists(f => f.Index == index)) index++;
			return index;
		}

		static void ComputeGestures()
		{
			int count = Fingers.Count;
			Vector2 center = GetCenterOfFingers();
			Vector2 lastCenter = GetLastCenterOfFingers();
			DragDelta = count > 0 ? center - lastCenter : Vector2.zero;
			SoloDragDelta = count == 1 ? DragDelta : Vector2.zero;
			MultiDragDelta = count > 1 ? DragDelta : Vector2.zero;
			PinchScale = 1f;
			if (count > 1)
			{
				float now = 0f, last = 0f;
				foreach (LeanFinger f in Fingers)
				{
					now += (f.ScreenPosition - center).magnitude;
					last += (f.LastScreenPosition - lastCenter).magnitude;
				}
				if (now > 0f && last > 0f) PinchScale = now / last;
			}
		}

		static void Raise(Action<LeanFinger> handler, LeanFinger finger)
		{
			if (handler != null) handler(finger);
		}
	}
}
