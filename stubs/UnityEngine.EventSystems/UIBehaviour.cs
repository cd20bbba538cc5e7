// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity 5.5): base of the uGUI components. Here every UI
// component brings a RectTransform when added, as UI objects under a canvas have.
namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
