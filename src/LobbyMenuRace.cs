using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

/// <summary>
/// One race in a list
/// </summary>
public class LobbyMenuRace : MonoBehaviour
{
    public enum ChallengeType
    {
        Standard,
        TALRIRIX,
        Match
    }

    /// <summary>
    /// The Match type hides the min races label in both Init and OnEnable.
    /// </summary>
    [SerializeField]
    ChallengeType m_challengeType = ChallengeType.Standard;

    public Challenge CurrentChallenge { get; private set; }

    [SerializeField] TextMeshProUGUI raceNameText = null;
    [SerializeField] TextMeshProUGUI boatsNumText = null;
    [SerializeField] TextMeshProUGUI boatNameText = null;
    [SerializeField] GameObject raceFeeTitle = null;
    [SerializeField] TextMeshProUGUI raceFeeText = null;
    [SerializeField] float m_raceFeeTextBaseWidth = 140f;
    [SerializeField] GameObject raceRewardTitle = null;
    [SerializeField] GameObject raceRewardChip = null;
    [SerializeField] TextMeshProUGUI raceRewardText = null;
    [SerializeField] Image boatImage = null;
    [SerializeField] NetworkImage raceLogoImage = null;
    [SerializeField] Image raceLocationSmallImage = null;
    [SerializeField] Image boatIconImage = null;
    [SerializeField] GameObject[] dashes = null;
    [SerializeField] Image[] colorizableImages = null;
    [SerializeField] TextMeshProUGUI[] colorizableTexts = null;
    [SerializeField] Button playButton = null;
    [SerializeField] Button podiumButton = null;
    [SerializeField] Button myHistoryButton = null;
    [SerializeField] Button cameraButton = null;
    [SerializeField] Button infoButton = null;
    [SerializeField] RectTransform isLockedToggle = null;
    [SerializeField] RectTransform isPrivateToggle = null;
    [SerializeField] LobbyMenuAvailabilityBlocker m_availabilityBlocker = null;

    /// <summary>
    /// Indicates if the challenge is open/closed for participation
    /// </summary>
    public bool IsChallengeAvailable { get; private set; }

    //-------------------------------------------------------------------------

    long m_startTS = 0;
    long m_endTS = 0;

     /// <summary>
     /// This holds the last offset for rows without a blocker and is what diffTS is compared
     /// against in that case.
     /// </summary>
     long m_prevDiffTS = 0;

    /// <summary>
    /// ChallengeId also serves as the "Init done" flag checked in Update.
    /// </summary>
    public int ChallengeId { get; private set; }
    private int m_maxPlayers;
    private int raceID;
    private bool isLocked = false;
    public int RaceID
    {
        get
        {
            return raceID;
        }
    }

    /// <summary>
    /// GameObject which is showed or hide according to the race is available or not
    /// </summary>
    [SerializeField] GameObject m_rightContent = null;

    /// <summary>
    /// GameObject which is displayed when the button is disabled
    /// </summary>
    [SerializeField] GameObject m_arrivalBackground = null;

    /// <summary>
    /// GameObject which is displayed when the button is enabled
    /// </summary>
    [SerializeField] GameObject m_playBackground = null;

    /// <summary>
    /// Counter label text
    /// </summary>
    [SerializeField] TextMeshProUGUI m_counterLabel = null;

    /// <summary>
    /// GameObject to display to set if its possible to edit a boat
    /// </summary>
    [SerializeField] GameObject m_timerIcon = null;

    /// <summary>
    /// GameObject to display to set if it's not possible to edit a boat
    /// </summary>
    [SerializeField] GameObject m_hourglassIcon = null;

    /// <summary>
    /// Min race requirement for ranking display text
    /// </summary>
    [SerializeField] TextMeshProUGUI m_minRegataLabel = null;

    /// <summary>
    /// GameObject container for DisplayTimeSYH
    /// </summary>
    [SerializeField] GameObject m_availabilityDisplay = null;

    /// <summary>
    /// Display
    /// </summary>
    [SerializeField] TextMeshProUGUI m_SSLDisplay = null;

    public void SetSSL(int value)
    {
        if (m_SSLDisplay != null)
        {
            // A value of 0 or below only hides the display.
            if (value > 0)
            {
                m_SSLDisplay.text = value.ToString();
                m_SSLDisplay.gameObject.SetActive(true);
            }
            else
            {
                m_SSLDisplay.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Play button - green
    /// </summary>
    public Button PlayButton
    {
        get
        {
            return playButton;
        }
        set
        {
            playButton = value;
        }
    }

    /// <summary>
    /// Info button (name or i icon)
    /// </summary>
    public Button InfoButton
    {
        get
        {
            return infoButton;
        }
        set
        {
            infoButton = value;
        }
    }

    /// <summary>
    /// Camera button - video
    /// </summary>
    public Button CameraButton
    {
        get
        {
            return cameraButton;
        }
        set
        {
            cameraButton = value;
        }
    }

    public Button PodiumButton
    {
        get
        {
            return podiumButton;
        }
        set
        {
            podiumButton = value;
        }
    }

    public Button MyHistoryButton
    {
        get
        {
            return myHistoryButton;
        }
        set
        {
            myHistoryButton = value;
        }
    }

    /// <summary>
    /// Defines if the black image of the corner is active or not
    /// </summary>
    public bool HasCornerIconPlay
    {
        get
        {
            // A missing corner image reads as false.
            return m_imageCornerClickable == null ? false : m_imageCornerClickable.IsActive();
        }
        set
        {
            if (m_imageCornerClickable != null)
            {
                m_imageCornerClickable.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Setup the image of the corner
    /// </summary>
    public Image SetCornerIconPlay
    {
        set
        {
            m_imageCornerClickable = value;
        }
    }

    /// <summary>
    /// Play button enabled 
    /// </summary>
    private bool _PlayButtonEnabled
    {
        set
        {
            if (playButton == null) return;

            // Go disable
            if (!CurrentChallenge.IsValid)
            {
                value = false;
            }

            var playButtonSSB = playButton.gameObject.GetComponent<SpriteSwapButton>();
            if (playButtonSSB != null)
            {
                // This flag is reset on every call so that the clickable-while-disabled state set
                // for playoffs does not linger after the condition clears.
                playButtonSSB.CanClickIfDisabled = false;
            }

            if (!value)
            {
                if (playButtonSSB != null)
                {
                    playButtonSSB.IsEnabled = false;
                }
                else
                {
                    playButton.interactable = false;
                }

                return;
            }

            // Play button can be disabled in TALRIRIX case
            bool enable = true;
            // A playoff race with an unqualified player gets a disabled look but, with a
            // SpriteSwapButton, still receives clicks. Without one it is simply not interactable.
            if (CurrentChallenge.isPlayOff && (!Singleton<GameSparksManager>.Instance.playerDetails.talririx.isQualified))
            {
                if (playButtonSSB != null)
                {
                    playButtonSSB.CanClickIfDisabled = true;
                    playButtonSSB.IsEnabled = false;
                }
                else if (playButton != null)
                {
                    playButton.interactable = false;
                }

                enable = false;
            }

            if (enable)
            {
                if (playButtonSSB != null)
                {
                    playButtonSSB.IsEnabled = true;
                }
                else if (playButton != null)
                {
                    playButton.interactable = true;
                }
            }
        }
    }

    private void Awake()
    {
    }

    /// <summary>
    /// The min races label is re-applied from the stored value each time the row becomes active,
    /// because Init alone does not restore it after a disable and re-enable.
    /// </summary>
    private void OnEnable()
    {
        // une ligne sur deux, m_minRegataLabel, le GAAMEObjet associé, n'était plus recupérable car perdu pas unity, du coup ne pouvait être activé après avoir été désactivé
        // j'ai rajouté une recuperation dans OnEnable de tous les éléments qui sont censés être remis à jour chaque fois que la race est affiché
        if (m_minRegataLabel != null)
        {
            // c'est une case challenge, on cache le label min regata, il n'est pas affiché sur cette case
            if (m_challengeType == ChallengeType.Match)
            {
                // Match rows never show the min races label.
                m_minRegataLabel.text = null;
                m_minRegataLabel.gameObject.SetActive(false);
            }
            // le texte et l'activation du GAMEObject ne sont mis à jour dans la fonction Init, du coup pour corriger il a fallut stocker la valeur pour la remettre à jour ici
            else if (m_current_minRacesForRanking > 0)
            {
                m_minRegataLabel.text = (Singleton<TranslationManager>.Instance != null ? Singleton<TranslationManager>.Instance.Get("lobby_info_minraces", "", "Min races") : "Min races") + " : " + m_current_minRacesForRanking;
                m_minRegataLabel.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        // Check if init was done
        if (ChallengeId <= 0) return;

        // This runs every frame so the countdown text and state switches follow the clock.
        _UpdateAvailability();
    }

    [SerializeField] Image m_imageCornerClickable;

    [SerializeField] TextMeshProUGUI m_textNbPlayersHavingParticipated = null;

    /// <summary>
    /// Save the current min regata requirement to be able to display it again (normally it's saved in the Init function, but can be erased when disable/ enable the GO)
    /// </summary>
    private int m_current_minRacesForRanking = -1;

    //-------------------------------------------------------------------------	
    public void Init(LobbyMenuScreen.RaceInfo ri)
    {
        m_maxPlayers = ri.boatsNum;
        ChallengeId = ri.challengeId;
        raceID = ri.raceId;

        // On affiche le nombre de participant ayant démarré une régate (complétée ou non)
        if (ri.nbPlayers > 0)
        {
            // The count is shown only when at least one player has started a race. Otherwise the
            // text is cleared.
            m_textNbPlayersHavingParticipated.text = ri.nbPlayers + " " + (Singleton<TranslationManager>.Instance != null ? Singleton<TranslationManager>.Instance.Get("participants", "", "skippers") : "skippers");
        }
        else
        {
            m_textNbPlayersHavingParticipated.text = string.Empty;
        }

        if (raceNameText)
        {
            // Names longer than 21 characters are cut and get an ellipsis. For example, a
            // 30-character name becomes 21 characters plus "...", 24 in all.
            raceNameText.text = ri.raceName != null && ri.raceName.Length > 21 ? string.Format("{0}...", ri.raceName.Substring(0, 21)) : ri.raceName;
        }

        if (m_minRegataLabel != null)
        {
            // Save the prev value for reused if the GAMEObject component can be disable/ re enable
            m_current_minRacesForRanking = ri.minRacesForRanking;

            //If it is a match display we no need to show the minRaceBlock
            if (m_challengeType == ChallengeType.Match)
            {
                m_minRegataLabel.text = null;
                m_minRegataLabel.gameObject.SetActive(false);
            }
            else
            {
                // if displayed
                if (m_current_minRacesForRanking > 0)
                {
                    m_minRegataLabel.text = (Singleton<TranslationManager>.Instance != null ? Singleton<TranslationManager>.Instance.Get("lobby_info_minraces", "", "Min races") : "Min races") + " : " + m_current_minRacesForRanking;
                    m_minRegataLabel.gameObject.SetActive(true);
                }
                else
                {
                    m_minRegataLabel.gameObject.SetActive(false);
                }
            }
        }

        if (boatsNumText)
        {
            boatsNumText.text = ri.boatsNum.ToString();
        }

        if (boatNameText)
        {
            // An empty boat name shows the translated "random" text in upper case.
            boatNameText.text = (!string.IsNullOrEmpty(ri.boatName)) ? ri.boatName.ToUpper() : Singleton<TranslationManager>.Instance.Get("random", "", "").ToUpper();
        }

        CurrentChallenge = Singleton<PlayerManager>.Instance.GetChallenge(ri.challengeId);

        // Enter only if included in money gain event
        int tokenNumber = CurrentChallenge.pricing.race_token;

        // Enter only if included in money gain event and in token mode
        int tokenRemaining = CurrentChallenge.pricing.remaining_tokens;

        // Tokens mode needs both a token price and tokens left. With 0 tokens remaining the plain
        // fee is shown.
        bool isTokensMode = (tokenNumber > 0) && (tokenRemaining > 0);

        if (raceFeeTitle)
        {
            // In tokens mode the fee title is hidden, but the fee text stays and shows the token
            // count instead.
            raceFeeTitle.SetActive(ri.raceFee > 0 && !isTokensMode);
        }
        if (raceFeeText)
        {
            bool enable = ri.raceFee > 0;
            raceFeeText.enabled = enable;
            if (enable)
            {
                string text = ri.raceFee.ToString();
                if ( isTokensMode && (Singleton<TranslationManager>.Instance != null))
                {
                    // The translated template is given its "%remaining%" and "%total%"
                    // placeholders. For example, 2 and 5 fill them with "2" and "5".
                    text = Singleton<TranslationManager>.Instance.Get("lobby_tokens_count", "", "").Replace("%remaining%", tokenRemaining + string.Empty).Replace("%total%", tokenNumber + string.Empty);
                }
                raceFeeText.text = text;
            }
        }

        if (raceRewardTitle)
        {
            raceRewardTitle.SetActive(ri.raceReward > 0);
        }
        if (raceRewardChip)
        {
            raceRewardChip.SetActive(ri.raceReward > 0);
        }
        if (raceRewardText)
        {
            raceRewardText.text = ri.raceReward.ToString();
            raceRewardText.enabled = ri.raceReward > 0;

            if (raceFeeText != null)
            {
                // With a reward shown the fee text keeps the base width of 140. Without one it
                // takes the reward's room and becomes 280.
                raceFeeText.rectTransform.sizeDelta = new Vector2(raceRewardText.enabled ? m_raceFeeTextBaseWidth : m_raceFeeTextBaseWidth * 2f, raceFeeText.rectTransform.sizeDelta.y);
            }
        }
        else if (raceFeeText != null)
        {
            // When there is no reward text field, the fee always gets the doubled width.
            raceFeeText.rectTransform.sizeDelta = new Vector2(m_raceFeeTextBaseWidth * 2f, raceFeeText.rectTransform.sizeDelta.y);
        }

        // Logo
        if (raceLogoImage && ri.raceSponsorLogoUrl != null)
        {
            raceLogoImage.SetupPath(ri.raceSponsorLogoUrl);
        }

        // Location picto
        if (raceLocationSmallImage)
        {
            // A challenge without a location id falls back to the "location-empty" image.
            string locationId = string.IsNullOrEmpty(CurrentChallenge.location._id) ? "location-empty" : CurrentChallenge.location._id;
            LobbyMenuScreen.LoadImageFromAB(locationId, raceLocationSmallImage);
        }

        // Boat icon - dynamically loaded
        if (boatIconImage)
        {
            bool set = false;

            // Load boat icon from boat asset data if existing
            if (Singleton<BoatsListManager>.Instance != null)
            {
                var boat = Singleton<BoatsListManager>.Instance.GetBoatSetupData(CurrentChallenge.boat.id);
                if (boat != null && !string.IsNullOrEmpty(boat.UnityTag))
                {
                    // Load from Asset Bundle
                    string resourceKey = "vrships-" + boat.UnityTag;
                    LobbyMenuScreen.LoadImageFromAB("icon", boatIconImage, resourceKey);
                    set = true;
                }
            }

            // Loadding default boat icon 
            if(!set)
            {
                boatIconImage.sprite = Resources.Load<Sprite>("Textures/Boat/iconBoatDefault");
            }
        }

        // This must run after CurrentChallenge is set, because _PlayButtonEnabled reads it. It
        // returns true when it has already refreshed the rooms.
        bool challengeEnded = _UpdateAvailability(ri.StartTS, ri.EndTS); // update availability AFTER room extraction as button can be enabled / disabled based on challenge availability

        // timestamp now *1000
        long timestampNow = TimeUtils.UnixTimeStampNowByTicks;

        // Challenge ended ? (an untimed challenge never ends)
        bool ended = m_endTS > 0 && timestampNow >= m_endTS;

        // Display boat image (icon or 3d) - not displayed if challenge ended (final position is boatId)
        bool hasBoatId = ri.boatID > 0;
        // Boat anchor prefab - custom or base
        var boatAnchor = this.GetComponentInChildren<ChallengeButtonBoatAnchor>();
        if (boatAnchor != null)
        {
            // Set final position in challenge when finished
            boatAnchor.SetBoat(ended || !hasBoatId ? -1 : ri.boatID);
        }

        if (boatImage != null)
        {
            // The static boat image is shown only when there is no boat id to place on the anchor.
            boatImage.enabled = !hasBoatId;
        }

        // isLockedToggle
        if (isLockedToggle)
        {
            isLockedToggle.gameObject.SetActive(ri.isLocked);
            isLocked = ri.isLocked;
        }
        if (isPrivateToggle)
        {
            // On affiche aussi le picto private pour les race PlayOff, bien que ces race ne sont pas privées, elles sont limité a un nb de boat defini et ce nb n'est pas atteint facilement
            // ils ressemblent un peu a des races privées au sens où il faut le code pour rejoindre la race... il faudra trouvé un picto specifique pour ces races au bout d'un moment
            isPrivateToggle.gameObject.SetActive(ri.isPrivate || CurrentChallenge.isPlayOff);

            var textField = isPrivateToggle.GetComponentInChildren<TextMeshProUGUI>();
            if (textField)
            {
                // Playoff takes priority over Arena, and any other race is labelled Private.
                textField.text = CurrentChallenge.isPlayOff ? "Playoff" : CurrentChallenge.isArena ? "Arena" : "Private";
            }
        }

        // Dashes (GraphicButton)
        for (int i = 0; i < dashes.Length; ++i)
        {
            if (dashes[i] != null)
            {
                // The first dashesNum entries are shown and the rest hidden. For example, 2 of 4
                // shows indices 0 and 1.
                dashes[i].SetActive(i < ri.dashesNum);
            }
        }
        // Color
        for (int i = 0; i < colorizableImages.Length; ++i)
        {
            if (colorizableImages[i] != null)
            {
                Color color = ri.color;
                // Each element keeps its own alpha, and only the RGB comes from the race color.
                color.a = colorizableImages[i].color.a;

                // Try SpriteSwap class
                var ssb = colorizableImages[i].GetComponent<SpriteSwapButton>();
                // A SpriteSwapButton takes the color through MainColor, because it manages its own
                // sprite tints.
                if (ssb != null)
                {
                    ssb.MainColor = color;
                }
                // Else safe set color
                else
                {
                    colorizableImages[i].color = color;
                }
            }
        }
        for (int i = 0; i < colorizableTexts.Length; ++i)
        {
            if (colorizableTexts[i] != null)
            {
                Color color = ri.color;
                color.a = colorizableTexts[i].color.a;
                colorizableTexts[i].color = color;
            }
        }

        // Rooms are refreshed here only when the availability update did not already do it
        if (!challengeEnded)
        {
            UpdateRoom(Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(ri.challengeId));
        }
    }

    /// <summary>
    /// Met à jour l'état du challenge, en fonction de la date et de l'heure du serveur
    /// </summary>
    private bool _UpdateAvailability(long startTS = -1, long endTS = -1)
    {
        if (startTS > -1)
        {
            m_startTS = startTS;
        }

        if (endTS > -1)
        {
            m_endTS = endTS;
        }

        // The previous offset comes from the blocker when one is assigned, otherwise from
        // m_prevDiffTS. Comparing it with the new offset is what lets rooms be refreshed only when
        // the race changes state, not on every frame.
        long diffTS = m_availabilityBlocker != null ? m_availabilityBlocker.DiffTimeStamp : m_prevDiffTS;

        // Challenge without time range
        if (m_startTS == 0 || m_endTS == 0)
        {
            IsChallengeAvailable = true;
            m_startTS = 0;
            m_endTS = 0;

            if (m_counterLabel != null)
            {
                m_counterLabel.gameObject.SetActive(true);
                m_counterLabel.text = "∞";
                m_hourglassIcon.SetActive(false);
                m_timerIcon.SetActive(true);
            }

            if (m_availabilityBlocker != null)
            {
                m_availabilityBlocker.gameObject.SetActive(false);
            }

            if (m_availabilityDisplay != null)
            {
                m_availabilityDisplay.gameObject.SetActive(false);
            }

            _PlayButtonEnabled = true;

            if (podiumButton != null && podiumButton.gameObject != null)
            {
                // Podium and history are shown only for races with more than one boat.
                podiumButton.gameObject.SetActive(m_maxPlayers > 1);
            }

            if (myHistoryButton != null && myHistoryButton.gameObject != null)
            {
                myHistoryButton.gameObject.SetActive(m_maxPlayers > 1);
            }

            if (m_imageCornerClickable != null)
            {
                // Full alpha marks a clickable corner, and 0.5 marks it dimmed when finished or
                // not started.
                m_imageCornerClickable.color = new Color(1f, 1f, 1f, 1);
            }

            // A non-zero previous offset means the race was in a timed state before, so rooms are
            // refreshed once and true is returned. Init reads that true as "rooms already
            // refreshed".
            if (diffTS != 0)
            {
                UpdateRoom(Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(ChallengeId));
                return true;
            }
            return false;
        }

        // timestamp now *1000
        long timestampNow = TimeUtils.UnixTimeStampNowByTicks;

        // Challenge finished
        if (m_endTS <= timestampNow)
        {
            IsChallengeAvailable = false;

            // A finished race hides the corner play icon regardless of lock state.
            HasCornerIconPlay = false;

            if (m_counterLabel != null)
            {
                m_counterLabel.gameObject.SetActive(true);
                if (Singleton<TranslationManager>.Instance != null)
                {
                    m_counterLabel.text = Singleton<TranslationManager>.Instance.Get("lobby_challenge_finished_suffix", "", "Finished");
                }
                else
                {
                    m_counterLabel.text = "Finished";
                }
                m_hourglassIcon.SetActive(false);
                m_timerIcon.SetActive(false);
            }

            _PlayButtonEnabled = false;

            // Layout content
            if (m_rightContent != null)
            {
                m_rightContent.SetActive(false);
            }

            // Background
            if (m_playBackground != null)
            {
                m_playBackground.SetActive(false);
            }
            if (m_arrivalBackground != null)
            {
                m_arrivalBackground.SetActive(true);
            }

            if (podiumButton != null && podiumButton.gameObject != null)
            {
                podiumButton.gameObject.SetActive(m_maxPlayers > 1);
            }

            if (myHistoryButton != null && myHistoryButton.gameObject != null)
            {
                myHistoryButton.gameObject.SetActive(m_maxPlayers > 1);
            }

            if (m_availabilityDisplay != null)
            {
                m_availabilityDisplay.gameObject.SetActive(false);
            }

            if (m_imageCornerClickable != null)
            {
                m_imageCornerClickable.color = new Color(1f, 1f, 1f, 0.5f);
            }

            // Update display
            if (m_availabilityBlocker != null)
            {
                m_availabilityBlocker.IsTimeDisplayAvailable = false;
                // The offset is positive after the end. For example, with an end of 10000 and now
                // at 12500 it is 2500.
                long newDiffTS = timestampNow - m_endTS;
                m_availabilityBlocker.DiffTimeStamp = newDiffTS;
                m_prevDiffTS = newDiffTS;

                // Rooms are refreshed only on the frame where the offset changes. Because time
                // moves on, this happens on most frames while the blocker exists.
                if (diffTS != m_availabilityBlocker.DiffTimeStamp)
                {
                    UpdateRoom(Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(ChallengeId));
                    return true;
                }
            }
            return false;
        }

        // display
        HasCornerIconPlay = !isLocked;

        // Layout content
        if (m_rightContent != null)
        {
            m_rightContent.SetActive(true);
        }

        // Background
        if (m_playBackground != null)
        {
            m_playBackground.SetActive(true);
        }
        if (m_arrivalBackground != null)
        {
            m_arrivalBackground.SetActive(false);
        }

        // Challenge not started : counter 
        if (m_startTS > timestampNow)
        {
            IsChallengeAvailable = false;

            // Counter
            if (m_counterLabel != null)
            {
                m_counterLabel.gameObject.SetActive(true);
                // The countdown runs to the start. The hourglass means the race is not open yet.
                m_counterLabel.text = StringUtils.FormatDuration(m_startTS - timestampNow, true);
                m_hourglassIcon.SetActive(true);
                m_timerIcon.SetActive(false);
            }

            _PlayButtonEnabled = false;

            if (podiumButton != null && podiumButton.gameObject != null)
            {
                podiumButton.gameObject.SetActive(false);
            }

            if (myHistoryButton != null && myHistoryButton.gameObject != null)
            {
                myHistoryButton.gameObject.SetActive(false);
            }
            
            if (m_imageCornerClickable != null)
            {
                m_imageCornerClickable.color = new Color(1f, 1f, 1f, 0.5f);
            }

            // Update display
            if (m_availabilityBlocker != null)
            {
                if (m_availabilityDisplay != null)
                {
                    m_availabilityDisplay.gameObject.SetActive(true);
                }
                m_availabilityBlocker.IsTimeDisplayAvailable = true;
                // The offset is negative before the start. For example, with a start of 5000 and
                // now at 2000 it is -3000. UpdateRoom reads a negative offset as "not started
                // yet".
                long newDiffTS = timestampNow - m_startTS;
                m_availabilityBlocker.DiffTimeStamp = newDiffTS;
                m_prevDiffTS = newDiffTS;

                if (diffTS != m_availabilityBlocker.DiffTimeStamp)
                {
                    UpdateRoom(Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(ChallengeId));
                    return true;
                }
            }
            else if (m_availabilityDisplay != null)
            {
                m_availabilityDisplay.gameObject.SetActive(false);
            }

            return false;
        }

        IsChallengeAvailable = true;

        // Counter
        if (m_counterLabel != null)
        {
            m_counterLabel.gameObject.SetActive(true);
            // The countdown runs to the end while the race is open.
            m_counterLabel.text = StringUtils.FormatDuration(m_endTS - timestampNow, true);
            m_hourglassIcon.SetActive(false);
            m_timerIcon.SetActive(true);
        }

        if (podiumButton != null && podiumButton.gameObject != null)
        {
            podiumButton.gameObject.SetActive(m_maxPlayers > 1);
        }

        if (myHistoryButton != null && myHistoryButton.gameObject != null)
        {
            myHistoryButton.gameObject.SetActive(m_maxPlayers > 1);
        }

        _PlayButtonEnabled = true;

        if (m_availabilityDisplay != null)
        {
            m_availabilityDisplay.gameObject.SetActive(false);
        }

        if (m_imageCornerClickable != null)
        {
            m_imageCornerClickable.color = new Color(1f, 1f, 1f, 1);
        }

        // Update display
        if (diffTS != 0)
        {
            // Leaving a timed state resets the offset to 0, so the next frame takes the cheaper
            // path below without refreshing rooms. True is returned even without a blocker, in
            // which case no rooms are refreshed here.
            if (m_availabilityBlocker != null)
            {
                m_availabilityBlocker.gameObject.SetActive(false);
                diffTS = 0;
                m_availabilityBlocker.DiffTimeStamp = diffTS;
                m_prevDiffTS = diffTS;

                UpdateRoom(Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(ChallengeId));
            }
            return true;
        }

        if (m_availabilityBlocker != null)
        {
            m_availabilityBlocker.gameObject.SetActive(false);
        }

        return false;
    }


    /// <summary>
    /// Shows the camera button when a multiplayer room exists for this challenge
    /// </summary>
    /// <param name="roomList"></param>
    public void UpdateRoom(List<RoomInfo> roomList = null)
    {
        if (cameraButton != null)
        {
            cameraButton.interactable = false;
            cameraButton.gameObject.SetActive(false);
        }

        bool showCamera = true;

        // Apply the button change only if the BTN is not disable
        if (m_availabilityBlocker != null && m_availabilityBlocker.gameObject.activeSelf)
        {
            showCamera = false;

            // Important : it may be re-updated when the allow button create function is done, thus we keep the old value when the button is disabled.
            if (m_availabilityBlocker.DiffTimeStamp < 0)
            {
                return;
            }
        }

        if (roomList != null)
        {
            for (int i = 0, n = roomList.Count; i < n; ++i)
            {
                // The first room with more than one seat is enough to show the camera. Solo rooms
                // never show it.
                if (roomList[i].maxPlayers > 1)
                {
                    if (cameraButton != null)
                    {
                        cameraButton.interactable = showCamera;
                        cameraButton.gameObject.SetActive(showCamera);
                    }
                    break;
                }
            }
        }
    }
}
