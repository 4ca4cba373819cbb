/*
 * Pressing X toggles a penalty on the local user, flipping both the Penalty.IsActive flag of its
 * last network state and its HasPenalty flag so the two stay in step, and logs the new state.
 * Nothing happens without a BoatStatesManager or a local user.
 */
using UnityEngine;

public class SandboxFakePenalty : MonoBehaviour
{
    #region Properties

    private User _LocalUser { get { return Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null; } }

    #endregion

    #region MonoBehaviour

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.X))
        {
            Toggle();
        }
    }

    #endregion

    public void Toggle()
    {
        if (Singleton<BoatStatesManager>.Instance == null)
        {
            return;
        }
        User localUser = _LocalUser;
        if (localUser == null)
        {
            return;
        }

        if (!localUser.BoatData.LastNetworkState.Penalty.IsActive)
        {
            localUser.BoatData.LastNetworkState.Penalty.IsActive = true;
            localUser.HasPenalty = true;
            Debug.Log("Penalty On");
        }
        else
        {
            localUser.BoatData.LastNetworkState.Penalty.IsActive = false;
            localUser.HasPenalty = false;
            Debug.Log("Penalty Off");
        }
    }
}
