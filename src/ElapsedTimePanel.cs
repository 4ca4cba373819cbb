/*
 * Drives the race clock. Each frame it derives a signed millisecond value from the race state,
 * smooths it with frame time, and writes it into four digit labels. Pre-start states give negative
 * values counting towards zero, and Racing gives the time since the start, so the clock reads like
 * -01:30 and later 00:12. The same value decides label and background colours, one-shot horn
 * sounds, a pre-start number countdown and a brief text at the start. Update needs a user; if
 * there is none at all, the frame is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElapsedTimePanel : MonoBehaviour
{
    #region MEMBERS

    [SerializeField]
    private TextMeshProUGUI minutesTens = null;
	[SerializeField]
	private TextMeshProUGUI minutesUnits = null;
	[SerializeField]
	private TextMeshProUGUI secondsTens = null;
	[SerializeField]
	private TextMeshProUGUI secondsUnits = null;
    [SerializeField]
    private TextMeshProUGUI separator = null;
    [SerializeField]
    private Image backgroundImage = null;

    [Header("Pre Start countdown")]
    [SerializeField]
    private TextMeshProUGUI countDownText = null;
    [SerializeField]
    private TextMeshProUGUI countDownFinishedText = null;
    private Bump countDownTextBump = null;
	private Bump countDownFinishedTextBump = null;
	private PlaySound countDownTextPlaySound = null;

    /// <summary>
    /// The smoothed value that is actually displayed. It starts at -1 and snaps to timerValueMs
    /// whenever the source value changes.
    /// </summary>
    private int correctTimerValueMs = -1;

    /// <summary>
    /// One-shot flags for the horns; nothing in this class clears them.
    /// </summary>
    private bool m_wasWarningHornSoundPlayed = false;
    private bool m_wasOneMinuteHornSoundPlayed = false;

    /// <summary>
    /// Raw value from the game state. It keeps its previous value in race states or user states
    /// that the switch does not handle.
    /// </summary>
    public int timerValueMs = 0;
    private int prevTimerValueMs = 0;
    /// <summary>
    /// Seconds field shown last frame; -1 makes the first frame count as a change.
    /// </summary>
    private int prevSeconds = -1;

    [Space(10)]
    [SerializeField]
    private Color positiveTimerBGColor = Color.black;
    [SerializeField]
    private Color positiveTimerTextColor = Color.white;
    [SerializeField]
    private Color negativeTimerBGColor = Color.red;
    [SerializeField]
    private Color negativeTimerTextColor = Color.white;
    [SerializeField]
    private Color pendingTimerTextColor = Color.gray;

    [SerializeField]
    [Range(0, 20)]
    private int countDownDuration = 5;

    [SerializeField]
    [Range(0, 5)]
    private int countDownFinishedDuration = 1;

    public float CorrectTimerDisplayInS
    {
        get
        {
            // Converts the displayed milliseconds to seconds, e.g. -1500 gives -1.5.
            return correctTimerValueMs / 1000f;
        }
    }

    public string FormattedText
    {
        get
        {
            // Rebuilds the clock from the labels, so it includes the minus sign and reflects only
            // what was last drawn.
            return minutesTens.text + minutesUnits.text + ":" + secondsTens.text + secondsUnits.text;
        }
    }

    #endregion
    #region MONOBEHAVIOUR

    void Awake()
    {
        // Bump and PlaySound are optional on the countdown labels and are null-checked later; the
        // labels themselves must be assigned.
        countDownTextBump = countDownText.gameObject.GetComponent<Bump>();
        countDownTextPlaySound = countDownText.gameObject.GetComponent<PlaySound>();
        countDownFinishedTextBump = countDownFinishedText.gameObject.GetComponent<Bump>();
    }

    // Update is called once per frame
    void Update()
    {
        User user = Singleton<UsersManager>.Instance.LocalUser;
        if (user == null)
        {
            // With no local user, the first known user supplies the user state; with no users at
            // all, the frame is skipped.
            if (Singleton<UsersManager>.Instance.Users.Count > 0)
            {
                user = Singleton<UsersManager>.Instance.Users[0];
            }
            else
            {
                return;
            }
        }

        AlvaRen.Common.Protocol.RaceStateIDs raceState = Singleton<GameplayManager>.Instance.RaceState;
        AlvaRen.Common.Protocol.UserStateIDs localUserState = user.UserRuleState;
        prevTimerValueMs = timerValueMs;

        int preRaceZeroTimeMs = 0;
        if (Singleton<GameplayManager>.Instance.LevelConfig != null)
        {
            // Pending shows the full configured countdown: CountDownSec 300 gives -300000 ms,
            // drawn as -05:00.
            preRaceZeroTimeMs = -Singleton<GameplayManager>.Instance.LevelConfig.Challenge.CountDownSec * 1000;
        }
        switch (raceState)
        {
            case AlvaRen.Common.Protocol.RaceStateIDs.Pending:
                // show static pre race zero time
                timerValueMs = preRaceZeroTimeMs;
                break;

            case AlvaRen.Common.Protocol.RaceStateIDs.Warning:
                // Warning adds one minute on top of its remaining timeout: 30000 ms left gives
                // -90000, shown as -01:30.
                timerValueMs = -Singleton<GameplayManager>.Instance.RaceStateTimeOutMs - 60000;
                break;

            case AlvaRen.Common.Protocol.RaceStateIDs.OneMinute:
                timerValueMs = -Singleton<GameplayManager>.Instance.RaceStateTimeOutMs;
                break;

            case AlvaRen.Common.Protocol.RaceStateIDs.Racing:
                switch (localUserState)
                {
                    case AlvaRen.Common.Protocol.UserStateIDs.NotStarted:
                    case AlvaRen.Common.Protocol.UserStateIDs.FalseStarted:
                    case AlvaRen.Common.Protocol.UserStateIDs.Racing:
                        // figure out time to show based on various criteria
                        long raceStartTimeMs = Singleton<GameplayManager>.Instance.RaceStartTimeMs;
                        // Elapsed time since the race start on the room clock; other user states
                        // keep last frame's value.
                        timerValueMs = (int)(Singleton<BoatStatesManager>.Instance.RoomTimeMs - raceStartTimeMs);
                        break;
                }
                break;

            default:
                break;
        }

        // build corrected display value: this is used for smoothing based on actual gametime deltas
        if (raceState != AlvaRen.Common.Protocol.RaceStateIDs.Pending && prevTimerValueMs == timerValueMs)
        {
            // While the source value stands still, the display advances by this frame's duration
            // floored to whole ms, so 16.7 ms adds 16. A changed source, or the Pending state,
            // snaps the display back to the raw value.
            correctTimerValueMs += Mathf.FloorToInt(Time.deltaTime * 1000f);
        }
        else
        {
            correctTimerValueMs = timerValueMs;
        }

        // play sound at a certain time
        if (!m_wasWarningHornSoundPlayed && raceState == AlvaRen.Common.Protocol.RaceStateIDs.Warning)
        {
            // The horn plays only if the value is at or beyond -5 s and the client is not in
            // spectator mode, but the flag is set either way, so it is tried only on the first
            // Warning frame.
            if (correctTimerValueMs <= -5000f && !NetworkManager.IsSpectatorMode)
            {
                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.StartCountdown);
            }

            m_wasWarningHornSoundPlayed = true;
        }

        if (!m_wasOneMinuteHornSoundPlayed && (raceState == AlvaRen.Common.Protocol.RaceStateIDs.OneMinute || raceState == AlvaRen.Common.Protocol.RaceStateIDs.Racing))
        {
            // play one-minute sound
            if (correctTimerValueMs <= -5000f && !NetworkManager.IsSpectatorMode)
            {
                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.RaceStateOneMinute);
            }
            // Reaching OneMinute or Racing also marks the warning horn as done, so it cannot play
            // after this point.
            m_wasWarningHornSoundPlayed = true;
            m_wasOneMinuteHornSoundPlayed = true;
        }

        int seconds = Mathf.Abs(correctTimerValueMs) / 1000;
        if (correctTimerValueMs < 0)
        {
            // Negative values round away from zero: -1500 ms shows 2 seconds, so the countdown
            // reads 1 during its last second and 0 only at zero. Positive values truncate, so 1500
            // ms shows 1.
            seconds = Mathf.CeilToInt(Mathf.Abs(correctTimerValueMs) / 1000f);
        }
        int minutes = seconds / 60;
        int remainingSeconds = seconds % 60;
        int minutesHighDigit = minutes / 10;
		int minutesLowDigit = minutes % 10;
        int secondsHighDigit = remainingSeconds / 10;
		int secondsLowDigit = remainingSeconds % 10;

        // Pending counts as positive even though its value is negative; the pending text colour
        // then overrides the text colour below.
        bool isPositiveState = correctTimerValueMs >= 0 || raceState == AlvaRen.Common.Protocol.RaceStateIDs.Pending;

        var timerColor = isPositiveState ? positiveTimerTextColor : negativeTimerTextColor;
        if (raceState == AlvaRen.Common.Protocol.RaceStateIDs.Pending)
        {
            timerColor = pendingTimerTextColor;
        }

        if (minutesTens)
        {
            // The minus sign lives in the tens-of-minutes label.
            minutesTens.text = (correctTimerValueMs >= 0 ? string.Empty : "-") + minutesHighDigit;
			minutesTens.color = timerColor;
		}

		if (minutesUnits)
		{
            minutesUnits.text = minutesLowDigit.ToString();
			minutesUnits.color = timerColor;
		}

        // Seconds labels are rewritten only when the seconds field or the colour changes, while
        // the minutes labels are rewritten every frame.
        bool wasSecondsUpdated = remainingSeconds != prevSeconds;

        if (secondsTens)
        {
            if (secondsTens.color != timerColor || wasSecondsUpdated)
            {
                secondsTens.text = secondsHighDigit.ToString();
                secondsTens.color = timerColor;
            }
        }

        if (secondsUnits)
        {
            if (secondsUnits.color != timerColor || wasSecondsUpdated)
			{
                secondsUnits.text = secondsLowDigit.ToString();
				secondsUnits.color = timerColor;
			}
        }

		if (separator)
		{
			separator.color = timerColor;
		}

		if (backgroundImage)
        {
            // The negative background appears only in the OneMinute state with a negative value.
            backgroundImage.color = isPositiveState || raceState != AlvaRen.Common.Protocol.RaceStateIDs.OneMinute ? positiveTimerBGColor : negativeTimerBGColor;
        }

        // On each new second in OneMinute, a seconds field from 1 to countDownDuration is shown
        // with a bump and a sound, e.g. 5 down to 1 with the default; any other value hides it. A
        // false-started user gets empty text but still gets the bump and the sound.
        if (raceState == AlvaRen.Common.Protocol.RaceStateIDs.OneMinute && remainingSeconds != prevSeconds)
        {
            if (remainingSeconds > 0 && remainingSeconds <= countDownDuration)
            {
                countDownText.text = localUserState == AlvaRen.Common.Protocol.UserStateIDs.FalseStarted ? string.Empty : remainingSeconds.ToString();

				if (countDownTextBump != null)
				{
					countDownTextBump.IsEnabled = true;
				}

				if (countDownTextPlaySound != null)
				{
					countDownTextPlaySound.Play();
				}

                if (!countDownText.IsActive())
                {
                    countDownText.gameObject.SetActive(true);
                }
            }
            else if (countDownText.IsActive())
            {
                countDownText.gameObject.SetActive(false);
            }
        }

        if (raceState == AlvaRen.Common.Protocol.RaceStateIDs.Racing)
        {
            // Shown when the clock reads 00:00 in Racing. The IsActive check keeps the bump from
            // retriggering every frame of that second, and a false start blanks the text.
            if (minutes == 0 && remainingSeconds == 0 && !countDownFinishedText.IsActive())
            {
                countDownFinishedText.gameObject.SetActive(true);

                if (localUserState == AlvaRen.Common.Protocol.UserStateIDs.FalseStarted)
                {
                    countDownFinishedText.text = string.Empty;
                }

                if (countDownFinishedTextBump != null)
                {
                    countDownFinishedTextBump.IsEnabled = true;
                }
            }

            // Hidden once the seconds field passes countDownFinishedDuration, e.g. at 00:02 with
            // the default of 1.
            if (remainingSeconds < 0 || remainingSeconds > countDownFinishedDuration)
            {
                if (countDownFinishedText.IsActive())
                {
				    countDownFinishedText.gameObject.SetActive(false);
                }
            }

            // hard hide regarding overlaps, should never be the case if the race has already been started
            if (countDownText.IsActive())
            {
                countDownText.gameObject.SetActive(false);
            }
        }

        // save current seconds for comparison on next frame
        prevSeconds = remainingSeconds;
    }

    #endregion
}
