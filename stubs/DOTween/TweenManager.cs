// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): the update loop of DOTween's hidden component.
// Not a DOTween type. It hooks onto the engine stand-in's per-frame event (UnityEngine.Engine.FrameUpdate)
// and advances every playing root tween by Time.deltaTime (simulated, scaled time). Tweens created during an
// update start at the next one. As in DOTween's safe mode, a tween whose target was destroyed, or whose
// getter/setter throws, is killed without completing; an exception inside a callback is logged and the
// loop goes on. Engine.Reset ends the run the tweens belonged to: when the clock is seen to have gone back, the
// tweens left from before are dropped without callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	internal static class TweenManager
	{
		static readonly List<Tween> s_Active = new List<Tween>();
		static readonly List<Tween> s_ToDespawn = new List<Tween>();
		static bool s_Updating;
		static int s_LastFrame;

		static TweenManager()
		{
			UnityEngine.Engine.FrameUpdate += Update;
		}

		static void CheckEngineReset()
		{
			int frame = UnityEngine.Time.frameCount;
			if (frame < s_LastFrame)
			{
				foreach (Tween t in s_Active) t.active = false;
				s_Active.Clear();
				s_ToDespawn.Clear();
			}
			s_LastFrame = frame;
		}

		internal static void Add(Tween t)
		{
			CheckEngineReset();
			s_Active.Add(t);
		}

		internal static void RemoveFromActive(Tween t)
		{
			s_Active.Remove(t);
		}

		internal static List<Tween> ActiveRootTweens()
		{
			return s_Active.FindAll(t => t.active && !t.isSequenced);
		}

		static void Update()
		{
			CheckEngineReset();
			if (s_Active.Count == 0) return;
			float dt = UnityEngine.Time.deltaTime;
			Tween[] snapshot = s_Active.ToArray();
			s_Updating = true;
			try
			{
				foreach (Tween t in snapshot)
				{
					if (!t.active || t.isSequenced) continue;
					if (t.TargetLost())
					{
						Kill(t);
						continue;
					}
					try
					{
						t.Advance(dt);
					}
					catch (Exception)
					{
						// Safe mode: a getter or setter that fails (a lost target) kills the tween.
						Kill(t);
					}
				}
			}
			finally
			{
				s_Updating = false;
			}
			Tween[] done = s_ToDespawn.ToArray();
			s_ToDespawn.Clear();
			foreach (Tween t in done) Kill(t);
		}

		/// <summary>Kills a completed tween: at the end of the running update, else now.</summary>
		internal static void Despawn(Tween t)
		{
			if (t.isSequenced) return;
			if (s_Updating) s_ToDespawn.Add(t);
			else Kill(t);
		}

		internal static void Kill(Tween t)
		{
			if (!t.active) return;
			t.active = false;
			t.isPlaying = false;
			s_Active.Remove(t);
			Sequence s = t as Sequence;
			if (s != null) s.DeactivateNested();
		}

		internal static void Invoke(TweenCallback callback)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}
}
