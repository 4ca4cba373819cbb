/*
 * Offers guest sign-in only in competition matchmaking. The object deactivates itself on enable
 * otherwise, and ForceGuestAuthentification checks the flag again before asking GameSparksManager
 * to authenticate a guest.
 */
using UnityEngine;

public class ForceGuest : MonoBehaviour
{
    void OnEnable()
    {
        if (!Singleton<PlayerManager>.Instance.CurrentMatchMakingInfos.IsCompetition)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    public void ForceGuestAuthentification()
    {
        if (Singleton<PlayerManager>.Instance.CurrentMatchMakingInfos.IsCompetition)
        {
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.AuthenticateGuest();
        }
        else
            Debug.Log("Guest mode isn't available in this context");
    }
}
