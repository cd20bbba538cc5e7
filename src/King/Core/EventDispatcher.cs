namespace King.Core
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Hands each dispatched event to the listeners registered for its exact type.
	/// </summary>
	public class EventDispatcher
	{
		private readonly Dictionary<Type, Delegate> m_Listeners = new Dictionary<Type, Delegate>();

		public void AddListener<T>(Action<T> listener) where T : IGameEvent
		{
			Delegate current;
			m_Listeners.TryGetValue(typeof(T), out current);
			m_Listeners[typeof(T)] = Delegate.Combine(current, listener);
		}

		public void Dispatch<T>(T evt) where T : IGameEvent
		{
			Delegate listeners;
			if (m_Listeners.TryGetValue(typeof(T), out listeners) && listeners != null)
			{
				((Action<T>)listeners)(evt);
			}
		}
	}
}
