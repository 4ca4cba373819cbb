/*
 * Switches a social panel between three views that exclude each other: a chat container, a friend
 * container and a private chat screen. It also owns a separate loading overlay and error popups.
 * Each Open method first asks CanOpen, which refuses while the game's panic mode is on. Otherwise
 * it activates this object, sets both containers and opens or closes the private chat screen, so
 * only the requested view stays up. HideAll turns everything off except the loading overlay, which
 * only ShowLoading and HideLoading touch.
 */
using UnityEngine;

public class SocialManager : MonoBehaviour
{
    [SerializeField] private GameObject chatContainer;
    [SerializeField] private GameObject friendContainer;
    [SerializeField] private GameObject loadingContainer;
    [SerializeField] private ScreenPrivateChat m_privateChatScreen;

    public void OpenChat()
    {
        if (!CanOpen())
        {
            return;
        }
        gameObject.SetActive(true);
        chatContainer.SetActive(true);
        friendContainer.SetActive(false);
        m_privateChatScreen.Close();
    }

    public void OpenFriend()
    {
        if (!CanOpen())
        {
            return;
        }
        gameObject.SetActive(true);
        chatContainer.SetActive(false);
        friendContainer.SetActive(true);
        m_privateChatScreen.Close();
    }

    /// <summary>
    /// targetUserId defaults to null and is passed to the private chat screen unchanged.
    /// </summary>
    public void OpenPrivateChat(string targetUserId = null)
    {
        if (!CanOpen())
        {
            return;
        }
        gameObject.SetActive(true);
        chatContainer.SetActive(false);
        friendContainer.SetActive(false);
        m_privateChatScreen.Open(targetUserId);
    }

    /// <summary>
    /// While panic mode is enabled this shows a translated popup, with a fallback text for the
    /// message, and returns false; callers then leave the panel as it was.
    /// </summary>
    private bool CanOpen()
    {
        if (GameManager.Instance.IsPanicModeEnabled)
        {
            GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title"),
                TranslationManager.Instance.Get("error_panic_mode_enabled", "Please come back later"),
                null, false);

            return false;
        }
        return true;
    }

    public void HideAll()
    {
        gameObject.SetActive(false);
        chatContainer.SetActive(false);
        friendContainer.SetActive(false);
        m_privateChatScreen.Close();
    }

    public void ShowLoading()
    {
        loadingContainer.SetActive(true);
    }

    public void HideLoading()
    {
        loadingContainer.SetActive(false);
    }

    /// <summary>
    /// Called when an error occurs in the social system, it can be pretty much anything.
    /// </summary>
    public void ShowErrorMessage(string errorMessage = "")
    {
        // A null or empty message falls back to the translated generic error text; any other
        // message is shown verbatim under the title.
        if (string.IsNullOrEmpty(errorMessage))
        {
            GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title"),
                TranslationManager.Instance.Get("error_generic"),
                null,
                true);
        }
        else
        {
            GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title", "", "ERROR"), errorMessage, null, true);
        }
    }
}
