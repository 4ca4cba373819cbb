/*
 * Shows one tutorial tip object after a delay and hides it on request; Awake hides it first. Each
 * Show stops this component's running coroutines, so only the latest delay counts. Instance points
 * to the component while it is enabled.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipCrossLine : MonoBehaviour
{
    [SerializeField] GameObject m_tutorialTip;

    public static TutorialTipCrossLine Instance { get; private set; }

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

    public void Hide()
    {
        if (m_tutorialTip != null)
        {
            m_tutorialTip.SetActive(false);
        }
    }

    IEnumerator _ShowWithDelayS(float delayS)
    {
        // A non-positive delay skips the wait and shows the tip at once.
        if (delayS > 0f)
        {
            yield return new WaitForSeconds(delayS);
        }

        if (m_tutorialTip != null)
        {
            m_tutorialTip.SetActive(true);
        }
    }
}
