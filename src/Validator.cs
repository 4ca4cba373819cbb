/*
 * Enables the validation button only while every configured input passes its check, and checks
 * again every frame. A text field must be non-empty and, after lowercasing and trimming, hold a
 * valid email address or at least MinNumChars characters. A toggle must be on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Validator : MonoBehaviour
{
    [System.Serializable]
    public class Input
    {
        public TMP_InputField TMP_InputField;
        public Toggle Toggle;
        public int MinNumChars = 3;
    }

    [SerializeField]
    private Input[] m_inputs;

    [SerializeField]
    private Button m_validationButton;

    private void Update()
    {
        int length = m_inputs != null ? m_inputs.Length : 0;
        Input input;
        bool isValid = true;
        for (int i = 0; i < length; i++)
        {
            input = m_inputs[i];
            // Entries with neither a field nor a toggle are skipped, so a null or empty array
            // leaves the button interactable.
            if (input == null || (input.TMP_InputField == null && input.Toggle == null))
            {
                continue;
            }

            if (!_CheckInput(input))
            {
                isValid = false;
                break;
            }
        }

        m_validationButton.interactable = isValid;
    }

    private bool _CheckInput(Input input)
    {
        // A field takes precedence, so an entry with both a field and a toggle checks only the
        // field. For example, "  ab " trims to "ab" and fails the default minimum of 3.
        if (input.TMP_InputField != null)
        {
            string text = input.TMP_InputField.text;

            //Always invalidate if the string is null or empty.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            text = text.ToLower().Trim();

            if (input.TMP_InputField.contentType == TMP_InputField.ContentType.EmailAddress)
            {
                return RegexUtils.IsValidEmail(text);
            }
            else
            {
                return text.Length >= input.MinNumChars;
            }
        }
        else if (input.Toggle != null)
        {
            return input.Toggle.isOn;
        }

        return true;
    }
}
