// Stand-in for UnityEngine.UI.Button (Unity 5.5): a click (IPointerClickHandler, sent by the host via
// ExecuteEvents.pointerClickHandler) invokes onClick when the button is active and interactable. A button
// comes with its Image here, as the engine's default button does, so `image` (its target graphic) is set.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Image))]
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
		}

		private void Press()
		{
			if (!IsActive() || !interactable)
				return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Press();
		}
	}
}
