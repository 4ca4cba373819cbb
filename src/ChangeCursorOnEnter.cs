/*
 * Shows the hand cursor when the pointer enters this object, provided it has no Button or its
 * Button is interactable. The default cursor is restored on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeCursorOnEnter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    UnityEngine.UI.Button button;

    void Awake()
    {
        button = GetComponent<UnityEngine.UI.Button>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Singleton<CursorManager>.Instance && IsActive())
        {
            Singleton<CursorManager>.Instance.ShowHandCursor();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit restores the default cursor regardless of interactability, so the cursor is reset
        // even if the button was disabled while hovered.
        if (Singleton<CursorManager>.Instance)
        {
            Singleton<CursorManager>.Instance.ShowDefaultCursor();
        }
    }

    bool IsActive()
    {
        bool isActive = true;
        if (button != null)
        {
            isActive = button.interactable;
        }
        return isActive;
    }
}
