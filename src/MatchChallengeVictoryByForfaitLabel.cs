/*
 * On enable, forces the intro camera to stop and shows the label only when GameplayManager reports
 * a local victory by forfeit.
 */
using UnityEngine;

public class MatchChallengeVictoryByForfaitLabel : MonoBehaviour
{
    #region Attributes

    [SerializeField] private TMPro.TextMeshProUGUI m_label;

    #endregion

    #region Unity API

    private void OnEnable () {

        if (Singleton<PlayerCameraController>.Instance != null && Singleton<PlayerCameraController>.Instance.IntroCamera != null)
            Singleton<PlayerCameraController>.Instance.IntroCamera.ForceStop ();

        // A missing GameplayManager hides the label.
        if (m_label != null)
            m_label.gameObject.SetActive (Singleton<GameplayManager>.Instance != null && Singleton<GameplayManager>.Instance.IsLocalVictoryByForfait);
    }

    #endregion
}
