/*
 * Exposes IsInit, which turns true only once the configured minimum delay has passed after Start,
 * so the loading background can stay up at least that long.
 */
using System.Collections;
using UnityEngine;

public class LoadingBackground : Singleton<LoadingBackground>
{
    [SerializeField]
    private GameObject m_display = null;

    [SerializeField]
    private float m_minDelayTimeS = 2f;

    public bool IsInit { get; private set; }

    private IEnumerator Start()
    {
        IsInit = false;

        yield return new WaitForSeconds(m_minDelayTimeS);

        IsInit = true;
    }
}
