// Stand-in for UnityEngine.MonoBehaviour: the base of the game's scripts. The engine stand-in calls their
// lifecycle methods by name (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause, OnApplicationQuit), private or public, declared anywhere in the class chain;
// coroutines and Invoke are run by the frame driver (see Engine.cs and Coroutines.cs).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_EnableCalled;
		internal bool m_Started;

		/// <summary>Runs the routine up to its first yield now; null (with an error) if the object is inactive.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.IsRunning || m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Scheduler.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.m_Done = true;
		}

		public void StopAllCoroutines() => Scheduler.StopAll(this);

		/// <summary>Calls the method of that name (no parameters) after the delay in seconds.</summary>
		public void Invoke(string methodName, float time) => Scheduler.Invoke(this, methodName, time);

		public void CancelInvoke(string methodName) => Scheduler.CancelInvoke(this, methodName);
	}
}
