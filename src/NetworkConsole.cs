/*
 * Connects the console log view to Unity's log events for as long as this object exists. Every
 * frame, it shows the room view button only while the network manager reports being in a room.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkConsole : MonoBehaviour
{
    [SerializeField]
    private NetworkConsoleLogView logView;

    [SerializeField]
    private Button roomViewButton;

    void Awake()
    {
        if (logView != null)
        {
            logView.RegisterLogCallback();
        }
    }

    void OnDestroy()
    {
        if (logView != null)
        {
            logView.UnregisterLogCallback();
        }
    }

    void Update()
    {
        if (roomViewButton)
        {
            roomViewButton.gameObject.SetActive(Singleton<NetworkManager>.Instance.InRoom);
        }
    }
}
