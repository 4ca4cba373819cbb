/*
 * Fades out the alpha held by the sibling FadeInOnEnable, then deactivates the GameObject and runs
 * an optional callback. While the fade-out runs, FadeInOnEnable is disabled so that its own
 * fade-in cannot push alpha back up. _Cancel re-enables it on enable, on disable, and when
 * Deactivate finds the object already inactive.
 */
using UnityEngine;

/// <summary>
/// Fades out and deactivates the script once completed.
/// </summary>
[RequireComponent(typeof(FadeInOnEnable))]
public class FadeOutToDeactivate : MonoBehaviour
{
    private FadeInOnEnable m_fadeInComp;

    [SerializeField] protected float m_fadeSpeed = 5.0f;
    [SerializeField] protected float m_fadeDelayS = 0;

    protected float m_currentDelayS;
    private float m_alphaValue;

    private System.Action m_callback;

    public bool IsDeactivating { get; private set; }

    private FadeInOnEnable _FadeInComp
    {
        get
        {
            if (m_fadeInComp == null)
            {
                m_fadeInComp = GetComponent<FadeInOnEnable>();
            }
            return m_fadeInComp;
        }
    }

    void Awake()
    {
        IsDeactivating = false;
        // Stops FadeInOnEnable from activating objects when it shows.
        _FadeInComp.ShouldActivateOnShow = false;
    }

    void OnEnable()
    {
        _Cancel();
        m_alphaValue = _FadeInComp.Alpha;
    }

    void OnDisable()
    {
        // The callback is kept because Update's SetActive(false) raises OnDisable before the
        // callback line runs.
        _Cancel(false);
        _FadeInComp.ForceReset(m_alphaValue = 1.0f);
    }

    void Update()
    {
        if (!IsDeactivating)
        {
            return;
        }
        if (m_currentDelayS > 0)
        {
            if ((m_currentDelayS -= Time.deltaTime) > 0)
            {
                return;
            }
        }
        if (m_alphaValue > 0)
        {
            // With alpha 1 and speed 5, the fade takes 0.2 s after the delay. The local value can
            // drop below 0, while SetAlpha clamps what is applied.
            m_alphaValue -= Time.deltaTime * m_fadeSpeed;
            _FadeInComp.SetAlpha(m_alphaValue);
            return;
        }
        gameObject.SetActive(false);
        if (m_callback != null)
        {
            m_callback();
        }
    }

    public void Deactivate()
    {
        Deactivate(null);
    }

    public void Deactivate(System.Action callback)
    {
        // The object is already inactive, so no Update would fire the callback; it runs at once
        // instead.
        if (!gameObject.activeSelf)
        {
            if (callback != null)
            {
                callback();
            }
            _Cancel();
            return;
        }
        m_callback = callback;
        IsDeactivating = true;
        m_alphaValue = _FadeInComp.Alpha;
        _FadeInComp.IsEnabled = false;
        _FadeInComp.SetAlpha(m_alphaValue);
    }

    private void _Cancel(bool shouldCleanCallback=true)
    {
        IsDeactivating = false;
        m_currentDelayS = m_fadeDelayS;
        if (shouldCleanCallback)
        {
            m_callback = null;
        }
        _FadeInComp.IsEnabled = true;
    }
}
