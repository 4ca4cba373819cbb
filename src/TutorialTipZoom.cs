/*
 * Controls a zoom tip with mobile and desktop variants. It starts hidden, registers as the shared
 * instance while enabled, and reveals the tip after an optional delay.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipZoom : MonoBehaviour
{
    public static TutorialTipZoom Instance { get; private set; }

    [SerializeField]
    private GameObject m_tutorialTipMobile;

    [SerializeField]
    private GameObject m_tutorialTipDesktop;

    protected void Awake()
    {
        Hide();
    }

    protected void OnEnable()
    {
        Instance = this;
    }

    protected void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Show(float delayS = 1.0f)
    {
        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

    public void Hide()
    {
        // Both variants are hidden, each guarded against an unassigned reference.
        if (m_tutorialTipMobile != null)
            m_tutorialTipMobile.SetActive(false);
        if (m_tutorialTipDesktop != null)
            m_tutorialTipDesktop.SetActive(false);
    }

    private IEnumerator _ShowWithDelayS(float delayS)
    {
        if (delayS > 0.0f) yield return new WaitForSeconds(delayS);

        // Showing activates only the mobile variant and keeps the desktop one hidden. Nothing in
        // this class ever activates the desktop variant.
        if (m_tutorialTipMobile != null)
            m_tutorialTipMobile.SetActive(true);
        if (m_tutorialTipDesktop != null)
            m_tutorialTipDesktop.SetActive(false);
    }
}
