/*
 * In Awake, hooks its same-object Button to show the lobby notifications popup, doing nothing when
 * no overlay manager exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionButtonNotifications : MonoBehaviour
{
    private Button m_button;

    private void Awake()
    {
        m_button = GetComponent<Button>();
        m_button.onClick.AddListener(_OnClick);

    }

    private void _OnClick()
    {
        LobbyPopupsOverlayManager manager = LobbyPopupsOverlayManager.Instance;
        if (manager != null)
            manager.ShowPopupNotifs();
    }
}
