/*
 * Fills a start-of-race warning label each frame from a localized template, replacing %time% with
 * the active elapsed-time panel's text and %numSkippers% with the user count. Once the
 * RaceStartFeedbackWarning on the same object reports it has moved, the time placeholder is cut
 * out and the feedback is pinned to its target position. Clearing m_isMoved in OnDisable restarts
 * that cycle on the next enable.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Gère le label de warning en début de course (informe le joueur qu'il n'y a encore personne).
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class StartWarningLabel : MonoBehaviour
{
  [SerializeField] private ElapsedTimePanel m_elapsedTimePanelRegular;
  [SerializeField] private ElapsedTimePanel m_elapsedTimePanelSpectator;
  [SerializeField] private string m_defaultText;
  [SerializeField] private string m_textLocalizationTag;

  private string m_localizedText;
  private RaceStartFeedbackWarning m_warningFeedback;
  private TextMeshProUGUI m_label;
  private bool m_isMoved;

  [SerializeField] private bool m_shouldRemoveTimerOnceMoved = true;


  // ================================================================================================================
  // MONOBEHAVIOR =======================================================================================================

  void Awake()
  {
    // Inspector strings hold literal backslash sequences; they are turned into real newlines and
    // tabs here.
    if (m_defaultText != null)
      m_defaultText = m_defaultText.Replace("\\n", "\n").Replace("\\t", "\t");
    else
      m_defaultText = string.Empty;

    m_label = GetComponent<TextMeshProUGUI>();
    m_warningFeedback = GetComponent<RaceStartFeedbackWarning>();
    // Without this subscription m_isMoved never becomes true, so the time always stays in the
    // text.
    if (m_warningFeedback != null && m_shouldRemoveTimerOnceMoved)
    {
      m_warningFeedback.MovedCallback += _OnMoved;
    }
  }

  void OnEnable()
  {
    m_label.text = string.Empty;

    // This value is replaced on every Update; it only fills m_localizedText before the first
    // frame.
    m_localizedText = Singleton<TranslationManager>.Instance != null
      ? Singleton<TranslationManager>.Instance.Get(m_textLocalizationTag, string.Empty, m_defaultText)
      : m_defaultText;
  }

  void OnDisable()
  {
    StopAllCoroutines();
    m_isMoved = false;
  }

  void Update()
  {
    _Update();
  }


  // ================================================================================================================
  // PRIVATE METHODS ====================================================================================================

  private void _Update()
  {
    if (Singleton<RankingManager>.Instance == null ||
        Singleton<UsersManager>.Instance == null)
    {
      m_label.text = string.Empty;
      return;
    }

    // The regular panel wins when it is active. Otherwise the spectator panel is used, and if that
    // one is inactive too, the label is cleared.
    ElapsedTimePanel elapsedTimePanel = m_elapsedTimePanelRegular.isActiveAndEnabled
      ? m_elapsedTimePanelRegular : m_elapsedTimePanelSpectator;
    if (!elapsedTimePanel.isActiveAndEnabled)
    {
      m_label.text = string.Empty;
      return;
    }

    // Get the total number of users: the official count from RankingManager, or the local count (UsersManager)
    // if the official count is 0.
    int numUsers = Singleton<RankingManager>.Instance.TotalNumUsers;
    if (numUsers <= 0) numUsers = Singleton<UsersManager>.Instance.AllUsersCount;

    // Get the localized text
    string locTag = m_textLocalizationTag;
    // With fewer than two users, a "_solo" variant of the tag is requested.
    if (numUsers < 2) locTag += "_solo";
    m_localizedText = Singleton<TranslationManager>.Instance != null
      ? Singleton<TranslationManager>.Instance.Get(locTag, string.Empty, m_defaultText)
      : m_defaultText;

    // If the warning is "moved", remove the time part from the text
    if (m_isMoved)
    {
      string itemToRemove = "\n%time%";
      // The preceding newline is removed first so no blank line is left behind; for example,
      // "Nobody yet\n%time%" becomes "Nobody yet".
      int itemIndex = m_localizedText.IndexOf(itemToRemove);
      if (itemIndex == -1)
      {
        itemToRemove = "%time%";
        itemIndex = m_localizedText.IndexOf(itemToRemove);
      }
      if (itemIndex > -1)
      {
        int itemAfterIndex = itemIndex + itemToRemove.Length;
        if (itemAfterIndex < m_localizedText.Length)
        {
          m_localizedText = m_localizedText.Substring(0, itemIndex) + m_localizedText.Substring(itemAfterIndex);
        }
        else
        {
          m_localizedText = m_localizedText.Substring(0, itemIndex);
        }
      }
    }

    m_label.text = m_localizedText.Replace("%time%", elapsedTimePanel.FormattedText)
      .Replace("%numSkippers%", "" + numUsers);

    // This is called every frame while moved, to keep the feedback at its target.
    if (m_isMoved && m_warningFeedback != null) m_warningFeedback.ForceTargetPos();
  }

  private void _OnMoved()
  {
    m_isMoved = true;
  }
}
