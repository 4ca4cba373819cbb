/*
 * At Start, sets which HUD containers are visible for tutorial, sandbox or regular play. Then,
 * each frame, it hides the main canvas, the drag area and the finish container as soon as any race
 * summary popup is showing. Nothing here turns them back on.
 */
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    [SerializeField]
    private GameObject m_tutorialSpecificContainer = null;
    [SerializeField]
    private GameObject m_sandboxSpecificContainer = null;
    [SerializeField]
    private GameObject[] m_regularContainers = null;

    [SerializeField]
    private GameObject m_mainCanvasContainer = null;
    [SerializeField]
    private RaceSummaryPopup[] m_summaryPopups = null;

    [SerializeField]
    private GameObject m_dragArea = null;

    [SerializeField]
    private GameObject m_finishCheckerboardContainer = null;


    #region MONOBEHAVIOUR

    private void Start()
    {
        m_tutorialSpecificContainer.SetActive(TutorialManager.Instance != null && TutorialManager.Instance.IsRunning);
        m_sandboxSpecificContainer.SetActive(TutorialManager.Instance != null && TutorialManager.Instance.IsRunning && TutorialManager.Instance.SandboxMode);

        int length = m_regularContainers != null ? m_regularContainers.Length : 0;
        GameObject regularContainer;

        // True exactly when the tutorial container was just switched off, so regular containers
        // show only outside a running tutorial; null entries are skipped.
        bool isInTutorialAndControllable = !m_tutorialSpecificContainer.activeSelf;

        for (int i = 0; i < length; i++)
        {
            if ((regularContainer = m_regularContainers[i]) == null)
            {
                continue;
            }

            regularContainer.SetActive(isInTutorialAndControllable);
        }
    }

    private void Update()
    {
        // The first active popup triggers the hide and ends the check for that frame.
        foreach (RaceSummaryPopup raceSummaryPopup in m_summaryPopups)
        {
            if (raceSummaryPopup != null && raceSummaryPopup.isActiveAndEnabled)
            {
                m_mainCanvasContainer.SetActive(false);
                m_dragArea.SetActive(false);
                m_finishCheckerboardContainer.SetActive(false);
                return;
            }
        }

        return;
    }

    #endregion
}
