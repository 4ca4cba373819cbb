/*
 * Wires the required Button so a click sends the player to the lobby scene through the GameManager
 * singleton's scene controller.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MarinaButtonBack : MonoBehaviour
{
    [SerializeField] private Button m_button;

    private void Start()
    {
        if (m_button == null) {
            m_button = GetComponent<Button>();
        }

        m_button.onClick.AddListener(_OnClick);
    }

    private void OnDestroy()
    {
        if (m_button != null)
        {
            // Removes every listener on the button, not only _OnClick.
            m_button.onClick.RemoveAllListeners();
        }
    }

    private void _OnClick()
    {
        var gm = Singleton<GameManager>.Instance;
        // If the manager or the scene controller is missing, the click does nothing instead of
        // throwing.
        if (gm == null) {
            return;
        }

        var sc = gm.SceneController;
        if (sc == null) {
            return;
        }

        sc.LoadLobbyScene(true);
    }
}
