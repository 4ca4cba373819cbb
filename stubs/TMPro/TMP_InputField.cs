// Stand-in for TextMeshPro (TMPro, not rebuilt): TMP_InputField. There is no on-screen keyboard or caret:
// code and tests type by setting text (which fires onValueChanged when it changes, after the character
// limit). Focus follows the EventSystem's selection: selecting the field, clicking it or ActivateInputField
// selects and focuses it (there must be an EventSystem, as in Unity); deselecting or disabling it ends the edit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] protected ContentType m_ContentType = ContentType.Standard;
		[SerializeField] protected int m_CharacterLimit;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		bool m_isFocused;

		protected TMP_InputField() { }

		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isFocused { get { return m_isFocused; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
				if (m_Text == value) return;
				m_Text = value;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || EventSystem.current == null) return;
			if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
			m_isFocused = true;
		}

		void DeactivateInputField() { m_isFocused = false; }

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
