/*
 * Drives the player info panel: nickname, certification badge, country, XP and ELO popups, and the
 * ELO or Talririx rank display. OnAwake hides the child canvas. Start then waits for the game,
 * player and translation managers, and subscribes to scene loads, player detail updates and
 * language changes. These events, along with Refresh and OnUserInfosUpdated, all read the player
 * details and pass them to OnPlayerDetailsUpdated. A Talririx season is active when the server's
 * talririxCurrentSeason is above zero; this switches the panel between the ELO and Talririx views
 * and decides which ranking is fetched.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Services.GameSparks;
using System.Collections.Generic;
using GameSparks.Core;

public class PlayerInfoHelper : Singleton<PlayerInfoHelper>
{

    [Header("Basic infos")]
    [SerializeField] private TextHelper nickname;
    [SerializeField] private GameObject certifiedImage;
    [SerializeField] private CountryHelper country;

    [Header("XP")]
    [SerializeField] private TMPro.TextMeshProUGUI xpPopupTitle;
    [SerializeField] private TMPro.TextMeshProUGUI xpPopupDesc;
    [SerializeField] private TMPro.TextMeshProUGUI xpPopupPoints;
    [SerializeField] private XPBar m_xpBar;

    [SerializeField] private GameObject eloContainer;
    [SerializeField] private TMPro.TextMeshProUGUI eloText;

    [SerializeField] private GameObject talririxContainer;
    [SerializeField] private GameObject talririxMedalPlayoff;
    [SerializeField] private TMPro.TextMeshProUGUI talririxText;
    [SerializeField] private TMPro.TextMeshProUGUI m_labelTalririxSuffix;

    [Header("ELO popup")]
    [SerializeField] private TMPro.TextMeshProUGUI eloPopupTitle;
    [SerializeField] private TMPro.TextMeshProUGUI eloPopupDesc;
    [SerializeField] private TMPro.TextMeshProUGUI eloPopupPoints;

    /// <summary>
    /// The first Canvas found among the children; every show or hide of the panel toggles its
    /// GameObject.
    /// </summary>
    private Canvas playerCanvas;

    public XPBar XPBar => m_xpBar;

    protected override void OnAwake()
    {
        playerCanvas = GetComponentInChildren<Canvas>();
        ShowCanvas(false);
    }

    // Use this for initialization
    private IEnumerator Start()
    {
        // Each wait lets the panel start before the manager it needs exists.
        yield return new WaitUntil(() => GameManager.Instance != null);
        GameManager.Instance.SceneController.OnSceneLoaded += OnSceneLoaded;

        yield return new WaitUntil(() => PlayerManager.Instance != null);
        PlayerManager.Instance.OnPlayerDetailsUpdated += OnPlayerDetailsUpdated;

        TranslationManager translationManager = TranslationManager.Instance;
        if (translationManager == null)
        {
            // Only reached when no TranslationManager existed at first; it then also waits for the
            // current language to load before subscribing.
            yield return new WaitUntil(() => (translationManager = TranslationManager.Instance) != null && translationManager.IsCurrentLanguageLoaded );
        }

        translationManager.LanguageChanged += _OnLanguageChanged;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        ShowCanvas();
    }

    private void OnEloWon(int nb, MagnetableSource externalSource)
    {
        eloText.text = nb.ToString();
    }

    /// <summary>
    /// Static so callers need no instance reference; it does nothing when no instance exists.
    /// </summary>
    public static void OnEloPointsEarned(int nb, MagnetableSource externalSource)
    {
		if (Instance != null)
		{
			Instance.OnEloWon(nb, externalSource);
		}	
    }

    public void UpdateFromRanking()
    {
        // Asks for the Talririx ranking when a season is running and the ELO ranking otherwise.
        var isTalririx = GameManager.Instance.ServerSettingsResponse.serverSettings.talririxCurrentSeason > 0;
        GameSparksManager.Instance.GetEloUserRanking(OnEloRankingRetrieved, isTalririx);
    }

	private void OnEloRankingRetrieved(ResponseGetChallengeUserRanking userRanking)
	{
		if (userRanking == null)
		{
			return;
		}

        // Only the entry whose userId matches the local player is used, and the loop stops at the
        // first match.
        foreach (var rank in userRanking.data)
        {
			if (rank.userId == GS.GSPlatform.UserId)
			{
                var isTalririx = GameManager.Instance.ServerSettingsResponse.serverSettings.talririxCurrentSeason > 0;
                if(isTalririx)
                {
                    _SetTalririxRankLabel(rank.rank);
                }
                else if (eloText != null)
                {
                    // The points are multiplied by ten and floored for display: 123.45 shows as
                    // 1234.
                    eloText.text = Mathf.FloorToInt(rank.points * 10).ToString();
                }
				break;
			}
		}
	}

	/// <summary>
	/// The only refresh that passes force = true, which also makes the canvas visible; Refresh and
	/// language changes update the text but leave visibility alone.
	/// </summary>
	public void OnUserInfosUpdated()
	{
        var gameSparksManager = GameSparksManager.Instance;
        var details = gameSparksManager != null ? gameSparksManager.playerDetails : null;
        OnPlayerDetailsUpdated(details, true);
    }

    public void Refresh()
    {
        var gameSparksManager = GameSparksManager.Instance;
        var details = gameSparksManager != null ? gameSparksManager.playerDetails : null;
        OnPlayerDetailsUpdated(details, false);
    }

    void _OnLanguageChanged()
    {
        var gameSparksManager = GameSparksManager.Instance;
        var details = gameSparksManager != null ? gameSparksManager.playerDetails : null;
        OnPlayerDetailsUpdated(details, false);
    }

    private void OnPlayerDetailsUpdated(PlayerDetails playerDetails, bool force)
    {
        // Without details nothing is updated, not even the canvas.
        if (playerDetails == null)
        {
            return;
        }

        if (force)
        {
            ShowCanvas();
        }

        if (nickname != null)
        {
            nickname.SetText(playerDetails.DisplayName);
        }

        if(certifiedImage != null)
        {
            certifiedImage.SetActive(playerDetails.isCertified);
        }

        if (country != null)
        {
            country.SetupCountry(playerDetails.DisplayedCountry);
        }

        var gameManager = GameManager.Instance;
        var serverSettings = (gameManager != null ? gameManager.ServerSettingsResponse : null)?.serverSettings;

        // The containers switch only when server settings are available; otherwise their current
        // state is kept.
        if(serverSettings != null)
        {
            var isTalririx = serverSettings.talririxCurrentSeason > 0;

            eloContainer.SetActive(!isTalririx);
            talririxContainer.SetActive(isTalririx);

            if(isTalririx)
            {
                // The playoff medal shows only during a Talririx season and only for a qualified
                // player.
                talririxMedalPlayoff.SetActive(playerDetails.talririx.isQualified);
            }
            else
            {
                talririxMedalPlayoff.SetActive(false);
            }
        }

        if(eloText != null)
        {
            // The ELO text is written in both modes, even while its container is hidden.
            eloText.text = playerDetails.elo.points.ToString();
        }
        _SetTalririxRankLabel(playerDetails.talririxRank);

        // XP stuff
        if (xpPopupTitle != null && TranslationManager.Instance != null)
        {
            xpPopupTitle.text = string.Format(TranslationManager.Instance.Get("xp_popup_title"), playerDetails.XP.level);
        }
        if (xpPopupDesc != null && TranslationManager.Instance != null)
        {
            xpPopupDesc.text = " " + TranslationManager.Instance.Get("xp_popup_desc");
        }
        if (xpPopupPoints != null)
        {
            // Custom format sections handle positive;negative;zero values: 12345 and 20000 give
            // "12 345 / 20 000", and zero points show as "0".
            xpPopupPoints.text = string.Format("{0:### ###;#;0} / {1:### ###}", playerDetails.XP.points, playerDetails.XP.nextLevelPoints);
        }

        // ELO stuff
        if (eloPopupTitle != null && TranslationManager.Instance != null)
        {
            eloPopupTitle.text = TranslationManager.Instance.Get("elo_popup_title");
        }
        if (eloPopupDesc != null && TranslationManager.Instance != null)
        {
            eloPopupDesc.text = " " + string.Format(TranslationManager.Instance.Get("elo_popup_reached"), playerDetails.elo.points);
        }
        if (eloPopupPoints != null && TranslationManager.Instance != null)
        {
            eloPopupPoints.text = string.Format(TranslationManager.Instance.Get("elo_popup_max"), playerDetails.elo.maxPoints);
        }
    }

    private void OnSceneLoaded()
    {
        // The panel is visible only in the lobby scene.
        ShowCanvas(GameManager.Instance.SceneController.IsInLobbyScene);
    }

    public void ShowProfilInfoScreen()
    {
		// Registered players go to settings; others get a register invite popup with their
		// platform user id.
		if (GameSparksManager.Instance.IsPlayerRegistered)
		{
			SettingsScreen.Instance.Show();
		}
		else
		{
            LobbyPopupsOverlayManager.Instance.ShowPopupRegisterInvite(GS.GSPlatform.UserId);
		}
    }

    public void ShowGeneralRankingScreen()
    {
        GeneralRankingScreen.Instance.Show(GameManager.Instance.ServerSettingsResponse.serverSettings.talririxCurrentSeason > 0);
    }

    void _SetTalririxRankLabel(int rankValue)
	{
        if (talririxText != null)
        {
            // A positive rank is formatted by StringUtils.FormatRank into the text and the suffix
            // label; the suffix is cleared and shown first. A rank of zero or below shows "-".
            if (rankValue > 0)
            {
                if (m_labelTalririxSuffix != null)
                {
                    m_labelTalririxSuffix.text = null;
                    m_labelTalririxSuffix.gameObject.SetActive(true);
                }
                StringUtils.FormatRank(rankValue, TranslationManager.Instance, talririxText, m_labelTalririxSuffix);
                return;
            }
            else
                talririxText.text = "-";
        }

        // Reached for ranks of zero or below, and also when talririxText is missing; the suffix is
        // then cleared and hidden.
        if (m_labelTalririxSuffix != null)
        {
            m_labelTalririxSuffix.text = null;
            m_labelTalririxSuffix.gameObject.SetActive(false);
        }
    }

    private void ShowCanvas(bool visible = true)
    {
        if (playerCanvas != null)
        {
            playerCanvas.gameObject.SetActive(visible);
        }
    }
}
