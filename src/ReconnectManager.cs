/*
 * Shows and hides a reconnection overlay with an optional popup message and loading text, and
 * returns the player to the lobby on cancel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(DontDestroyOnLoad))]
public class ReconnectManager : Singleton<ReconnectManager>
{
    [SerializeField] private GameObject container;
    [SerializeField] private GameObject popupContainer;
    [SerializeField] private TextMeshProUGUI popupMessage;
    [SerializeField] private TextMeshProUGUI loadingMessage;

    
    protected override void OnAwake()
    {
        base.OnAwake();
    }

    /// <summary>
    /// An empty popup message hides the popup panel and an empty loading message clears the loading
    /// text, so each call fully replaces the previous contents.
    /// </summary>
    public void Show( string _popupMessage = null, string _loadingMessage = null )
    {
        if ( container.activeSelf == false )
        {
            container.SetActive(true);
        }


        if (!string.IsNullOrEmpty(_popupMessage))
        {
            popupContainer.SetActive(true);
            popupMessage.text = _popupMessage;
        }
        else
        {
            popupContainer.SetActive(false);
        }

        if (!string.IsNullOrEmpty(_loadingMessage))
        {
            loadingMessage.text = _loadingMessage;
        }
        else
        {
            loadingMessage.text = string.Empty;
        }
    }

    public void Hide()
    {
        if (container.activeSelf == true)
        {
            container.SetActive(false);
        }
    }

    /// <summary>
    /// Only asks NetworkManager to return to the lobby; it does not hide the overlay itself.
    /// </summary>
    public void OnCancel()
    {
        NetworkManager.Instance.ReturnToLobby();
    }
}
