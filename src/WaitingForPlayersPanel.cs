/*
 * Shows the lobby overlay while the race is pending. Update toggles visualRoot from the race state
 * and writes the connected and maximum player counts. It also shows the control explanation until
 * the player closes it through its button.
 */
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class WaitingForPlayersPanel : MonoBehaviour
{
  [SerializeField]
  private GameObject visualRoot;

  [SerializeField]
  private TextMeshProUGUI playersNumText;

  [SerializeField]
  private GameObject controlExplanation;

  private Button m_closeButton;
  private bool m_hasCloseCommand;

  [SerializeField]
  private GameObject[] inputButtonsToHide = new GameObject[0];

  [SerializeField]
  private bool disableExplanationsOnMobile = true;

  private void Awake()
  {
    if (controlExplanation != null)
    {
      m_closeButton = controlExplanation.GetComponent<Button>();

      if (m_closeButton != null)
      {
        // Existing listeners are removed so the close handler is the only one on the button.
        m_closeButton.onClick.RemoveAllListeners();
        m_closeButton.onClick.AddListener(_OnCloseCommand);
      }
    }
  }

  private void Update()
  {
    // Nothing changes before the level config is loaded, so the panel keeps its scene state until
    // then.
    if (!Singleton<GameplayManager>.Instance.LevelConfigLoaded) return;
    bool visible = Singleton<GameplayManager>.Instance.RaceState == RaceStateIDs.Pending;

    if (visible && playersNumText)
    {
      int connectedPlayersNum = Singleton<UsersManager>.Instance.Users.Count;
      int maxPlayers = Singleton<GameplayManager>.Instance.LevelConfig.Room.MaxPlayersCount;
      // Example: the translated label followed by " 3/8" for three connected users in an
      // eight-player room.
      playersNumText.text = Singleton<TranslationManager>.Instance.Get("wfpp_players", string.Empty, string.Empty) + " " + connectedPlayersNum + "/" + maxPlayers;
    }

    if (visualRoot)
    {
      visualRoot.SetActive(visible);
    }

    bool controlsVisible = visible && !m_hasCloseCommand;
    // When disableExplanationsOnMobile is set, the explanation stays hidden in every race state.
    if (disableExplanationsOnMobile) controlsVisible = false;

    if (controlExplanation != null)
    {
      controlExplanation.SetActive(controlsVisible);
    }
  }

  private void _OnCloseCommand()
  {
    // The flag is never cleared, so a dismissed explanation stays hidden for this component's
    // lifetime.
    m_hasCloseCommand = true;
    if (controlExplanation != null)
      controlExplanation.SetActive(false);

  }

}
