/*
 * Sprite-swap button that trims the sails while it is held: a press sends TryToTrimSails(true) and
 * a release sends false, each only when the base class's pointer status agrees. Hovering shows the
 * tooltip and a hand cursor, and exit hides and restores them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ToggleTrim : SpriteSwapButton
{
    [SerializeField]
    private DesktopTooltip m_tooltip = null;

    protected override void _OnUp(BaseEventData eventData)
    {
        // The base handler runs first so that m_pointerStatus already reflects the release;
        // stopping is sent only if the pointer is no longer down.
        base._OnUp(eventData);    

        if (!m_pointerStatus.Down && Singleton<InputManager>.Instance != null)
        {
            Singleton<InputManager>.Instance.TryToTrimSails(false);
        }
    }

    protected override void _OnDown(BaseEventData eventData)
    {
        // Likewise, trimming starts only once the base handler has marked the pointer as down.
        base._OnDown(eventData);    

        if (m_pointerStatus.Down && Singleton<InputManager>.Instance != null)
        {
            Singleton<InputManager>.Instance.TryToTrimSails(true);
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
