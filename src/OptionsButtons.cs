using UnityEngine;
using UnityEngine.UI;

/// <summary> Class responsible for showing or hiding some UI buttons in game based on mode </summary>
public class OptionsButtons : MonoBehaviour
{
    [SerializeField]
    private Button m_btnSummary;

    /// <summary>
    /// Polled every frame, so the button follows mode and ranking changes without events.
    /// </summary>
    private void Update()
    {
        _CheckSummaryButton();
    }

    private void _CheckSummaryButton()
    {
        NetworkManager network = NetworkManager.Instance;
        if (network == null)
        {
            m_btnSummary.gameObject.SetActive(false);
            return;
        }
        
        if (network.GameMode == NetworkManager.Mode.Observation) //Only enable during observation
        {
            RankingManager ranking = RankingManager.Instance;
            if (ranking == null)
            {
                m_btnSummary.gameObject.SetActive(false);
                return;
            }

            // While observing, the summary button appears only once at least one boat has arrived.
            m_btnSummary.gameObject.SetActive(ranking.CurrentArrivedList.Count > 0);
        }
        else
            m_btnSummary.gameObject.SetActive(false);
    }
}
