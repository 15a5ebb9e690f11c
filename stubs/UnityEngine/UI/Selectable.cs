// Stand-in for the Unity engine: uGUI controls (Button, Toggle, ToggleGroup, Slider, InputField, ScrollRect) that hold their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>UI controls sit on RectTransforms (as every object under a Canvas does in Unity).</summary>
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable { get; set; } = true;

		/// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
		public virtual bool IsInteractable()
		{
			return interactable && CanvasGroup.Over(this).All(g => g.interactable);
		}

		/// <summary>Active, interactable, and under no CanvasGroup that blocks raycasts: the player's input reaches it.</summary>
		internal bool Reachable()
		{
			return IsActive() && IsInteractable() && !CanvasGroup.Over(this).Any(g => !g.blocksRaycasts);
		}

		/// <summary>Takes the focus (nothing to show; an InputField starts editing).</summary>
		public virtual void Select() { }

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }

		/// <summary>
		/// The player's click: a press and release on the control, then a click, as the event system
		/// delivers them. Ignored (false) when the control is inactive, not interactable, or under a
		/// CanvasGroup that blocks no raycasts.
		/// </summary>
		public bool Press()
		{
			if (!Reachable())
				return false;
			var data = new PointerEventData(EventSystem.current);
			OnPointerDown(data);
			OnPointerUp(data);
			var click = this as IPointerClickHandler;
			if (click != null)
				click.OnPointerClick(data);
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		protected override void OnEnable() { SetToggleGroup(m_Group, false); }

		protected override void OnDisable() { SetToggleGroup(null, false); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			var oldGroup = m_Group;
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			if (setMemberValue)
				m_Group = newGroup;
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (newGroup != oldGroup && m_IsOn)
					newGroup.NotifyToggleOn(this);
			}
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			if (m_Group != null && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			if (sendCallback)
				onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		public void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
				toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

		/// <summary>Switches every other toggle of the group off, raising their onValueChanged.</summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var other in toggles.ToArray())
				if (other != toggle)
					other.isOn = false;
		}

		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public float value { get { return m_Value; } set { Set(value, true); } }

		/// <summary>The player's drag of the handle to a value; ignored (false) as Press is.</summary>
		public bool SlideTo(float position)
		{
			if (!Reachable())
				return false;
			value = position;
			return true;
		}

		/// <summary>Clamped to [min, max]; onValueChanged when it changes.</summary>
		void Set(float input, bool sendCallback)
		{
			var next = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_Value == next)
				return;
			m_Value = next;
			if (sendCallback)
				onValueChanged.Invoke(next);
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		[SerializeField] string m_Text = string.Empty;

		public TouchScreenKeyboardType keyboardType { get; set; }
		public bool isFocused { get; private set; }

		/// <summary>Setting the text raises onValueChanged when it changes, as in Unity.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				onValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>Focuses the field for editing; the edit ends (onEndEdit) when the player's typing does.</summary>
		public override void Select() { isFocused = IsActive() && IsInteractable(); }

		/// <summary>
		/// The player's typing: focuses the field, replaces its text key by key (onValueChanged for
		/// each character), then ends the edit (onEndEdit with the text). Ignored (false) when the
		/// field is inactive, not interactable, or under a CanvasGroup that blocks raycasts.
		/// </summary>
		public bool TypeText(string typed)
		{
			if (!Reachable())
				return false;
			isFocused = true;
			typed = typed ?? string.Empty;
			for (var length = 1; length <= typed.Length; length++)
				text = typed.Substring(0, length);
			text = typed;
			isFocused = false;
			onEndEdit.Invoke(m_Text);
			return true;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content;
		[SerializeField] Vector2 m_NormalizedPosition;

		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		/// <summary>Where the view is over the content, 0..1 on each axis; onValueChanged when it moves.</summary>
		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				if (m_NormalizedPosition == value)
					return;
				m_NormalizedPosition = value;
				onValueChanged.Invoke(value);
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
		}
	}
}

namespace UnityEngine
{
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
}
