/*
 * Sets a name label to the local user's name each time the menu is enabled, and DebugOpen raises
 * an event wired in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class FinishMenu : MonoBehaviour
{
    #region Attributes

    [SerializeField]
    private TextMeshProUGUI userName;

    [SerializeField]
    private UnityEvent onDebugOpen = new UnityEvent();

    #endregion

    #region Methods

    #region Privates

    void OnEnable()
    {
        // The label test uses Unity's object check, so a missing label skips the update.
        if (userName && Singleton<UsersManager>.Instance.LocalUser != null)
        {
            userName.text = Singleton<UsersManager>.Instance.LocalUser.Name;
        }
    }

    #endregion

    #region Publics

    public void DebugOpen()
    {
        onDebugOpen.Invoke();
    }

    #endregion

    #endregion
}
