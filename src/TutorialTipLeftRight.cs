/*
 * Shows a tutorial tip with mobile and desktop variants after an optional delay; Awake hides both
 * first. Show stops any pending delayed show before starting a new one. When the delay ends, the
 * mobile tip is activated and the desktop tip deactivated. Hide turns both off.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipLeftRight : MonoBehaviour
{
    [SerializeField] GameObject m_tutorialTipMobile;
    [SerializeField] GameObject m_tutorialTipDesktop;

    public static TutorialTipLeftRight Instance { get; private set; }

    void Awake()
    {
        Hide();
    }

    void OnEnable()
    {
        Instance = this;
    }

    void OnDisable()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Show(float delayS = 1f)
    {
        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

    /// <summary>
    /// Each reference is optional; an unassigned one is skipped.
    /// </summary>
    public void Hide()
    {
        if (m_tutorialTipMobile != null)
        {
            m_tutorialTipMobile.SetActive(false);
        }

        if (m_tutorialTipDesktop != null)
        {
            m_tutorialTipDesktop.SetActive(false);
        }
    }

    IEnumerator _ShowWithDelayS(float delayS)
    {
        // With a delay of zero or less both tips are set in the same frame the coroutine starts.
        if (delayS > 0f)
        {
            yield return new WaitForSeconds(delayS);
        }

        if (m_tutorialTipMobile != null)
        {
            m_tutorialTipMobile.SetActive(true);
        }

        if (m_tutorialTipDesktop != null)
        {
            m_tutorialTipDesktop.SetActive(false);
        }
    }
}
