// Stand-in for UnityEngine.UI's InputField: the text (cut to characterLimit), focus that starts on select or
// submit and ends on deselect, submit or DeactivateInputField (then onEndEdit), onValueChanged on every change.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, ISubmitHandler, IDisplayedText
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		[SerializeField] int m_CharacterLimit;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		bool focused, replaceOnType;

		public string text { get => m_Text; set => SetText(value); }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public string displayedText => m_Text;

		void SetText(string input)
		{
			input = input ?? "";
			if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit) input = input.Substring(0, m_CharacterLimit);
			if (input == m_Text) return;
			m_Text = input;
			m_OnValueChanged.Invoke(m_Text);
		}

		/// <summary>Focus: typing goes in, the first key replacing the whole text (it starts selected).</summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || focused) return;
			focused = replaceOnType = true;
		}

		public void DeactivateInputField()
		{
			if (!focused) return;
			focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

		/// <summary>Return starts editing a field that is not focused and ends the edit of one that is.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (focused) DeactivateInputField(); else ActivateInputField();
		}

		/// <summary>Host helper: types s key by key into the field (focusing it first; the first key replaces the selected
		/// text; keys past characterLimit are dropped; onValueChanged per key), then ends the edit as Return does.</summary>
		public void HostType(string s)
		{
			ActivateInputField();
			if (!focused) return;
			foreach (char ch in s ?? "")
			{
				string before = replaceOnType ? "" : m_Text;
				replaceOnType = false;
				if (m_CharacterLimit > 0 && before.Length >= m_CharacterLimit) continue;
				SetText(before + ch);
			}
			DeactivateInputField();
		}
	}
}
