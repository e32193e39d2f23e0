// Stand-in for UnityEngine.UI's Slider: a value kept inside [minValue, maxValue] (whole numbers if asked),
// onValueChanged when it changes, the fill rect's anchor following it, left/right arrows stepping it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] RectTransform m_FillRect;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
		public float value { get => m_Value; set => Set(value); }
		public float normalizedValue
		{
			get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
			set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
		}
		public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }

		protected virtual void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			UpdateVisuals();
			m_OnValueChanged.Invoke(v);
		}

		void UpdateVisuals()
		{
			if (m_FillRect == null) return;
			m_FillRect.anchorMin = new Vector2(0, m_FillRect.anchorMin.y);
			// The fill always grows from the left and left/right always step the value, because
			// this stub has no direction; Unity's Slider also handles reversed and vertical
			// sliders, and keeps left/right only when horizontal.
			m_FillRect.anchorMax = new Vector2(normalizedValue, m_FillRect.anchorMax.y);
		}

		// A horizontal slider with automatic navigation keeps left/right for itself.
		public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
		public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();

		public override void OnMove(AxisEventData eventData)
		{
			float step = m_WholeNumbers ? 1 : (m_MaxValue - m_MinValue) * 0.1f;
			if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) Set(value - step);
			else if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) Set(value + step);
			else base.OnMove(eventData);
		}
	}
}
