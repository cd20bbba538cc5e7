// Stand-in for UnityEngine.ScriptableObject: a data object outside any scene. CreateInstance calls its Awake
// and OnEnable; Destroy calls OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal bool m_EnableCalled;

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Send(so, "Awake");
			so.m_EnableCalled = true;
			Engine.Send(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}
}
