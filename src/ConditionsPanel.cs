using AlvaRen.Common;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the local boat's sailing conditions: speed, heading and true wind angle. The panel is
/// refreshed every refresh interval from the local user's displayed state, which subclasses read
/// through currLocalState.
/// </summary>
public class ConditionsPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI speedText;
    [SerializeField] private TextMeshProUGUI headingText;
    [SerializeField] private TextMeshProUGUI twaText;
    [SerializeField] private float refreshIntervalS = 0.2f;

    /// <summary>
    /// Displayed state of the local boat as of the last refresh.
    /// </summary>
    protected BoatState currLocalState;

    private float refreshTimerS;

    protected virtual void Awake()
    {
    }

    private void Update()
    {
        refreshTimerS -= Time.deltaTime;
        if (refreshTimerS > 0f)
        {
            return;
        }
        refreshTimerS = refreshIntervalS;

        User localUser = Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null;
        if (localUser == null || localUser.BoatData == null || localUser.BoatData.DisplayedState == null)
        {
            return;
        }

        currLocalState = localUser.BoatData.DisplayedState;
        RefreshPanel();
    }

    protected virtual void RefreshPanel()
    {
        if (speedText)
        {
            speedText.text = currLocalState.Advance.SpeedKnots.ToString("0.0");
        }
        if (headingText)
        {
            headingText.text = currLocalState.Rotation.HeadingDegrees.ToString("0°");
        }
        if (twaText)
        {
            twaText.text = Mathf.Abs(currLocalState.Wind.TwaDegrees).ToString("0°");
        }
    }
}
