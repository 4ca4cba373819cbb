/*
 * Shows one desktop tutorial tip after an optional delay and hides it on request; Awake hides it
 * first. Show stops any pending delayed show before starting a new one. Instance tracks the
 * enabled component and is cleared on disable only if it still points here.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipCameraKey : MonoBehaviour
{
    [SerializeField] GameObject m_tutorialTipDesktop;

    public static TutorialTipCameraKey Instance { get; private set; }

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

    /// <summary>
    /// Hide stops no coroutine, so a tip hidden during the delay still appears when the delay ends.
    /// </summary>
    public void Show(float delayS = 1f)
    {
        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

    public void Hide()
    {
        if (m_tutorialTipDesktop != null)
        {
            m_tutorialTipDesktop.SetActive(false);
        }
    }

    IEnumerator _ShowWithDelayS(float delayS)
    {
        if (delayS > 0f)
        {
            yield return new WaitForSeconds(delayS);
        }

        if (m_tutorialTipDesktop != null)
        {
            m_tutorialTipDesktop.SetActive(true);
        }
    }
}
