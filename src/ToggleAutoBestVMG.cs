/*
 * Sprite-swap button that shows its desktop tooltip on pointer enter and hides it on exit, and
 * that uses a hand cursor while hovered as long as the button is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class ToggleAutoBestVMG : SpriteSwapButton
{
    [SerializeField]
    private DesktopTooltip m_tooltip = null;

    protected override void _OnEnter(BaseEventData eventData)
    {
        base._OnEnter(eventData);

        if (m_tooltip != null && m_tooltip.IsActive)
        {
            m_tooltip.Show();
        }

        // The cursor changes only while the button is enabled, so a disabled button keeps the
        // default cursor; exit restores the cursor under the same condition.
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
