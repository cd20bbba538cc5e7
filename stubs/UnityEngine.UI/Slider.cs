// Stand-in for UnityEngine.UI.Slider (Unity 5.5, default range 0..1): setting value clamps it and,
// when it changes, raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		private float m_Value;
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float newValue = Math.Clamp(value, 0f, 1f);
				if (m_Value == newValue)
					return;
				m_Value = newValue;
				m_OnValueChanged.Invoke(newValue);
			}
		}
	}
}
