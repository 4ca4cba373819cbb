/*
 * Returns the player straight to the lobby through the network manager, logging an error when none
 * exists.
 */
using UnityEngine;

public class LeaveRegattaDirectNoPopupProxy : MonoBehaviour
{
    public void DirectToMenu()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.ReturnToLobby();
        }
        else
        {
            Debug.LogError("No NetworkManager available");
        }
    }
}
