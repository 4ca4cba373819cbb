/*
 * Every frame while enabled, hides the challenge list screen and the player info screen whenever
 * either is active, so both stay closed while this runs.
 */
using UnityEngine;

public class ESCWCGUActiveToggle : MonoBehaviour
{
    [SerializeField] GameObject m_challengeListScreen;

    void Update()
    {
        if (m_challengeListScreen.activeSelf)
        {
            m_challengeListScreen.SetActive(false);
        }

        //Close PlayerInfoScreen if active
        if (Singleton<PlayerInfoHelper>.Instance != null && Singleton<PlayerInfoHelper>.Instance.gameObject.activeSelf)
        {
            Singleton<PlayerInfoHelper>.Instance.gameObject.SetActive(false);
        }
    }
}
