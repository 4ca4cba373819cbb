/*
 * Show empties the card, makes it visible with the loading indicator on, and sends two server
 * requests, one for the card and one for the first page of friends. Each callback carries the user
 * id it was sent for. Hide and every new Show change m_userId, so a reply for a stale id is
 * dropped. The card reply fills the labels and keeps the response in m_card, which decides whether
 * the invite button shows. An invite hides the button at once and, on success, marks the kept card
 * as invited.
 */
using System.Collections.Generic;
using Services.GameSparks;
using TMPro;
using UnityEngine;

/// <summary>
/// The info card of another player: the server card (name, country, level, ratings, status) and
/// the first page of that player's friends, one FriendLine per friend. From the card the local
/// player can invite the shown player as a friend.
/// </summary>
public class PlayerInfoCardManager : Singleton<PlayerInfoCardManager>
{
	/// <summary>
	/// Only page 1 is requested with this size, so friends beyond that page are never listed.
	/// </summary>
	private const int FriendsPageSize = 20;

	[Header("Containers")]
	[SerializeField]
	private GameObject m_cardContainer = null;
	[SerializeField]
	private GameObject m_loading = null;

	[Header("Display")]
	[SerializeField]
	private TextMeshProUGUI m_labelName = null;
	[SerializeField]
	private TextMeshProUGUI m_labelCountry = null;
	[SerializeField]
	private TextMeshProUGUI m_labelLevel = null;
	[SerializeField]
	private TextMeshProUGUI m_labelElo = null;
	[SerializeField]
	private TextMeshProUGUI m_labelRankElo = null;
	[SerializeField]
	private TextMeshProUGUI m_labelRankTalririx = null;
	[SerializeField]
	private TextMeshProUGUI m_labelDescription = null;
	[SerializeField]
	private TextMeshProUGUI m_labelFriendsCount = null;
	[SerializeField]
	private TextMeshProUGUI m_labelError = null;
	[SerializeField]
	private GameObject m_iconCertified = null;
	[SerializeField]
	private GameObject m_iconConnected = null;

	[Header("Friends")]
	[SerializeField]
	private FriendLine m_friendLinePrefab = null;
	[SerializeField]
	private Transform m_friendsListContent = null;

	[Header("Buttons")]
	[SerializeField]
	private SpriteSwapButton m_buttonInvite = null;
	[SerializeField]
	private SpriteSwapButton m_buttonClose = null;

	private string m_userId;
	private ResponseInfoCard m_card;
	private List<FriendLine> m_friendLines = new List<FriendLine>();

	protected override void OnAwake()
	{
		base.OnAwake();

		if (m_buttonClose != null)
		{
			m_buttonClose.Button.onClick.AddListener(Hide);
		}
		if (m_buttonInvite != null)
		{
			m_buttonInvite.Button.onClick.AddListener(_OnClickInvite);
		}

		// The card starts hidden until a Show call.
		_SetVisible(false);
	}

	/// <summary>
	/// Opens the card and asks the server for it; the local player has no card of their own.
	/// </summary>
	public void Show(string userId)
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		// An empty id or a missing server manager returns before anything changes, so the card
		// stays as it was.
		if (string.IsNullOrEmpty(userId) || gameSparksManager == null)
		{
			return;
		}

		PlayerDetails playerDetails = gameSparksManager.playerDetails;
		// The local player's own id also returns without opening the card or sending a request.
		if (playerDetails != null && playerDetails.UserId == userId)
		{
			return;
		}

		m_userId = userId;
		m_card = null;
		// Labels and friend lines of the previous player are cleared before the new requests go
		// out, so two players' data never mix on the card.
		_Clear();
		_SetVisible(true);
		_SetLoading(true);

		// The two replies may arrive in either order. Only the card reply turns the loading
		// indicator off, and the friends reply never waits for it.
		gameSparksManager.GetInfoCard((response) => _OnInfoCard(userId, response), userId);
		gameSparksManager.GetFriendsList((response) => _OnFriendsList(userId, response), userId, 1, FriendsPageSize);
	}

	public void Hide()
	{
		m_userId = null;
		m_card = null;
		_Clear();
		_SetVisible(false);
	}

	private void _OnInfoCard(string userId, ResponseInfoCard response)
	{
		// A reply for a card closed or replaced meanwhile is dropped.
		if (userId != m_userId)
		{
			return;
		}

		_SetLoading(false);

		if (response == null || !response.IsValid || response.HasError)
		{
			// Shows the server's RC error message when there is one, otherwise the translated
			// generic message.
			_SetText(m_labelError, response != null && response.HasRCError ? response.RCError.Message : _Translate("error_generic", "An error occurred"));
			return;
		}

		m_card = response;
		_SetText(m_labelName, response.name);
		// The country name falls back to the country code when the name is empty.
		_SetText(m_labelCountry, !string.IsNullOrEmpty(response.countryName) ? response.countryName : response.countryCode);
		_SetText(m_labelLevel, response.XP != null ? response.XP.level.ToString() : null);
		_SetText(m_labelElo, response.elo != null ? response.elo.points.ToString() : null);
		// A rank of 0 or less shows "-". For example, rankELO 0 gives "-" and rankELO 12 gives
		// "12".
		_SetText(m_labelRankElo, response.rankELO > 0 ? response.rankELO.ToString() : "-");
		_SetText(m_labelRankTalririx, response.rankTALRIRIX > 0 ? response.rankTALRIRIX.ToString() : "-");
		_SetText(m_labelDescription, response.description);
		_SetText(m_labelFriendsCount, response.friendsCount.ToString());

		if (m_iconCertified != null)
		{
			m_iconCertified.SetActive(response.isCertified);
		}
		if (m_iconConnected != null)
		{
			m_iconConnected.SetActive(response.isConnected);
		}

		// The invite button can only show once a card has arrived, because m_card is null until
		// then.
		_RefreshInviteButton();
	}

	private void _OnFriendsList(string userId, ResponseGetFriendsList response)
	{
		// The reply is dropped without any message when the id is stale, the response is invalid
		// or has no list, or the prefab or list container is unset.
		if (userId != m_userId || response == null || !response.IsValid || response.friends == null || m_friendLinePrefab == null || m_friendsListContent == null)
		{
			return;
		}

		foreach (Friend friend in response.friends)
		{
			FriendLine friendLine = Instantiate(m_friendLinePrefab, m_friendsListContent);
			friendLine.gameObject.SetActive(true);
			friendLine.Init(this, friend);
			m_friendLines.Add(friendLine);
		}
	}

	/// <summary>
	/// Invitation is offered only to a registered player, for a shown player who is neither a
	/// friend, invited nor blocked.
	/// </summary>
	private void _RefreshInviteButton()
	{
		if (m_buttonInvite == null)
		{
			return;
		}

		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		// For example, a registered local player viewing someone who is not a friend, not invited
		// and not blocked gets the button. If any one of these flags is true, the button is
		// hidden.
		bool canInvite = m_card != null && !m_card.isMyFriend && !m_card.invited && !m_card.blocked
			&& gameSparksManager != null && gameSparksManager.IsPlayerRegistered;
		m_buttonInvite.gameObject.SetActive(canInvite);
	}

	private void _OnClickInvite()
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		if (m_card == null || gameSparksManager == null)
		{
			return;
		}

		string userId = m_userId;
		// The button is hidden while the request is pending, so it cannot be pressed again.
		m_buttonInvite.gameObject.SetActive(false);
		gameSparksManager.Friendship((response) =>
		{
			// The reply is dropped if the card was closed or now shows another player.
			if (userId != m_userId || m_card == null)
			{
				return;
			}

			if (response != null && response.IsValid && !response.HasError)
			{
				// With invited set, the refresh below keeps the button hidden. On failure the card
				// is unchanged, so the refresh may show the button again.
				m_card.invited = true;
			}
			else
			{
				_SetText(m_labelError, response != null && response.HasRCError ? response.RCError.Message : _Translate("error_generic", "An error occurred"));
			}
			_RefreshInviteButton();
		}, userId, "invite");
	}

	/// <summary>
	/// Visibility and the loading indicator are left to the callers.
	/// </summary>
	private void _Clear()
	{
		for (int i = 0; i < m_friendLines.Count; i++)
		{
			if (m_friendLines[i] != null)
			{
				Destroy(m_friendLines[i].gameObject);
			}
		}
		m_friendLines.Clear();

		_SetText(m_labelName, null);
		_SetText(m_labelCountry, null);
		_SetText(m_labelLevel, null);
		_SetText(m_labelElo, null);
		_SetText(m_labelRankElo, null);
		_SetText(m_labelRankTalririx, null);
		_SetText(m_labelDescription, null);
		_SetText(m_labelFriendsCount, null);
		_SetText(m_labelError, null);

		if (m_iconCertified != null)
		{
			m_iconCertified.SetActive(false);
		}
		if (m_iconConnected != null)
		{
			m_iconConnected.SetActive(false);
		}
		if (m_buttonInvite != null)
		{
			m_buttonInvite.gameObject.SetActive(false);
		}
	}

	private void _SetVisible(bool isVisible)
	{
		if (m_cardContainer != null)
		{
			m_cardContainer.SetActive(isVisible);
		}
		// Hiding the card also turns the loading indicator off, so it never stays on behind a
		// closed card.
		if (!isVisible)
		{
			_SetLoading(false);
		}
	}

	private void _SetLoading(bool isLoading)
	{
		if (m_loading != null)
		{
			m_loading.SetActive(isLoading);
		}
	}

	private static void _SetText(TextMeshProUGUI label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}

	private static string _Translate(string key, string defaultValue)
	{
		TranslationManager translationManager = Singleton<TranslationManager>.Instance;
		return translationManager != null ? translationManager.Get(key, string.Empty, defaultValue) : defaultValue;
	}
}
