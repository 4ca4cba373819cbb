/*
 * Shows a force-start button only to a private race host or an arena master, and wires it to the
 * matching NetworkManager call. The button is hidden for good once the race leaves the Pending
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameAdmin : MonoBehaviour
{
    [SerializeField]
    private Button forceStartButton = null;

    #region MONOBEHAVIOUR

    private void Start()
    {
        if (forceStartButton != null)
        {
            forceStartButton.gameObject.SetActive(false);
            // Both listeners are removed before one is added, so only one of the two handlers from
            // this component stays attached.
            forceStartButton.onClick.RemoveListener(OnForceStartPrivate);
            forceStartButton.onClick.RemoveListener(OnForceStartArena);

            var playerManager = Singleton<PlayerManager>.Instance;
            if (playerManager != null)
            {
                // Private race hosting is checked first, so an arena master who is also the
                // private host gets the private handler.
                if (playerManager.LastIsPrivateRaceHost)
                {
                    forceStartButton.gameObject.SetActive(true);
                    forceStartButton.onClick.AddListener(OnForceStartPrivate);
                }
                else if (playerManager.isMasterOfArena)
                {
                    forceStartButton.gameObject.SetActive(true);
                    forceStartButton.onClick.AddListener(OnForceStartArena);
                }
            }
        }
    }

    public void OnForceStartPrivate()
    {
        // Without a NetworkManager instance, pressing the button does nothing.
        if (Singleton<NetworkManager>.Instance != null)
        {
            Singleton<NetworkManager>.Instance.ForceStartRoom();
        }
    }

    public void OnForceStartArena()
    {
        if (Singleton<NetworkManager>.Instance != null)
        {
            Singleton<NetworkManager>.Instance.StartArena();
        }
    }
    
    private void Update()
    {
        if (forceStartButton != null && forceStartButton.gameObject.activeInHierarchy)
        {
            // Once the race leaves Pending the button is hidden for good; nothing shows it
            // again.
            if (Singleton<GameplayManager>.Instance.RaceState != AlvaRen.Common.Protocol.RaceStateIDs.Pending)
            {
                forceStartButton.gameObject.SetActive(false);
            }
        }
    }

    #endregion
}
