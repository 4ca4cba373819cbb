/*
 * Sprite-swap button whose Do method asks the InputManager to enable auto-tack. Hovering shows its
 * desktop tooltip and, when the button is enabled, a hand cursor; exit hides the tooltip and
 * restores the cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ToggleTack : SpriteSwapButton
{
    [SerializeField]
    private DesktopTooltip m_tooltip = null;

    /// <summary>
    /// Requests auto-tack with true; nothing happens when no InputManager exists.
    /// </summary>
    public void Do()
    {
        if (Singleton<InputManager>.Instance)
        {
            Singleton<InputManager>.Instance.TryToEnableAutoTack(true);
        }
    }

    protected override void _OnEnter(BaseEventData eventData)
    {
        base._OnEnter(eventData);    

        if (m_tooltip != null && m_tooltip.IsActive)
        {
            m_tooltip.Show();
        }

        // The cursor changes only while the button is enabled; exit restores it under the same
        // condition.
        if (Singleton<CursorManager>.Instance && IsEnabled)
        {
            Singleton<CursorManager>.Instance.ShowHandCursor();
        }
    }

    protected override void _OnExit(BaseEventData eventData)
    {
        base._OnExit(eventData);

        if (m_tooltip != null && m_tooltip.IsActive)
        {
            m_tooltip.Hide();
        }

        if (Singleton<CursorManager>.Instance && IsEnabled)
        {
            Singleton<CursorManager>.Instance.ShowDefaultCursor();
        }
    }
}
