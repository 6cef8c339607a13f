// Engine stand-in: UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField) holding their values and raising their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler {
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable() {
			return interactable;
		}

		public virtual void Select() {
			EventSystem es = EventSystem.current;
			if (es == null || es.alreadySelecting) return;
			es.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
	}

	public class ToggleGroup : UIBehaviour {
		readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		public void RegisterToggle(Toggle toggle) {
			if (!toggles.Contains(toggle)) toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) {
			toggles.Remove(toggle);
		}

		/// <summary>
		/// No check here that the toggle belongs to this group; Unity throws an ArgumentException
		/// for a toggle not in the group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle) {
			foreach (Toggle t in toggles.ToArray()) if (t != toggle) t.isOn = false;
		}

		public bool AnyTogglesOn() {
			return toggles.Exists(t => t.isOn);
		}
	}

	public class Toggle : Selectable, IPointerClickHandler {
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group {
			get { return m_Group; }
			set {
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group == null) return;
				m_Group.RegisterToggle(this);
				if (m_IsOn) m_Group.NotifyToggleOn(this);
			}
		}

		public bool isOn {
			get { return m_IsOn; }
			set {
				if (m_IsOn == value) return;
				if (!value && m_Group != null && !m_Group.allowSwitchOff) {
					m_IsOn = false;
					bool anyOn = m_Group.AnyTogglesOn();
					m_IsOn = true;
					if (!anyOn) return;
				}
				m_IsOn = value;
				if (value && m_Group != null) m_Group.NotifyToggleOn(this);
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_MinValue, m_MaxValue = 1f, m_Value;
		bool m_WholeNumbers;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue {
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value); }
		}

		public float maxValue {
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		public bool wholeNumbers {
			get { return m_WholeNumbers; }
			set { m_WholeNumbers = value; Set(m_Value); }
		}

		public virtual float value {
			get { return m_Value; }
			set { Set(value); }
		}

		public float normalizedValue {
			get { return m_MaxValue == m_MinValue ? 0f : Math.Clamp((m_Value - m_MinValue) / (m_MaxValue - m_MinValue), 0f, 1f); }
			set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * value; }
		}

		void Set(float v) {
			v = Math.Clamp(v, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = MathF.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable {
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value, m_Size = 0.2f;

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
		public int numberOfSteps { get; set; }

		public float value {
			get {
				if (numberOfSteps > 1) return MathF.Round(m_Value * (numberOfSteps - 1)) / (numberOfSteps - 1);
				return m_Value;
			}
			set {
				float v = Math.Clamp(value, 0f, 1f);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(this.value);
			}
		}

		public float size {
			get { return m_Size; }
			set { m_Size = Math.Clamp(value, 0f, 1f); }
		}
	}

	public class InputField : Selectable, IPointerClickHandler {
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		string m_Text = "";
		bool m_AllowInput;
		int m_Caret;

		public Text textComponent;
		public int characterLimit;
		/// <summary>
		/// contentType and lineType are only stored; no text is typed here, whereas Unity checks
		/// typed characters and newlines against them.
		/// </summary>
		public ContentType contentType;
		public LineType lineType;
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		[Obsolete("onValueChange has been renamed to onValueChanged")]
		public OnChangeEvent onValueChange {
			get { return onValueChanged; }
			set { onValueChanged = value; }
		}

		public string text {
			get { return m_Text; }
			set {
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (m_Text == v) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				m_Caret = Math.Min(m_Caret, v.Length);
				onValueChanged.Invoke(v);
			}
		}

		public bool isFocused {
			get { return m_AllowInput; }
		}

		public int caretPosition {
			get { return m_Caret; }
			set { m_Caret = Math.Clamp(value, 0, m_Text.Length); }
		}

		/// <summary>
		/// shift is ignored and no selection is made; in Unity, with shift, only the selection end
		/// moves to the end of the text.
		/// </summary>
		public void MoveTextEnd(bool shift) {
			m_Caret = m_Text.Length;
		}

		/// <summary>
		/// Only sets focus and the caret; unlike Unity, no text can be typed into the field
		/// afterwards.
		/// </summary>
		public void ActivateInputField() {
			if (!IsActive() || !IsInteractable()) return;
			m_AllowInput = true;
			m_Caret = m_Text.Length;
		}

		public void DeactivateInputField() {
			if (!m_AllowInput) return;
			m_AllowInput = false;
			m_Caret = 0;
			onEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) {
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData) {
			DeactivateInputField();
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}
	}
}
