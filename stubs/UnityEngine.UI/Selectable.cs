// Stand-in for UnityEngine.UI.Selectable (Unity 5.5): interactable state and the state transition
// that subclasses (the game's ButtonWidget) override. No tint or sprite swap is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		private Transition m_Transition = Transition.ColorTint;
		private bool m_Interactable = true;
		private Graphic m_TargetGraphic;
		private SelectionState m_CurrentSelectionState = SelectionState.Normal;

		public Transition transition
		{
			get { return m_Transition; }
			set { m_Transition = value; }
		}

		// Unset, it is the graphic on the same object, as the editor sets it when the component is added (before any Awake).
		public Graphic targetGraphic
		{
			get { return m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>()); }
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
			set { m_TargetGraphic = value; }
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

		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		// The target graphic defaults to the graphic on the same object.
		protected override void Awake()
		{
			if (m_TargetGraphic == null)
				m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_CurrentSelectionState = SelectionState.Normal;
			EvaluateAndTransitionToSelectionState(true);
		}

		// An active selectable that is not interactable shows Disabled; otherwise its current state.
		private void EvaluateAndTransitionToSelectionState(bool instant)
		{
			SelectionState state = m_CurrentSelectionState;
			if (IsActive() && !IsInteractable())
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
