/*
 * Fills the lobby race list from the player's challenges and shows how many players are online.
 * Load stores a one-shot callback and subscribes to PlayerManager's challenge-list event. Each
 * list change rebuilds the race cards in active, reserved and unavailable order, scrolls to a
 * centered race and fires the callback two seconds later. Separately, once GameSparks is available
 * and authenticated, Update sends a server event about every minute and shows the returned online
 * count when it exceeds 99.
 */
using System;
using System.Collections;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Platforms;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMenuScreenMaster : MonoBehaviour
{
  [Header("Debug")]
  public bool debugMode;

  [Header("References")]
  [SerializeField]
  private LobbyMenuScreen lobbyMenu;                          // Slider/Screen component that holds the races (cards) and scrolls to the next date
  [SerializeField]
  private AutoScrollListHorizontal m_autoScrollList;

  [SerializeField]
  private TextMeshProUGUI m_labelNumSkippers = null;
  private int m_currentNumSkippersDisplayed = -1;

  private bool m_isLoaded = false;
  private System.Action m_loadingCallback;

  private int numSkippersLastResponse = 0;

  private void Awake()
  {

  }

  private void OnEnable()
  {
    if ((bool)TranslationManager.Instance)
    {
      TranslationManager.Instance.LanguageChanged += OnLanguageChanged;
    }
  }

  private void OnDisable()
  {
    // Resetting to -1 makes the next Update rebuild the label from the last response after the
    // component is enabled again.
    m_currentNumSkippersDisplayed = -1;
    m_labelNumSkippers.text = string.Empty;
    m_labelNumSkippers.enabled = false;

    if ((bool)TranslationManager.Instance)
    {
      TranslationManager.Instance.LanguageChanged -= OnLanguageChanged;
    }
  }

  private IEnumerator Start()
  {
    if (debugMode) DebugStart();

    if (TutorialManager.Instance && TutorialManager.Instance.wasInMissionLobbyTest)
    {
      TutorialManager.Instance.wasInMissionLobbyTest = false;

      if (lobbyMenu)
      {
        lobbyMenu.OnLoadingMenuAfterSchoolMission();
      }
    }
    // Polling stays off until GameSparks is both available and authenticated.
    yield return new WaitUntil(() => { return GS.Available && GS.Authenticated; });
    // Starting the timer at 55 of 60 seconds sends the first request about five seconds after
    // authentication.
    isInit = true;

    // prepare a few secs before the first request
    delayTime = 55f;
  }
  private int errorCount = 0;
  private float delayTime = 0;
  private const float MaxDelayTimeS = 60;
  private bool isInit = false;

  private void Update()
  {
    if (!isInit)
      return;
    // No requests are sent from here once errorCount reaches 5.
    if (errorCount < 5)
    {
      if ((delayTime += Time.deltaTime) >= MaxDelayTimeS)
      {
        if (GS.Available && GS.Authenticated)
        {
          // Subtracting the period instead of zeroing keeps leftover time, so requests stay about
          // 60 seconds apart; the reply arrives later through the callback.
          delayTime -= MaxDelayTimeS;
          new LogEventRequest()
              .SetEventKey("Social_GetConnectedPlayers")
              .Send((response) =>
              {
                if (response != null)
                {
                  if (!response.HasErrors)
                  {
                    GSData data;
                    if ((data = response.ScriptData) != null)
                    {
                      if (!int.TryParse(data.GetString("onlinePlayers"), out numSkippersLastResponse))
                      {
                        Debug.LogWarning("the number of connected player on the server was not an expected value");
                        // A bad value pushes the next attempt back, since from -90 the timer needs
                        // 150 seconds to reach 60; TryParse also leaves the count at 0.
                        delayTime = -90f;
                        errorCount++;
                      }
                      else
                      {
                        errorCount = 0;
                      }
                    }
                  }
                }
              });
        }
        else
        {
          // Without a session the timer stays at the threshold, so a request goes out on the first
          // frame GameSparks is usable again.
          delayTime = MaxDelayTimeS;
          errorCount = 0;
        }
      }
    }

    NetworkManager networkManager = Singleton<NetworkManager>.Instance;
    TranslationManager trad = Singleton<TranslationManager>.Instance;
    if (networkManager != null && trad != null)
    {
      if (numSkippersLastResponse != m_currentNumSkippersDisplayed)
      {
        m_currentNumSkippersDisplayed = numSkippersLastResponse;
        // The label and its parent's background show only above 99: a count of 42 updates the text
        // but stays hidden.
        m_labelNumSkippers.enabled = numSkippersLastResponse > 99;
        if (m_labelNumSkippers.transform.parent.GetComponent<Image>())
        {
          m_labelNumSkippers.transform.parent.GetComponent<Image>().enabled = m_labelNumSkippers.enabled;
        }

        m_labelNumSkippers.text = trad.Get("num_online_skippers", numSkippersLastResponse.ToString(), "skippers : {0}");
      }
    }
    else
    {
      // Without both managers the label is cleared, and -1 forces a full refresh once they are
      // present.
      m_currentNumSkippersDisplayed = -1;
      m_labelNumSkippers.text = string.Empty;
      m_labelNumSkippers.enabled = false;
      if (m_labelNumSkippers.transform.parent.GetComponent<Image>())
      {
        m_labelNumSkippers.transform.parent.GetComponent<Image>().enabled = false;
      }
    }
  }

  private void OnLanguageChanged()
  {
    m_labelNumSkippers.enabled = numSkippersLastResponse > 99;
    if ((bool)TranslationManager.Instance)
    {
      m_labelNumSkippers.text = TranslationManager.Instance.Get("num_online_skippers", numSkippersLastResponse.ToString(), "skippers : {0}");
    }
  }


  private void OnDestroy()
  {
    m_isLoaded = false;
    if (PlayerManager.Instance != null)
    {
      PlayerManager.Instance.OnChallengesListChanged -= OnChallengesListReceived;
    }
  }

  private void DebugStart()
  {
    if (lobbyMenu)
    {
    }
  }

  public void Load(System.Action callback)
  {
    m_loadingCallback = callback;

    // When a list was already processed, the callback is scheduled at once instead of waiting for
    // the next list change.
    if (m_isLoaded)
    {
      _OnLoaded();
    }

    // Removing before adding keeps repeated Load calls from subscribing the handler more than
    // once.
    PlayerManager.Instance.OnChallengesListChanged -= OnChallengesListReceived;
    PlayerManager.Instance.OnChallengesListChanged += OnChallengesListReceived;
  }

  public void OnChallengesListReceived()
  {
    if (debugMode)
      return;

    if (lobbyMenu)
    {
      lobbyMenu.CleanChallengesList();
    }

    Services.GameSparks.Challenge challenge;

    int numCenterIndex = -1;
    int c = PlayerManager.Instance.Challenges.Count;
    // An empty list still completes loading, so the callback fires.
    if (c <= 0)
    {
      _OnLoaded();
      return;
    }

    System.Collections.Generic.List<Services.GameSparks.Challenge> listChallengesActive = new System.Collections.Generic.List<Services.GameSparks.Challenge>();
    System.Collections.Generic.List<Services.GameSparks.Challenge> listChallengesReserved = new System.Collections.Generic.List<Services.GameSparks.Challenge>();
    System.Collections.Generic.List<Services.GameSparks.Challenge> listChallengesUnavailable = new System.Collections.Generic.List<Services.GameSparks.Challenge>();


    long currentTimeStamp = TimeUtils.UnixTimeStampNowByTicks;

    // Dates are compared with the current Unix time: with now at 100 and start at 50, an end of
    // 200 is active, while an end of 100 is unavailable because the end check uses >= and runs
    // before the start check; a start of 150 is reserved.
    for (int i = 0; i < c; i++)
    {
      challenge = PlayerManager.Instance.Challenges[i];

      // if the date is not present  => active
      if (challenge.date.end == 0 && challenge.date.start == 0)
      {
        listChallengesActive.Add(challenge);
        continue;
      }

      // if the end is in the past => unavailable
      if (currentTimeStamp >= challenge.date.end)
      {
        challenge.timeIdx = -1;
        listChallengesUnavailable.Add(challenge);
        continue;
      }
      // if the beginning is in the future => reserved
      if (currentTimeStamp < challenge.date.start)
      {
        challenge.timeIdx = 1;
        listChallengesReserved.Add(challenge);
        continue;
      }

      listChallengesActive.Add(challenge);
    }

    // LastLocation becomes the location of the first active challenge with a non-empty location
    // id, or stays null.
    PlayerManager.Instance.LastLocation = null;
    if (listChallengesActive.Count > 0)
    {
      c = listChallengesActive.Count;
      for (int i = 0; i < c; i++)
      {
        Services.GameSparks.Challenge challengeLocation = listChallengesActive[i];
        if (string.IsNullOrEmpty(challengeLocation.location._id))
          continue;

        PlayerManager.Instance.LastLocation = listChallengesActive[i].location;
        break;
      }
    }

    // Each group keeps the incoming order.
    var list = new System.Collections.Generic.List<Services.GameSparks.Challenge>(listChallengesActive);
    list.AddRange(listChallengesReserved);
    list.AddRange(listChallengesUnavailable);

    c = list.Count;
    listChallengesActive.Clear();
    listChallengesReserved.Clear();
    listChallengesUnavailable.Clear();
    listChallengesActive = null;
    listChallengesReserved = null;
    listChallengesUnavailable = null;

    for (int i = 0; i < c; i++)
    {
      challenge = list[i];
      if (lobbyMenu)
      {
        lobbyMenu.AddRace(LobbyMenuScreen.RaceInfo.FromChallenge(challenge));
        // Reserved and unavailable challenges were given timeIdx 1 and -1 above, so only an active
        // one can be chosen as the centre.
        if (numCenterIndex < 0 && challenge.description.centered && challenge.timeIdx == 0)
        {
          numCenterIndex = i;
        }
      }
    }

    // Force refresh races buttons
    if (m_autoScrollList == null)
    {
      _OnLoaded();
      return;
    }

    // With no centered race the list scrolls to the first card.
    m_autoScrollList.GoToItemIndex(numCenterIndex > 0 ? numCenterIndex : 0, true);

    _OnLoaded();
  }

  public void CloseAll()
  {
    CleanChallengesList();

    if (lobbyMenu != null)
      lobbyMenu.CloseAll();
  }

  public void CleanChallengesList()
  {
    if (lobbyMenu != null)
      lobbyMenu.CleanChallengesList();
    // Clearing m_isLoaded makes the next Load wait for a new challenge list before calling back.
    m_isLoaded = false;
  }

  private void _OnLoaded()
  {
    m_isLoaded = true;

    // Invoke finds _CallLoadedCallback by its name, so renaming that method stops the callback.
    Invoke("_CallLoadedCallback", 2.0f);
  }

  private void _CallLoadedCallback()
  {
    if (m_loadingCallback != null)
    {
      m_loadingCallback();
      // Clearing the callback makes each Load call back at most once, even if _OnLoaded ran twice.
      m_loadingCallback = null;
    }
  }
}
