/*
 * Drives the lobby friends button. It shows the connected-friend count and the pending-invitation
 * badge from FriendManager's static counters, and refreshes them when FriendManager raises a count
 * or connection event. Once GameSparks is authenticated and the scene fade has finished, it wires
 * the click to open the friends panel for registered players or show a registration invite
 * otherwise. It also requests the connected count from the server when that count is unknown.
 * Loading the user details forces a recount three seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class FriendButtonManager : MonoBehaviour
{
    [SerializeField]
    private SocialManager socialManager = default;

    [SerializeField]
    private TextMeshProUGUI nbConnected = default;

    [SerializeField]
    private GameObject onlineContainer = default;

    [SerializeField]
    private GameObject offlineContainer = default;

    [SerializeField]
    private GameObject onlineNumNotif = default;

    [SerializeField]
    private GameObject invitationNotif = default;
    
    [SerializeField]
    private TextMeshProUGUI nbInvite = default;

    /// <summary>
    /// Prevents overlapping count requests. It is set before the request and cleared in the
    /// response.
    /// </summary>
    private bool callingGetConnectedFriendsCount = false;

    // Start is called before the first frame update
    private IEnumerator Start()
    {
        FriendManager.OnFriendshipPush += _OnFriendshipPush;
        FriendManager.OnConnectedFriendsCountUpdate += _OnConnectedFriendsCountUpdate;
        FriendManager.OnInvitationCountUpdate += _OnInvitationCountUpdate;
        FriendManager.OnFriendConnectionPush += _OnFriendConnectionPush;
        GameSparksManager.OnUserDetailsLoaded += _OnUserDetailsLoaded;
        invitationNotif.SetActive(false);
        onlineNumNotif.SetActive(false);
        UpdateDisplay();
        // The wait is needed because UpdateButtonState dereferences GameSparksManager.Instance and
        // only requests counts once authenticated.
        yield return new WaitUntil(()=>Singleton<GameSparksManager>.Instance != null && GameSparks.Core.GS.Authenticated && Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.SceneController.IsFadingDone);
        UpdateButtonState(false);
    }

    private void OnDestroy()
    {
        FriendManager.OnFriendshipPush -= _OnFriendshipPush;
        FriendManager.OnConnectedFriendsCountUpdate -= _OnConnectedFriendsCountUpdate;
        FriendManager.OnInvitationCountUpdate -= _OnInvitationCountUpdate;
        FriendManager.OnFriendConnectionPush -= _OnFriendConnectionPush;
        GameSparksManager.OnUserDetailsLoaded -= _OnUserDetailsLoaded;
        // Cancels a pending RefreshCounter so it does not run on a destroyed button.
        CancelInvoke();
    }

    private void _OnUserDetailsLoaded(PlayerDetails playerDetails)
    {
        // Invoke calls RefreshCounter by its name string after three seconds, which then forces a
        // new count request.
        Invoke("RefreshCounter", 3);
    }

    private void RefreshCounter()
    {
        UpdateButtonState(true);
    }

    private void UpdateButtonState(bool forceRefreshConnected)
    {
        if (Singleton<GameSparksManager>.Instance.IsPlayerRegistered)
        {
            // Clearing the listeners first keeps repeated calls from stacking several click
            // handlers on the button.
            GetComponent<Button>().onClick.RemoveAllListeners();
            GetComponent<Button>().onClick.AddListener(() => {
                socialManager.OpenFriend();
           });
            GetComponent<SpriteSwapButton>().IsEnabled = true;
            if (!callingGetConnectedFriendsCount)
            {
                // A negative count means it is not known yet. A request goes out only when the
                // count is unknown or a refresh is forced, and the session is authenticated.
                if (FriendManager.connectedFriendsCount < 0 || forceRefreshConnected)
                {
                    if (GameSparks.Core.GS.Authenticated)
                    {
                        callingGetConnectedFriendsCount = true;
                        Singleton<GameSparksManager>.Instance.GetConnectedFriendsCount(OnResponseConnectedFriendsCount);
                    }
                }
            }
        }
        else
        {
            GetComponent<Button>().onClick.RemoveAllListeners();
            GetComponent<Button>().onClick.AddListener(() => {
                LobbyPopupsOverlayManager.Instance.ShowPopupRegisterInvite(GameSparks.Core.GS.GSPlatform.UserId);
           });
            GetComponent<SpriteSwapButton>().IsEnabled = false;
        }
    }

    private void OnResponseConnectedFriendsCount(Services.GameSparks.ResponseGetConnectedFriendsCount response)
    {
        // Only clears the in-flight flag, whether or not the request succeeded. The response
        // content is not read here.
        callingGetConnectedFriendsCount = false;
    }

    private void _OnInvitationCountUpdate(int count)
    {
        UpdateDisplay();
    }

    private void _OnConnectedFriendsCountUpdate(int count)
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // A count of zero or below shows the offline container, and the text shows the raw value.
        // A positive invitation count shows the badge, so 3 shows as "+3".
        nbConnected.text = FriendManager.connectedFriendsCount.ToString();
        onlineContainer.SetActive(FriendManager.connectedFriendsCount > 0);
        offlineContainer.SetActive(FriendManager.connectedFriendsCount <= 0);
        invitationNotif.SetActive(FriendManager.invitationCount > 0);
        nbInvite.text = "+" + FriendManager.invitationCount.ToString();
    }

    private void _OnFriendshipPush(string _userId, string _title, string _text, string _type)
    {
        
    }

    private void _OnFriendConnectionPush(string _userId, bool _connected)
    {
        UpdateDisplay();
    }
}
