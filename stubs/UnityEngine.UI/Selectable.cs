// Stand-in for UnityEngine.UI.Selectable (Unity 5.5): interactable state and the state transition
// that subclasses (the game's ButtonWidget) override. No tint or sprite swap is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			ColorTint
		}

		protected enum SelectionState
		{
			Normal,
			Disabled
		}

		private Transition m_Transition = Transition.ColorTint;
		private bool m_Interactable = true;
		private Graphic m_TargetGraphic;

		public Transition transition
		{
			get { return m_Transition; }
			set { m_Transition = value; }
		}

		// The target graphic is the graphic on the same object, as the editor sets it when the component is added.
		public Image image
		{
			get { return (m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>())) as Image; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				EvaluateAndTransitionToSelectionState(false);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EvaluateAndTransitionToSelectionState(true);
		}

		// An active selectable that is not interactable shows Disabled; otherwise Normal.
		private void EvaluateAndTransitionToSelectionState(bool instant)
		{
			SelectionState state = SelectionState.Normal;
			if (IsActive() && !m_Interactable)
				state = SelectionState.Disabled;
			DoStateTransition(state, instant);
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		// No event system here: nothing tracks the selected object.
		public virtual void Select()
		{
		}
	}
}
