/*
 * Shows a countdown for a local user who false-started. Each frame, Update reads the race state
 * and disqualify time from GameplayManager and passes the remaining seconds to SetupTimeSec.
 * SetupTimeSec then drives the text, the image fill and the time container. Update also reports
 * through onEnabled whether the countdown is live.
 */
using UnityEngine;
using UnityEngine.UI;
using AlvaRen.Common.Protocol;

public class AlarmTimer : MonoBehaviour
{
  [SerializeField]
  private TextIntHelper text;

  [SerializeField]
  private GameObject timeContainer;

  [SerializeField]
  private GameObject[] hideWhenPenalty;

  [SerializeField]
  private Image image;

  public bool hasPenalty;
  private bool hadPenalty;

  [SerializeField]
  private UnityEventBool onEnabled = new UnityEventBool();
  // Update is called once per frame
  private void Update()
  {
    bool isActive = false;
    if (Singleton<GameplayManager>.Instance.LevelConfigLoaded)
    {
      User localUser = Singleton<UsersManager>.Instance.LocalUser;
      if (localUser != null && localUser.UserRuleState == UserStateIDs.FalseStarted)
      {

        if (Singleton<GameplayManager>.Instance.RaceState == RaceStateIDs.Racing)
        {
          float disqualifyTime = Singleton<GameplayManager>.Instance.DisqualifyTimeSec;
          if(disqualifyTime > 0) {
            // Example: a disqualify time of 30 s at race time 12.4 s gives timeLeft 17.6, shown as
            // 18, with the image filled to about 0.59.
            float timeLeft = disqualifyTime - Singleton<GameplayManager>.Instance.RaceTimeSeconds;
            this.SetupTimeSec(timeLeft, disqualifyTime);
            isActive = true;

          }

        }
        else
        {
          // Outside the racing state, a zero time hides the container and empties the fill.
          this.SetupTimeSec(0, 1);
        }
      }
    }
    // This is invoked every frame, so listeners get false whenever any condition above fails.
    onEnabled.Invoke(isActive);
    hadPenalty = hasPenalty;
  }

  private void ToggleOnPenalty(bool mode)
  {
    if (hideWhenPenalty != null)
    {
      for (int i = 0; i < hideWhenPenalty.Length; i++)
      {
        hideWhenPenalty[i].SetActive(mode);
      }
    }
  }
  public void SetupTimeSec(float timeSec, float maxValueSec)
  {
	if (timeContainer != null)
  {
		// The time container is hidden for a zero time or while hasPenalty is set.
		timeContainer.SetActive(timeSec != 0 && !hasPenalty);
	}
    if (text)
    {
      text.Int = Mathf.CeilToInt(timeSec);
    }

    if (image)
    {
      image.fillAmount = Mathf.Clamp(timeSec / maxValueSec, 0, 1);
    }
  }
}
