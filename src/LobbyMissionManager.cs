/*
 * Drives the sailing-school mission lobby. It reads the selected and unlocked mission numbers and
 * the per-mission finished flags from TutorialManager, initialises each list entry, and fills the
 * card for the selected lesson. OnEnable does the full rebuild, and it also runs on the tutorial
 * reset event and whenever Update sees the unlocked count change. Missions are numbered from 1,
 * with 0 meaning none selected, so entry, picture and flag lookups use number − 1. The reward
 * window's layout depends on the tenth mission's flag, the Unlocked_can_school PlayerPrefs key and
 * a GameSparksManager reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Services.GameSparks;

public class LobbyMissionManager : MonoBehaviour
{
    [SerializeField] private GameObject[] goToOpen;

    [Header("List of button for mission")]
    [SerializeField] private List<InfoMissionSelector> ListOfInfoMission = new List<InfoMissionSelector>();

    [Header("List images for card")]
    [SerializeField] private List<Sprite> ListOfPicturesMission = new List<Sprite>();
    
    [Header("Info mission card")]
    [SerializeField] private GameObject card_root;
    [SerializeField] private Image card_picture;
    [SerializeField] private TextMeshProUGUI card_title;
    [SerializeField] private TextMeshProUGUI card_message;
    [SerializeField] private Image card_cornerColored;
    [SerializeField] private TutorialSchoolButton card_buttonLaunch;
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private Scrollbar m_scrollbar;

    [Header("End mission")]
    [SerializeField] GameObject WindowWhenLastMissionFinished;
    [SerializeField] GameObject CanRewardImage; 
    [SerializeField] GameObject ElementLootBoxes;
    [SerializeField] GameObject ElementClosePopup;
    /// <summary>
    /// Stored by OnResponseGetCan, the only path that shows the loot-box element, and read by
    /// OpenLootBox.
    /// </summary>
    ResponseOpenCan myCanContent;

    int m_selectedMission = 1;
    /// <summary>
    /// Copy of TutorialManager.unlocked_mission; Update compares the two to know when to rebuild.
    /// </summary>
    public int numAllowedMission = 10;

    [SerializeField] GameObject ElementDebugUnlockPopup;

    [Header("Goback to menu screen")]
    [SerializeField] private LobbyMenuScreen lobbyMenuScreen;
    private bool isClosing = false;
    /// <summary>
    /// Looping firework sound started with the reward window and stopped when the loot box opens.
    /// </summary>
    SoundPlayer firework;

    private void Start()
    {
        // Subscribing OnEnable lets a tutorial reset rebuild the lobby; OnDestroy unsubscribes.
        if (TutorialManager.Instance)
            TutorialManager.Instance.OnResetTutorialEvent += OnEnable;
    }

    private void OnDestroy()
    {
        if (TutorialManager.Instance)
            TutorialManager.Instance.OnResetTutorialEvent -= OnEnable;
    }

    public void Close()
    {
        // The flag stops a second close from starting another fade while one runs; the coroutine
        // clears it at the end.
        if (!isClosing)
        {
            isClosing = true;
            StartCoroutine(CloseCoroutine());
        }
    }

    private IEnumerator CloseCoroutine()
    {
        // Fades, waits one second, fades back, then re-enables goToOpen and hides this object,
        // which runs OnDisable.
        Singleton<GameManager>.Instance.SceneController.FadeIn(-1f, true);
        yield return new WaitForSeconds(1f);
        Singleton<GameManager>.Instance.SceneController.FadeOut(0f, true);
        isClosing = false;
        for (int i = 0; i < goToOpen.Length; i++)
            goToOpen[i].SetActive(true);

        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Also called from the reset event and from Update, so it returns early while the object
        // is inactive.
        if (!isActiveAndEnabled)
            return;
        
        m_selectedMission = TutorialManager.Instance.selected_mission;
        numAllowedMission = TutorialManager.Instance.unlocked_mission;

        if (m_selectedMission < 6)
        {
            m_scrollRect.verticalNormalizedPosition = 1;
        }
        else
        {
            m_scrollRect.verticalNormalizedPosition = 0;
        }
        
        card_root.SetActive(m_selectedMission != 0);
        for (int i = 1; i <= ListOfInfoMission.Count; i++)
        {
            // Mission 1 is always unlocked, and mission i is unlocked when i ≤ the unlocked count:
            // with 3 unlocked, missions 1–3 are at full alpha and 4 onward at half. A 1 at index i
            // − 1 in mission_finished_list marks the mission finished.
            ListOfInfoMission[i - 1].Init(this, i, i == 1 || !(i > numAllowedMission), 1 == TutorialManager.Instance.mission_finished_list[i - 1]);
        }


        if (m_selectedMission != 0)
            SelectedLesson(m_selectedMission);

        CanRewardImage.SetActive(PlayerPrefs.GetInt("Unlocked_can_school", 0) == 0);
        // The one-shot flag is cleared before opening, so the window opens once.
        if (TutorialManager.Instance.onNextLoadingOpenOBRARENWindow)
        {
            TutorialManager.Instance.onNextLoadingOpenOBRARENWindow = false;
            OpenWindowFinished();
        }
        SchoolButton[] schoolButtons = FindObjectsOfType<SchoolButton>();
        if (schoolButtons != null)
        {
            int index = 0;
            int buttonCount;
            if ((buttonCount = schoolButtons.Length) > 0)
            {
                SchoolButton schoolButton;
                for (; index < buttonCount; index++)
                {
                    if ((schoolButton = schoolButtons[index]) != null)
                    {
                        schoolButton.SetDisplay();
                    }
                }
            }
        }
        ElementDebugUnlockPopup.SetActive(false);

        StartCoroutine(WaitForProfil());
        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.gameObject.SetActive(false);
        }
    }

    public void OpenWindowFinished()
    {
        // While the tenth mission's flag is 0, only a preview popup of a sailing-school loot box
        // appears. Once it is set and the can flag is still 0, the can is requested. Otherwise the
        // already-finished layout opens directly.
        if (TutorialManager.Instance.mission_finished_list[9] == 0)
        {
            PlayerDetails.LootBox lootBox = new PlayerDetails.LootBox(new GameSparks.Core.GSData(), 0);
            lootBox.type = "win3";
            lootBox.state = LootBoxState.sailing_school;
            Singleton<EarlyOpenPopupDialog>.Instance.Show(lootBox);
            return;
        }
        Debug.Log("request the sailing school victory can");
        if (PlayerPrefs.GetInt("Unlocked_can_school", 0) == 0)
        {
            Singleton<GameSparksManager>.Instance.SailingSchoolCan(new System.Action<ResponseOpenCan>(OnResponseGetCan), new System.Action<ResponseOpenCan>(OnResponseAlreadyFinished), null);
            return;
        }
        OnResponseAlreadyFinished(new ResponseOpenCan());
    }

    public void OpenLootBox()
    {
        if (firework != null)
        {
            Singleton<SoundsManager>.Instance.StopSound(firework);
        }
        Singleton<LootBoxOpenScreen>.Instance.Show(myCanContent.wins, myCanContent.balance, 0, "win3", -1);
    }
    /// <summary>
    /// Both handlers set the can flag and show the window with fireworks; this one also stores the
    /// reward and shows the loot-box element instead of the close element.
    /// </summary>
    private void OnResponseGetCan(ResponseOpenCan responseData)
    {
        PlayerPrefs.SetInt("Unlocked_can_school", 1);
        this.CanRewardImage.SetActive(false);
        this.myCanContent = responseData;
        this.WindowWhenLastMissionFinished.SetActive(true);
        firework = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.FireWorks, null, true, 1f);
        this.ElementClosePopup.SetActive(false);
        this.ElementLootBoxes.SetActive(true);
    }

    private void OnResponseAlreadyFinished(ResponseOpenCan responseData)
    {
        PlayerPrefs.SetInt("Unlocked_can_school", 1);
        this.CanRewardImage.SetActive(false);
        this.WindowWhenLastMissionFinished.SetActive(true);
        firework = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.FireWorks, null, true, 1f);
        this.ElementClosePopup.SetActive(true);
        this.ElementLootBoxes.SetActive(false);
    }
    IEnumerator WaitForProfil()
    {
        // Waits frame by frame until PlayerInfoHelper exists and has an EloHelper child, then
        // ends.
        while (Singleton<PlayerInfoHelper>.Instance == null)
        {
            yield return new WaitForEndOfFrame();
        }
        while (Singleton<PlayerInfoHelper>.Instance.GetComponentInChildren<EloHelper>() == null)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    public void UnlockAllTutoMission()
    {
    }

    void Update()
    {
        if (TutorialManager.Instance != null)
        {
            // A change in the unlocked count reruns OnEnable for a full rebuild.
            if (numAllowedMission != TutorialManager.Instance.unlocked_mission)
            {
                OnEnable();
            }
        }
    }

    public void Refresh()
    {
        numAllowedMission = TutorialManager.Instance.unlocked_mission;
        for (int i = 1; i <= ListOfInfoMission.Count; i++)
        {
            // Unlike OnEnable, mission 1 is not forced unlocked here; the only test is i ≤ the
            // unlocked count.
            ListOfInfoMission[i - 1].Init(this, i, i <= numAllowedMission, 1 == TutorialManager.Instance.mission_finished_list[i - 1]);
        }
        if (m_selectedMission != 0)
            SelectedLesson(m_selectedMission);
    }

    private void OnDisable()
    {
        lobbyMenuScreen.OnClosingSchoolMission();
    }

    public void SelectedLesson(int indexLesson)
    {
        // Highlights only the matching entry; 0 deselects all and hides the card.
        m_selectedMission = indexLesson;

        for (int i = 1; i <= ListOfInfoMission.Count; i++)
        {
            ListOfInfoMission[i - 1].LessonSelected(i == m_selectedMission);
        }

        card_root.SetActive(m_selectedMission != 0);
        if (m_selectedMission != 0)
        {
            // Copies the entry's current texts and, where the card fields have TranslatedText,
            // also its translation ids.
            card_title.text = ListOfInfoMission[m_selectedMission - 1].GetNameLesson();
            card_message.text = ListOfInfoMission[m_selectedMission - 1].GetDescriptionLesson();
            if (card_title.GetComponent<TranslatedText>())
            {
                card_title.GetComponent<TranslatedText>().SetTranslationId(ListOfInfoMission[m_selectedMission - 1].GetNameLesson(true));
            }
            if (card_message.GetComponent<TranslatedText>())
            {
                card_message.GetComponent<TranslatedText>().SetTranslationId(ListOfInfoMission[m_selectedMission - 1].GetDescriptionLesson(true));
            }
            card_cornerColored.color = ListOfInfoMission[m_selectedMission - 1].GetColorLesson();

            card_picture.overrideSprite = ListOfPicturesMission[m_selectedMission - 1];

            card_buttonLaunch.SetMission(m_selectedMission);
            // Locked missions still fill the card, but the launch button is disabled; with 3
            // unlocked, selecting 5 disables it.
            card_buttonLaunch.GetComponent<Button>().interactable = m_selectedMission <= numAllowedMission;
        }
    }

}
