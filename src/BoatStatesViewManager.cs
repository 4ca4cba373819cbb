/*
 * Shows the local user's rule state, leg, penalty count, last penalty reason and recovery timer on
 * optional debug text fields, and opens the disqualification dialog when the user becomes
 * disqualified. A coroutine, restarted on each level config change, polls the local user every
 * frame and writes a field only when its value differs from what the previous poll recorded.
 */
using UnityEngine;
using System.Collections;
using AlvaRen.Common.Protocol;
using TMPro;

public class BoatStatesViewManager : Singleton<BoatStatesViewManager>
{
    public TextMeshProUGUI UserStateValueText;
    public TextMeshProUGUI UserStateDataValueText;
    public TextMeshProUGUI PenaltiesCountText;
    public TextMeshProUGUI LastPenaltyReasonText;
    public TextMeshProUGUI PenaltyTimerText;
    

    /// <summary>
    /// These starting values are compared against on the first poll, so any text whose current
    /// value differs from them is written then.
    /// </summary>
    private AlvaRen.Common.Protocol.UserStateIDs previousUserStateID = UserStateIDs.Removed;
    private int previousLegIndex = 99;

    private int previousPenaltiesCount = -1;
    private int previousPenaltyTimeToRecover = -1;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Each level config change restarts polling.
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged += StartUpdating;
    }

    void OnDestroy()
    {
        StopUpdating();
    }

    private void StartUpdating()
    {
        // Stopping first keeps a single UpdateInfo loop running.
        this.StopUpdating();
		StartCoroutine(UpdateInfo());
	}

    private void StopUpdating()
    {
        this.StopAllCoroutines();
    }

	private IEnumerator UpdateInfo()
    {
        while (true)
        {
            // Yields before reading, so the first check comes a frame after starting; frames
            // without a local user skip everything, including the previous-value updates.
            yield return null;
            UsersManager usersManager = Singleton<UsersManager>.Instance;

            User localUser = usersManager.LocalUser;

            if (localUser == null)
            {
                continue;
            } 

            UpdateLocalUserDebugStatusPanel(localUser);
            if (localUser.UserRuleState == UserStateIDs.Disqualified && previousUserStateID != localUser.UserRuleState)
            {
                // Shown only on the poll where the state changes into Disqualified.
                Singleton<DsqPopUpDialog>.Instance.Show(localUser.DisqualificationReason);
            }

            previousUserStateID =  localUser.UserRuleState;
            previousLegIndex = localUser.LegIndex;

            previousPenaltiesCount = localUser.PenaltiesCount;
            if(localUser.LastPenalty != null)
            {
				previousPenaltyTimeToRecover = localUser.LastPenalty.TimeToRecoverMs;
			}
            else
            {
                previousPenaltyTimeToRecover = -1;
            }
		}
	}

    private void UpdateLocalUserDebugStatusPanel(User localUser)
    {   
        if (UserStateValueText != null)
        {
            if (previousUserStateID != localUser.UserRuleState)
            {
                UserStateValueText.text = localUser.UserRuleState.ToString();
            }
        }        

        if (UserStateDataValueText != null)
        {
            if (localUser.UserRuleState == UserStateIDs.Racing)
            {
                //user info for rule state racing
                if (previousLegIndex != localUser.LegIndex)
                {
                    UserStateDataValueText.text = localUser.LegIndex.ToString();
                }
            }
        }
        
        // The reason text refreshes together with the count, only when the count changes.
        if(previousPenaltiesCount != localUser.PenaltiesCount)
        {
            if(PenaltiesCountText != null)
            {
                PenaltiesCountText.text = localUser.PenaltiesCount.ToString();
            }
            if(LastPenaltyReasonText != null)
            {
                if(localUser.LastPenalty == null)
                {
                    LastPenaltyReasonText.text = "N/A";
                }
                else
                {
                    // The reason appears as its numeric byte value.
                    LastPenaltyReasonText.text = ((byte)localUser.LastPenalty.Reason).ToString();
                }
            }
        }

        if(PenaltyTimerText != null)
        {
            if (localUser.LastPenalty == null)
            {
                // "N/A" is written only on the poll where the penalty disappears; later polls
                // leave the text as is.
                if(previousPenaltyTimeToRecover != -1)
                {
				    PenaltyTimerText.text = "N/A";
                }
			}
            else if(previousPenaltyTimeToRecover != localUser.LastPenalty.TimeToRecoverMs)
            {
				PenaltyTimerText.text = localUser.LastPenalty.TimeToRecoverMs.ToString();
			}
        }
    }
}
