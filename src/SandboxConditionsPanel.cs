/*
 * Extends the conditions panel for sandbox play with four buttons that nudge the wind and three
 * extra readouts. Each button calls ForceWind, which reads the current overall wind, shifts speed
 * or direction by one whole unit and passes both values to BoatStatesManager.SetWindData.
 * RefreshPanel runs the base refresh, then writes rotation speed, true wind direction and true
 * wind speed from currLocalState. The rotation value turns red when it exceeds the level's
 * panic-mode limit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SandboxConditionsPanel : ConditionsPanel
{
    [SerializeField] private TextMeshProUGUI vrotText;
    [SerializeField] private TextMeshProUGUI twdText;
    [SerializeField] private TextMeshProUGUI twsText;
    [SerializeField] private Button windSpeedDown;
    [SerializeField] private Button windSpeedUp;
    [SerializeField] private Button windDirectionDown;
    [SerializeField] private Button windDirectionUp;

    /// <summary>
    /// Normal rotation text colour, captured from the label in Awake so it can be restored after
    /// the red warning.
    /// </summary>
    private Color vrotColor = Color.white;

    protected override void Awake()
    {
        if (windSpeedDown)
        {
            windSpeedDown.onClick.AddListener(() => { ForceWind(WindParam.WindSpeed, -1); });
        }

        if (windSpeedUp)
        {
            windSpeedUp.onClick.AddListener(() => { ForceWind(WindParam.WindSpeed, 1); });
        }

        if (windDirectionDown)
        {
            windDirectionDown.onClick.AddListener(() => { ForceWind(WindParam.WindDirection, -1); });
        }

        if (windDirectionUp)
        {
            windDirectionUp.onClick.AddListener(() => { ForceWind(WindParam.WindDirection, 1); });
        }

        if (vrotText)
        {
            vrotColor = vrotText.color;
        }
    }

    protected enum WindParam
    {
        WindSpeed,
        WindDirection
    }

    private void ForceWind(WindParam windParam, int value)
    {
        if (Singleton<BoatStatesManager>.Instance != null && Singleton<WindManager>.Instance != null && Singleton<WindManager>.Instance.Wind != null)
        {
            AlvaRen.Common.WindData windData = Singleton<WindManager>.Instance.Wind.GetOverallWind();
            float windDir = windData.Direction;
            float windSpeed = windData.Speed;
            // Both values are truncated to integers before the step. For example, direction 45.7
            // with +1 becomes 46, and speed 12.9 is sent as 12 when only direction changes.
            int miniVRWindDir = (int)windDir;
            int miniVRWindSpeed = (int)windSpeed;
            if (windParam == WindParam.WindDirection)
            {
                miniVRWindDir += value;
            }
            if (windParam == WindParam.WindSpeed)
            {
                miniVRWindSpeed += value;
            }
            Singleton<BoatStatesManager>.Instance.SetWindData(miniVRWindDir, miniVRWindSpeed);
        }
    }

    protected override void RefreshPanel()
    {
        base.RefreshPanel();
        // Fallback limit used when no GameplayManager exists.
        var panicModeMaxRotationSpeed = 100f;
        if (vrotText)
        {
            if(Singleton<GameplayManager>.Instance != null)
            {
                panicModeMaxRotationSpeed = Singleton<GameplayManager>.Instance.LevelConfig.Boat.Rotation.PanicModeMaxRotationSpeed;
            }
           
            string vrot = currLocalState.Rotation.Speed.ToString("0.0");
            // Compares the absolute speed, so fast rotation in either direction shows red.
            vrotText.color = Mathf.Abs(currLocalState.Rotation.Speed) > panicModeMaxRotationSpeed ? Color.red : vrotColor;
            vrotText.text =  vrot;
        }
        if (twdText)
        {
            // Rounds to whole degrees and appends a degree sign, while the rotation speed above
            // keeps one decimal and wind speed below is a whole number.
            string twd = currLocalState.Wind.TwdDegrees.ToString("0°");
            twdText.text = twd;
        }
        if (twsText)
        {
            string tws = currLocalState.Wind.TwsKnots.ToString("0");
            twsText.text = tws;
		}
    }
}
