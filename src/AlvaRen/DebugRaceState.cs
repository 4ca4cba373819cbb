/*
 * Each frame in the gameplay scene, shows the gameplay manager's race state and its remaining
 * timeout in the assigned text fields.
 */
namespace AlvaRen
{
    using TMPro;
    using UnityEngine;

    public class DebugRaceState : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI raceStateValue;

        [SerializeField]
        private TextMeshProUGUI raceStateTimeOutValue;

        private void Update()
        {
            if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
            {
                if (this.raceStateValue)
                {
                    this.raceStateValue.text = Singleton<GameplayManager>.Instance.RaceState.ToString();
                }

                if (this.raceStateTimeOutValue)
                {
                    int seconds = Mathf.FloorToInt(Singleton<GameplayManager>.Instance.RaceStateTimeOutSeconds);
                    // A negative timeout shows N/A. Otherwise the seconds become mm:ss; for
                    // example, 125.7 floors to 125 and shows 02:05.
                    this.raceStateTimeOutValue.text = seconds < 0 ? "N/A" : string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
                }
            }
        }
    }
}
