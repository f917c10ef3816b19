// Plain stand-in for Unity's UI (Text, RawImage, Slider, Toggle, Button), its events (UnityEvent,
// UnityAction) and the pointer handler interfaces: they keep their values and call their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight,
	}

	public enum HorizontalWrapMode
	{
		Wrap,
		Overflow,
	}

	public enum VerticalWrapMode
	{
		Truncate,
		Overflow,
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in m_listeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public int pointerId { get; set; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = string.Empty;
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	public class Slider : Behaviour
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_fValue;

		public float minValue { get; set; } = 0.0f;
		public float maxValue { get; set; } = 1.0f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value
		{
			get { return m_fValue; }
			set
			{
				float clamped = Mathf.Clamp(value, minValue, maxValue);
				if (clamped != m_fValue)
				{
					m_fValue = clamped;
					onValueChanged.Invoke(m_fValue);
				}
			}
		}

		public void SetValueWithoutNotify(float input) { m_fValue = Mathf.Clamp(input, minValue, maxValue); }
	}

	public class Toggle : Behaviour, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool m_bIsOn;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_bIsOn; }
			set
			{
				if (value != m_bIsOn)
				{
					m_bIsOn = value;
					onValueChanged.Invoke(m_bIsOn);
				}
			}
		}

		public void SetIsOnWithoutNotify(bool value) { m_bIsOn = value; }

		/// <summary>
		/// Flips isOn on any click; Unity's Toggle first checks that it is active and interactable.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { isOn = !isOn; }
	}

	public class Button : Behaviour, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>
		/// Invokes onClick for any click, ignoring eventData and the button's state; Unity's Button
		/// reacts only to a left click on an active, interactable button.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }
	}
}
