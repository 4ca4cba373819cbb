/*
 * Controls an overlay of control tooltips toggled by Switch, registering itself with InputManager
 * while enabled. Each Switch flips isOn and raises onSwitch with the new state and
 * onSwitchReversed with its inverse. On turning on, it picks the tooltip groups that fit the
 * current boat, chat availability, spectator mode and navigation helpers. While on, Update keeps
 * the bottom container visible only when the control explanation is hidden.
 */
using UnityEngine;
using TMPro;
using AlvaRen.Common.Config;

public class Tooltips : MonoBehaviour
{
  [SerializeField]
  private GameObject m_controlExplanationRoot;

  [SerializeField]
  private GameObject m_bottomContainer;

  [SerializeField]
  private GameObject m_regularContainer;

  [SerializeField]
  private GameObject m_spectatorContainer;

  [SerializeField]
  private GameObject m_chatTooltip;

  [SerializeField]
  private GameObject m_togglesTooltipsWithSpiContainer;

  [SerializeField]
  private GameObject m_togglesTooltipsWithoutSpiContainer;

  [SerializeField]
  private GameObject[] m_autoBestVMGTooltips;

  [SerializeField]
  private UnityEventBool onSwitch = new UnityEventBool();

  [SerializeField]
  private UnityEventBool onSwitchReversed = new UnityEventBool();

  [SerializeField]
  private GameObject[] onscreenInputTips;

  private bool isOn;

  private void Start()
  {
    // At start, each assigned on-screen input tip is turned off.
    SetOnScreenInputTipsActive(true);
  }

  private void OnEnable()
  {
    if (Singleton<InputManager>.Instance != null)
    {
      Singleton<InputManager>.Instance.RegisterTooltips(this);
    }
  }

  private void OnDisable()
  {
    if (Singleton<InputManager>.Instance != null)
    {
      Singleton<InputManager>.Instance.UnregisterTooltips();
    }
  }

  private void SetOnScreenInputTipsActive(bool active)
  {
    for (int i = 0; i < onscreenInputTips.Length; i++)
    {
      if (onscreenInputTips[i])
      {
        onscreenInputTips[i].SetActive(false);
      }
    }
  }

  public void Update()
  {
    if (isOn == false) return;

    // The container is only touched when both states match, so it always ends up opposite to the
    // explanation root.
    if (m_bottomContainer.activeSelf == m_controlExplanationRoot.activeSelf)
    {
      m_bottomContainer.SetActive(!m_controlExplanationRoot.activeSelf);
    }
  }

  public void Hide()
  {
    // Hide does nothing when the tooltips are already off.
    if (isOn)
    {
      Switch();
    }
  }

  public void Switch()
  {
    isOn = !isOn;
    onSwitch.Invoke(isOn);
    onSwitchReversed.Invoke(!isOn);

    if (isOn == true)
    {
      ChatAvailability chatAvailability = Singleton<ChatAvailability>.Instance;
      // The chat tooltip stays hidden when no ChatAvailability instance exists.
      m_chatTooltip.SetActive(chatAvailability != null && chatAvailability.IsChatActive);

      GameplayManager gameplayManager = Singleton<GameplayManager>.Instance;
      GameConfig cfg = gameplayManager != null ? gameplayManager.LevelConfig : null;
      BoatConfig boatConfig = cfg != null ? cfg.Boat : null;
      // When no level or boat config is available, the gennaker layout is assumed.
      bool hasSpi = boatConfig == null || boatConfig.Sails.HasGennaker;

      m_togglesTooltipsWithoutSpiContainer.SetActive(!hasSpi);
      m_togglesTooltipsWithSpiContainer.SetActive(hasSpi);

      if (NetworkManager.IsSpectatorMode == true)
      {
        m_regularContainer.SetActive(false);
        m_spectatorContainer.SetActive(true);
      }
      else
      {
        m_regularContainer.SetActive(true);
        m_spectatorContainer.SetActive(false);
      }

      NavigationHelpManager navHelpManager = Singleton<NavigationHelpManager>.Instance;
      bool abvNavHelperUsed = navHelpManager != null && navHelpManager.HasNavHelper(NavHelpType.AUTO_BEST_VMG);
      // A null tooltip array counts as empty, and null entries are skipped.
      int abvmgTooltipsCount = m_autoBestVMGTooltips != null ? m_autoBestVMGTooltips.Length : 0;
      for (int i=0; i<abvmgTooltipsCount; ++i)
      {
        var tooltip = m_autoBestVMGTooltips[i];
        if (tooltip == null) continue;
        tooltip.SetActive(abvNavHelperUsed);
      }
    }
  }
}
