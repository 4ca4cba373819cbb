/*
 * Turns a chat tag into something to display. It returns a translated text when TranslationManager
 * has a non-empty entry for the tag. Otherwise it returns an emoji sprite from the serialized list
 * whose asset name equals the tag. At most one out value is non-null, and the return value says
 * whether either was found.
 */
using System;
using UnityEngine;

public class ChatMessageInterpreter : Singleton<ChatMessageInterpreter>
{
    [SerializeField] private Sprite[] m_emojisSprites;

    public bool Get(string tag, out Sprite sprite, out string localizedMessage)
    {
        var translationManager = Singleton<TranslationManager>.Instance;
        if (translationManager != null)
        {
            // Trimming makes a whitespace-only translation count as missing, so it falls through
            // to the sprite lookup.
            localizedMessage = translationManager.Get(tag, string.Empty, string.Empty).Trim();

            if (!string.IsNullOrEmpty(localizedMessage))
            {
                sprite = null;
                return true;
            }
        }

        localizedMessage = null;

        sprite = _GetSprite(tag);
        return sprite != null;
    }
    
    /// <summary>
    /// Linear scan that returns the first non-null sprite whose name matches the tag exactly; a
    /// null array or no match gives null.
    /// </summary>
    private Sprite _GetSprite(string tag)
    {
        int emojiSpriteCount = m_emojisSprites?.Length ?? 0;
        for (int iReaction = 0; iReaction < emojiSpriteCount; ++iReaction)
        {
            var s = m_emojisSprites[iReaction];
            if (s != null && s.name == tag)
            {
                return s;
            }
        }

        return null;
    }
}
