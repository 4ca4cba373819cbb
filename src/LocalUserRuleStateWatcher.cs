/*
 * Raises onUserState with true or false whenever the local user's rule state starts or stops
 * matching userState. The check runs each frame once the user, the level config and the scene are
 * ready.
 */
using UnityEngine;
using AlvaRen.Common.Protocol;

public class LocalUserRuleStateWatcher : MonoBehaviour
{
    [SerializeField] private UserStateIDs userState;
    /// <summary>
    /// Starts false, so nothing fires until the state first matches.
    /// </summary>
    private bool isOn;

    [SerializeField]
    private UnityEventBool onUserState = new UnityEventBool();

    public event UnityEngine.Events.UnityAction<bool> OnUserState {
        add { onUserState.AddListener (value); }
        remove { onUserState.RemoveListener (value); }
    }

    private void Update() {
        if (Singleton<UsersManager>.Instance.LocalUser != null
            && Singleton<GameplayManager>.Instance.LevelConfigLoaded
            && !Singleton<GameManager>.Instance.SceneController.IsLoading
            && isOn != (Singleton<UsersManager>.Instance.LocalUser.UserRuleState == userState))
            SetupState(!isOn);
    }

    private void SetupState(bool on) {
        isOn = on;
        onUserState.Invoke(on);
    }
}
