/*
 * Controls a tutorial tip with mobile and desktop variants, plus a desktop key prompt that
 * switches between a blank and an ordered object. Show resets the prompt to blank, stops any
 * pending show and starts a delayed one. When the delay ends, the mobile tip is turned on and the
 * desktop tip off. Hide turns both tips off.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipChangeSail : MonoBehaviour
{
    [SerializeField] GameObject m_tutorialTipMobile;
    [SerializeField] GameObject m_tutorialTipDesktop;
    [SerializeField] GameObject PressDesktopBlank;
    [SerializeField] GameObject PressDesktopOrdered;

    public static TutorialTipChangeSail Instance { get; private set; }

    void Awake()
    {
        Hide();
    }

    /// <summary>
    /// true activates the ordered object and deactivates the blank one; false does the reverse, so
    /// exactly one is active.
    /// </summary>
    public void OrderPressButton(bool mustPress)
    {
        PressDesktopBlank.SetActive(!mustPress);
        PressDesktopOrdered.SetActive(mustPress);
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

    /// <summary>
    /// The prompt reset happens at once, before the delay runs out.
    /// </summary>
    public void Show(float delayS = 1f)
    {
        PressDesktopBlank.SetActive(true);
        PressDesktopOrdered.SetActive(false);

        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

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
        // A delay of zero or less skips the wait, and both tips are set in the same frame the
        // coroutine starts.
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
