/*
 * Maps a ranking status character to the popup's player status. 'Q' gives Disqualified. 'N' gives
 * Racing only while UsersManager reports that actor in the Racing rule state, and DidNotFinish
 * otherwise. 'F' or any other character gives Finished.
 */
using AlvaRen;

namespace AlvaRen.Common.Protocol
{
    public static class PlayerStatusExtention
    {
        public static RaceSummaryPopup.PlayerStatus ToPlayerStatus(this char status, int actorId)
        {
            switch (status)
            {
                case 'N':
                    UsersManager usersManager = UsersManager.Instance;
                    // A missing manager or an unknown actor counts as not racing.
                    User user = usersManager != null ? usersManager.GetUserById(actorId, true) : null;
                    if (usersManager == null || user == null || user.UserRuleState != UserStateIDs.Racing)
                        return RaceSummaryPopup.PlayerStatus.DidNotFinish;
                    else
                        return RaceSummaryPopup.PlayerStatus.Racing;
                case 'Q':
                    return RaceSummaryPopup.PlayerStatus.Disqualified;
                case 'F':
                default:
                    return RaceSummaryPopup.PlayerStatus.Finished;
            }
        }
    }
}
