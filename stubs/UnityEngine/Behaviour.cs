// Stand-in for UnityEngine.Behaviour: a component that can be enabled or disabled. For a MonoBehaviour on a
// running object, enabling calls OnEnable (and Start before its next Update), disabling calls OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && gameObject.IsRunning)
				{
					if (value)
						Engine.Activate(gameObject);
					else
						Engine.Disable(mb);
				}
			}
		}

		public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && gameObject.activeInHierarchy;
	}
}
