using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using GameSparks.Core;
using Services.GameSparks;

public class FriendLine : MonoBehaviour
{
    [SerializeField] private Image bg;
    [SerializeField] private TextMeshProUGUI pseudo;
    [SerializeField] private GameObject imageCertified;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private CountryHelper flag;
    [SerializeField] private GameObject yesButton;
    [SerializeField] private GameObject noButton;
    [SerializeField] private GameObject addFriendButton;
    [SerializeField] private GameObject deleteFriendButton;
    [SerializeField] private GameObject duelButton;
    [SerializeField] private GameObject iconConnected;
    [SerializeField] private GameObject iconDisconnected;
    [SerializeField] private CanvasGroup transparentContainer;
    [SerializeField] private GameObject mailImage;
    [SerializeField] private GameObject notifGameObject;
    [SerializeField] private GameObject m_selectionObject;

    public Friend friend;
    private FriendManager friendManager;
    private PlayerInfoCardManager infoCardManager;

    public bool IsNotifVisible
    {
        get
        {
            return notifGameObject != null && notifGameObject.activeSelf;
        }
        set
        {
            if (notifGameObject == null || notifGameObject.activeSelf == value)
                return;

            notifGameObject.SetActive(value);
        }
    }

    public void Init(FriendManager _friendManager, Friend _friend)
    {
        friendManager = _friendManager;
        infoCardManager = null;
        friend = _friend;

        IsNotifVisible = _friend.newMessages > 0;

        if (m_selectionObject != null)
            m_selectionObject.SetActive(false);

        UpdateDisplay();
    }

    public void Init(PlayerInfoCardManager _infoCardManager, Friend _friend)
    {
        infoCardManager = _infoCardManager;
        friendManager = null;
        friend = _friend;

        IsNotifVisible = _friend.newMessages > 0;

        if (m_selectionObject != null)
            m_selectionObject.SetActive(false);

        UpdateDisplay();
    }

    public void Init(Friend _friend)
    {
        friendManager = null;
        infoCardManager = null;
        friend = _friend;

        IsNotifVisible = _friend.newMessages > 0;

        if (m_selectionObject != null)
            m_selectionObject.SetActive(false);

        UpdateDisplay();
    }

    public void OnUserSelected(string userId)
    {
        if (m_selectionObject != null)
        {
            m_selectionObject.SetActive(userId != null && userId.Equals(friend?.userId));
            
            if (m_selectionObject != null && m_selectionObject.activeSelf)
                bg.enabled = false;
            else
                bg.enabled = transform.GetSiblingIndex() % 2 == 1;
        }
    }

    public void UpdateDisplay(bool deleteFriendMode = false)
    {
        bool myself = GS.Authenticated && friend.userId == GameSparksManager.Instance.playerDetails.UserId;

        if (friend.accountDeleted)
        {
            string deletedPseudo = TranslationManager.Instance != null ?
                TranslationManager.Instance.Get("displayname_account_deleted", string.Empty, "Deleted user")
                : "Deleted user";
            pseudo.richText = true;
            pseudo.text = string.Format("<i>{0}</i>", deletedPseudo);
        }
        else
        {
            pseudo.richText = false;
            pseudo.text = friend.pseudo + " " + Constants.GetSexSymbol(friend.sex);

            if (imageCertified)
                imageCertified.SetActive(friend.isCertified);
        }

        level.text = friend.level.ToString();
        if (friend.isConnected)
        {
            status.text = TranslationManager.Instance.Get("social_connected", string.Empty, string.Empty);
            transparentContainer.alpha = 1F;
        }
        else
        {
            DateTime lastConnectionDate = TimeUtils.UnixTimeToDateTime(friend.lastConnectionTS);
            TimeSpan ts = DateTime.UtcNow - lastConnectionDate;
            long durationInSeconds = ts.Ticks / TimeSpan.TicksPerSecond;
            if (durationInSeconds > 60)
            {
                status.text = TranslationManager.Instance.Get("social_disconnected", TimeUtils.FormatDuration(durationInSeconds, TranslationManager.Instance, 1, false, true, true), string.Empty);
            }
            else
            {
                status.text = TranslationManager.Instance.Get("social_justDisconnected", string.Empty, string.Empty);
            }

            transparentContainer.alpha = .5F;
        }

        flag.SetupCountry(friend.country);

        iconConnected.SetActive(friend.isConnected);
        iconDisconnected.SetActive(!friend.isConnected);

        if (yesButton)
            yesButton.SetActive(friend.isInvitation);

        if (noButton)
            noButton.SetActive(friend.isInvitation);

        if (duelButton)
        {
            bool duelServerSetting = false;
            if (GameManager.Instance != null && GameManager.Instance.ServerSettingsResponse != null)
                duelServerSetting = GameManager.Instance.ServerSettingsResponse.serverSettings.Features.duel;
            duelButton.SetActive(friendManager != null && !friend.isInvitation && !deleteFriendMode && friend.isConnected && duelServerSetting && !myself && GameSparksManager.Instance.IsPlayerRegistered);
        }

        if (deleteFriendButton)
            deleteFriendButton.SetActive(deleteFriendMode);

        bool addFriend = false;
        if (!friend.isFriend)
            addFriend = true;
        if (friend.invited ||
            friend.blocked ||
            friend.isInvitation ||
            myself)
            addFriend = false;

        if (addFriendButton)
            addFriendButton.SetActive(addFriend);

        if (m_selectionObject != null && m_selectionObject.activeSelf)
            bg.enabled = false;
        else
            bg.enabled = transform.GetSiblingIndex() % 2 == 1;

        if (mailImage)
            mailImage.SetActive(false);
    }

    public void ClickOnBubbleButton()
    {
        if (!string.IsNullOrEmpty(friend.userId))
        {
            if (PlayerInfoCardManager.Instance)
            {
                PlayerInfoCardManager.Instance.Show(friend.userId);
            }    
        }
    }

    public void ClickOnYesButton()
    {
        if (friendManager)
        {
            friendManager.AcceptFriendRequest(this);
        }
    }

    public void ClickOnNoButton()
    {
        if (friendManager)
        {
            friendManager.DenyFriendRequest(this);
        }
    }

    public void ClickOnAddFriendButton()
    {
        if (!GameSparksManager.Instance.IsPlayerRegistered)
        {
            if (infoCardManager)
                infoCardManager.Hide();
            LobbyPopupsOverlayManager.Instance.ShowPopupRegisterInvite(GS.GSPlatform.UserId);
            return;
        }
        GameSparksManager.Instance.Friendship(OnFriendship, friend.userId, "invite", OnFriendship, null);
    }

    public void ClickOnDuelButton()
    {
        if (friendManager)
        {
            friendManager.SendDuelRequest(this);
        }
    }

    private void OnFriendship(ResponseFriendship response)
    {
        if (response.IsValid)
        {
            friend.invited = true;
            UpdateDisplay();
        }
    }

    public void ClickOnDeleteFriendButton()
    {
        if (friendManager)
        {
            friendManager.DeleteFriend(this);
        }
    }
}
