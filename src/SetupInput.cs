/*
 * Wraps one text input field with an optional read-only label for an already-set value and an
 * optional minimum-length hint. Init uses the starting text to choose whether the label or the
 * field is visible, then normalizes that text and remembers it. FilledText, IsValid and IsDirty
 * build on one another: each reads the field's current text, trims it and optionally lowercases
 * it, then checks its length and whether it changed. Reset hides everything and clears the
 * remembered text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using TMPro;

[System.Serializable]
public class SetupInput {

    public TextMeshProUGUI LabelSet;
    public TextMeshProUGUI LabelMinChars;
    public TMP_InputField Input;
    [SerializeField] Shake m_shake;
    [SerializeField] bool m_shouldLowerAndTrim;
    [SerializeField] int m_minNumChars;

    string m_initText;


    public Selectable Selectable { get { return Input.GetComponent<Selectable>(); } }

    public string FilledText {
        // An empty field gives null; "  Ab " becomes "ab" when lowering is on and "Ab" otherwise.
        get { return !string.IsNullOrEmpty(Input.text) ? m_shouldLowerAndTrim ? Input.text.ToLower().Trim() : Input.text.Trim() : null; }
    }
    public bool IsValid {
        // Trimmed text shorter than the minimum fails: with a minimum of 3, "ab" is invalid and
        // "abc" is valid.
        get { string str = FilledText; return !string.IsNullOrEmpty(str) && !(str.Length < m_minNumChars); }
    }
    public bool IsDirty {
        // Invalid text never counts as changed, even when it differs from the starting text.
        get { if (!IsValid) return false; string str = FilledText; return !string.IsNullOrEmpty(str) && m_initText != str; }
    }

    public void SetNextSelectable(Selectable selectable) {
        Input.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = selectable };
    }

    public void OnMinNumChars(int minNumChars) {
        if (LabelMinChars == null)
            return;

        if (minNumChars > 0) {
            // Without a translation manager the English pattern is used, and {0} receives the
            // count.
            string str = Singleton<TranslationManager>.Instance != null ? Singleton<TranslationManager>.Instance.Get("generic_minChars_short", null, "{0} characters min.") : "{0} characters min.";
            LabelMinChars.text = string.Format(str, minNumChars);
            LabelMinChars.gameObject.SetActive(true);
        } else {
            LabelMinChars.gameObject.SetActive(false);
        }
    }

    public void Init(string initText = null, bool canEditIfSet = false, int charLimit = 0) {
        OnMinNumChars(m_minNumChars);
        Input.characterLimit = charLimit;

        bool hasLabelSet = LabelSet != null;
        if (hasLabelSet) {
            LabelSet.gameObject.SetActive(false);
        }
        Input.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(initText)) {
            if (hasLabelSet) {
                // When a label exists, canEditIfSet chooses between showing the set value as text
                // and leaving it editable in the field.
                LabelSet.gameObject.SetActive(!canEditIfSet);
                Input.gameObject.SetActive(canEditIfSet);
            } else {
                Input.gameObject.SetActive(true);
            }

            string filledText = m_shouldLowerAndTrim && initText != null ? initText.ToLower().Trim() : initText != null ? initText.Trim() : null;

            if (hasLabelSet) {
                LabelSet.text = filledText;
                Input.text = filledText;
            } else {
                Input.text = filledText;
            }

            m_initText = filledText;

            // Password values are masked in the label with one asterisk per character, while the
            // field keeps the real text.
            if (hasLabelSet && Input.contentType == TMP_InputField.ContentType.Password) {
                int numChars = filledText != null ? filledText.Length : 0;
                StringBuilder replacedText = new StringBuilder(string.Empty);
                for (int i = 0; i < numChars; i++)
                    replacedText.Append("*");
                LabelSet.text = replacedText.ToString();
            }

        } else {
            // With no starting text the field is shown empty, and any valid text entered later
            // counts as dirty.
            if (hasLabelSet) {
                LabelSet.gameObject.SetActive(false);
                LabelSet.text = null;
            }
            Input.gameObject.SetActive(true);
            Input.text = null;

            m_initText = null;
        }
    }

    public void Reset() {
        if (LabelSet != null) {
            LabelSet.gameObject.SetActive(false);
            LabelSet.text = null;
        }

        if (LabelMinChars != null) {
            LabelMinChars.gameObject.SetActive(false);
            LabelMinChars.text = null;
        }

        Input.gameObject.SetActive(false);
        Input.gameObject.SetActive(false);
        Input.text = null;
        m_initText = null;
    }

    public void Shake() {
        if (m_shake != null) {
            m_shake.Play(1f);
        }
    }
}
