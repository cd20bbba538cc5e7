// Stand-in for UnityEngine.YieldInstruction, WaitForSeconds, WaitForFixedUpdate and Coroutine,
// with the scheduler that runs coroutines and MonoBehaviour.Invoke calls on the simulated clock.
// A coroutine runs to its first yield when started; then: null (or any other value) resumes after the next frame's
// Update; WaitForSeconds after that many seconds; WaitForFixedUpdate at the start of the next frame; a yielded
// IEnumerator runs nested and the outer one goes on when it ends; a yielded Coroutine or AsyncOperation is waited for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Engine.Phase m_WaitPhase;
		internal int m_ReadyFrame;
		internal double m_ReadyTime;
		internal object m_WaitOn;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}
	}

	internal static class Scheduler
	{
		sealed class Invocation
		{
			public MonoBehaviour Owner;
			public string Method;
			public double Due;
			public int Frame;
			public bool Cancelled;
		}

		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine(owner, routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_Done)
					return;
				if (!more)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				Wait(c, y);
				return;
			}
		}

		static void Wait(Coroutine c, object y)
		{
			int frame = Time.frameCount;
			c.m_WaitPhase = Engine.Phase.Coroutine;
			c.m_ReadyFrame = frame + 1;
			c.m_ReadyTime = double.NegativeInfinity;
			c.m_WaitOn = null;
			switch (y)
			{
				case WaitForSeconds w:
					c.m_ReadyTime = Time.s_Time + w.m_Seconds;
					break;
				case WaitForFixedUpdate _:
					c.m_WaitPhase = Engine.Phase.Fixed;
					break;
				case Coroutine inner when !inner.m_Done:
					c.m_WaitOn = inner;
					c.m_ReadyFrame = frame;
					inner.m_Waiters.Add(c);
					break;
				case AsyncOperation op:
					c.m_WaitOn = op;
					break;
			}
		}

		// A coroutine that ends (not one stopped) lets those waiting on it go on at once.
		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			foreach (Coroutine waiter in c.m_Waiters.ToArray())
			{
				if (!waiter.m_Done && waiter.m_WaitOn == c)
					Step(waiter);
			}
		}

		internal static void Resume(Engine.Phase phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_WaitPhase != phase || Time.frameCount < c.m_ReadyFrame || Time.s_Time + 1e-6 < c.m_ReadyTime)
					continue;
				if (c.m_WaitOn is Coroutine inner && !inner.m_Done)
					continue;
				if (c.m_WaitOn is AsyncOperation op && !op.isDone)
					continue;
				Step(c);
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines)
			{
				if (c.m_Owner == (object)owner)
					c.m_Done = true;
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay)
		{
			s_Invokes.Add(new Invocation { Owner = owner, Method = method, Due = Time.s_Time + delay, Frame = Time.frameCount });
		}

		/// <summary>Cancels the owner's pending calls of that method (all of them when method is null).</summary>
		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (Invocation inv in s_Invokes)
			{
				if (inv.Owner == (object)owner && (method == null || inv.Method == method))
					inv.Cancelled = true;
			}
		}

		internal static void RunInvokes()
		{
			foreach (Invocation inv in s_Invokes.ToArray())
			{
				if (inv.Cancelled || Time.frameCount <= inv.Frame || Time.s_Time + 1e-6 < inv.Due)
					continue;
				inv.Cancelled = true;
				if (inv.Owner.m_Destroyed)
					continue;
				var method = Engine.FindMethod(inv.Owner.GetType(), inv.Method);
				if (method == null)
					Debug.LogError("Trying to Invoke method: " + inv.Owner.GetType().Name + "." + inv.Method + " couldn't be called.");
				else
					Engine.Call(inv.Owner, method, null);
			}
		}

		internal static void Compact()
		{
			s_Coroutines.RemoveAll(c => c.m_Done);
			s_Invokes.RemoveAll(i => i.Cancelled);
		}

		internal static void Clear()
		{
			s_Coroutines.Clear();
			s_Invokes.Clear();
		}
	}
}
