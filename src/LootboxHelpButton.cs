/*
 * Toggles an explanation bubble when the attached button is clicked: a shown bubble is hidden,
 * otherwise it shows translated text with a built-in fallback sentence.
 */
using UnityEngine;

/// <summary>
/// Component handling help bubble for the lootbox button.
/// </summary>
[RequireComponent(typeof(SpriteSwapButton))]
public class LootboxHelpButton : MonoBehaviour
{
    private const string DEFAULT_EXPLANATION = "A can with mysterious content, but always well-filled...";

    // Params.
    [SerializeField] private Bubble m_bubble = null;

    // Members.
    private SpriteSwapButton m_button;

    private void Start()
    {
        m_button = GetComponent<SpriteSwapButton>();
        // Bound directly on the button's onClick, paired with the removal in OnDestroy.
        m_button.Button.onClick.AddListener(_OnClick);
    }

    private void OnDestroy()
    {
        if (m_button != null)
        {
            m_button.Button.onClick.RemoveListener(_OnClick);
        }
    }

    private void _OnClick()
    {
        // Check state.
        if (m_bubble.IsShowing)
        {
            m_bubble.Hide();
            return;
        }

        TranslationManager translationManager = Singleton<TranslationManager>.Instance;
        // Without a TranslationManager the default text is used; it is also passed as the lookup
        // fallback.
        string text = translationManager != null ? translationManager.Get("shop_lootbox_explanation", string.Empty, DEFAULT_EXPLANATION) : DEFAULT_EXPLANATION;

        // Showing.
        m_bubble.Show(null, text);
    }
}
