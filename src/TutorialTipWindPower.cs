/*
 * Holds a single wind power tip that starts hidden and is shown after an optional delay. It
 * registers itself as the shared instance while enabled.
 */
using System.Collections;
using UnityEngine;

public class TutorialTipWindPower : MonoBehaviour
{
    public static TutorialTipWindPower Instance { get; private set; }

    [SerializeField]
    private GameObject m_tutorialTip;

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
        // Restarting the coroutine means only the latest Show's delay takes effect. Hide does not
        // cancel a pending show.
        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

    public void Hide()
    {
        if (m_tutorialTip != null)
            m_tutorialTip.SetActive(false);
    }

    private IEnumerator _ShowWithDelayS(float delayS)
    {
        if (delayS > 0.0f) yield return new WaitForSeconds(delayS);

        if (m_tutorialTip != null)
            m_tutorialTip.SetActive(true);
    }
}
