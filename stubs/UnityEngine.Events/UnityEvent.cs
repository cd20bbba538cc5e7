// Stand-in for UnityEngine.Events.UnityEventBase, UnityEvent and UnityEvent<T0> (Unity 5.5):
// runtime listeners added with AddListener, called in order by Invoke. Persistent (inspector-wired)
// listeners are not modelled; the host calls those handlers itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> m_Calls = new List<Delegate>();

		protected void AddCall(Delegate call)
		{
			if (call != null)
				m_Calls.Add(call);
		}

		// Listeners added or removed while invoking take effect from the next Invoke.
		protected Delegate[] PrepareInvoke()
		{
			return m_Calls.ToArray();
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }

		public void Invoke()
		{
			foreach (var call in PrepareInvoke())
				((UnityAction)call)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }

		public void Invoke(T0 arg0)
		{
			foreach (var call in PrepareInvoke())
				((UnityAction<T0>)call)(arg0);
		}
	}
}
