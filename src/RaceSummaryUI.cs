/*
 * Drives the end-of-race results popup from two network events. ReceivePersonalSummary copies the
 * local player's statistics and rewards into the popup. ReceiveRaceSummary fills in the race-wide
 * records and builds a per-leg position chart from each actor's comma-separated rank string. Both
 * handlers schedule ShowPersonalSummary by name after a delay, and that method opens the popup
 * only when _CanDisplaySummary allows it; the popup's active state is the shared flag that keeps
 * it from being opened twice. Handlers are attached in OnEnable and detached in OnDisable, so
 * events only reach an enabled component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

public class RaceSummaryUI : MonoBehaviour
{
    /// <summary>
    /// One actor's standing in one leg. Progress is the fraction of the race completed at the start
    /// of that leg, and RankIndex stays 0 here; it is only filled in on the copy returned by
    /// _GetRankPlayer.
    /// </summary>
    internal struct RankedPlayer
    {
        public int ActorID;
        public int Rank;
        public int RankIndex;
        public float Progress;

        public RankedPlayer(int actorID, int rank, float progress)
        {
            ActorID = actorID;
            Rank = rank;
            Progress = progress;
            RankIndex = 0;
        }
    }

    /// <summary>
    /// Pairs a ranking with its resolved user, so the second pass in ReceiveRaceSummary only sees
    /// actors whose user was found.
    /// </summary>
    internal struct RankedPlayerUser
    {
        public RaceSummary.ActorRanking ActorRanking;
        public User User;

        public RankedPlayerUser(RaceSummary.ActorRanking actorRanking, User user)
        {
            ActorRanking = actorRanking;
            User = user;
        }
    }

    [SerializeField]
    private RaceSummaryPopup raceSummaryPopup;

    private static Comparison<RankedPlayer> pr;

    /// <summary>
    /// Fallback delay, in seconds, before ShowPersonalSummary runs; it is used when no level config
    /// is loaded.
    /// </summary>
    [SerializeField]
    private float showPopupDelay = 10;

    /// <summary>
    /// True once the local player may see results. Observers wait until the race has ended and
    /// nobody is still racing. Players qualify on race finish, on their own arrival, or on winning
    /// a challenge match by forfeit after the race has left Pending.
    /// </summary>
    private bool _CanDisplaySummary
    {
        get
        {
            var rankingManager = RankingManager.Instance;
            if (rankingManager == null)
            {
                return false;
            }

            var networkManager = NetworkManager.Instance;
            if (networkManager == null)
            {
                return false;
            }

            if (networkManager.GameMode == NetworkManager.Mode.Observation)
            {
                return GameplayManager.Instance.RaceState >= RaceStateIDs.Finished && rankingManager.NumUsersRacing == 0;
            }

            return rankingManager.IsRaceFinished || rankingManager.IsLocalUserArrived
                || (GameplayManager.Instance != null && GameplayManager.Instance.IsCurrentChallengeMatch && GameplayManager.Instance.RaceState > RaceStateIDs.Pending && rankingManager.CheckLocalVictoryByForfeit);
        }
    }

    private void OnEnable()
    {
        // Hides the popup first, so a re-enabled component never shows results left over from an
        // earlier race, even when there is no NetworkManager to subscribe to.
        Reset();

        if(NetworkManager.Instance == null)
        {
            return;
        }

        NetworkManager.Instance.OnPersonalSummaryReceived += ReceivePersonalSummary;
        NetworkManager.Instance.OnRaceSummaryReceived += ReceiveRaceSummary;
    }

    private void OnDisable()
    {
        // If the NetworkManager is already gone, there is nothing to unsubscribe from.
        if (NetworkManager.Instance == null)
        {
            return;
        }

        NetworkManager.Instance.OnRaceSummaryReceived -= ReceiveRaceSummary;
        NetworkManager.Instance.OnPersonalSummaryReceived -= ReceivePersonalSummary;
    }

    public void Reset()
    {
        if (raceSummaryPopup)
        {
            raceSummaryPopup.gameObject.SetActive(false);
        }
    }

    public void Show(bool mode)
    {
        if (raceSummaryPopup)
        {
            raceSummaryPopup.gameObject.SetActive(mode);
        }
    }

    public void ShowPersonalSummary()
    {
        // Returning while the popup is open makes repeated scheduled calls harmless.
        if (raceSummaryPopup.gameObject.activeSelf)
        {
            return;
        }
        // While results may not be shown, the popup is kept hidden, and the remaining queued call
        // (for example the one scheduled by the other summary event) can try again later.
        if (!_CanDisplaySummary)
        {
            raceSummaryPopup.gameObject.SetActive(false);
            return;
        }

        var networkManager = NetworkManager.Instance;
        if (networkManager != null)
        {
            // Observers clear every user from UsersManager before the popup appears.
            if (networkManager.GameMode == NetworkManager.Mode.Observation)
            {
                var usersManager = UsersManager.Instance;
                if (usersManager != null)
                {
                    usersManager.ClearAllUsers();
                }
            }
        }

        // Both summary handlers queue this method, so once the popup is shown this cancels
        // whichever queued call is still pending.
        CancelInvoke("ShowPersonalSummary");
        raceSummaryPopup.gameObject.SetActive(true);
    }

    private void _InvokePersonalSummary()
    {
        var waitTime = showPopupDelay;
        if (GameplayManager.Instance != null && GameplayManager.Instance.LevelConfigLoaded)
        {
            // Converts the level's removal delay from milliseconds using a 0.0009 factor, which
            // replaces showPopupDelay; for example, 10000 ms gives a 9 second wait.
            waitTime = GameplayManager.Instance.LevelConfig.Rule.RemovalAfterFinishOrDisqualificationMs * 0.0009f;
        }
        // Invoke looks the method up by name, so the string must match ShowPersonalSummary exactly
        // or the popup is never scheduled.
        Invoke("ShowPersonalSummary", waitTime);
    }

    private void ReceivePersonalSummary(PersonalSummary personalSummary)
    {
        if (personalSummary == null || raceSummaryPopup == null)
        {
            return;
        }

        // Scheduling happens before the fields are copied, but the copy finishes in this call, so
        // the delayed ShowPersonalSummary always runs after the values are in place.
        _InvokePersonalSummary();

        raceSummaryPopup.PersonalAvgSpeedNum = personalSummary.AvgBoatSpeedKnots;
        raceSummaryPopup.PersonalDownwindSailing = personalSummary.DownwindSailingPercentTime;
        raceSummaryPopup.PersonalMaxSpeedNum = personalSummary.MaxBoatSpeedKnots;
        raceSummaryPopup.PersonalMaxWindShiftLeft = personalSummary.MaxWindShiftLeft;
        raceSummaryPopup.PersonalMaxWindShiftRight = personalSummary.MaxWindShiftRight;
        raceSummaryPopup.PersonalMaxWindSpeed = personalSummary.MaxWindSpeedObservedKnots;
        raceSummaryPopup.PersonalMinWindSpeed = personalSummary.MinWindSpeedObservedKnots;
        raceSummaryPopup.PersonalNumberOfGibes = personalSummary.NumberOfGibes;
        raceSummaryPopup.PersonalNumberOfTracks = personalSummary.NumberOfTacks;
        raceSummaryPopup.PersonalPenaltiesNum = personalSummary.NumberOfPenalties;
        raceSummaryPopup.PersonalReachingSailing = personalSummary.ReachingSailingPercentTime;
        raceSummaryPopup.PersonalTimeAtStartingLine = personalSummary.TimeAtStartingLineSeconds;
        raceSummaryPopup.PersonalTotalDistanceNum = personalSummary.TotalDistanceNumNauticalMiles;
        raceSummaryPopup.PersonalUpwindSailing = personalSummary.UpwindSailingPercentTime;
        raceSummaryPopup.UpdateChallengePoints();
        raceSummaryPopup.InitRewardPanel(personalSummary.NbRace, (int)personalSummary.ChallengePoints, personalSummary.AverageOld, personalSummary.AverageNew, personalSummary.Gold,personalSummary.Elo, (int)personalSummary.NewXPPoints, personalSummary.SlotCanId, personalSummary.SlotTime);
    }

    /// <summary>
    /// Can only open the popup. If it is already active nothing happens; otherwise its active state
    /// is set to whatever _CanDisplaySummary returns.
    /// </summary>
    private void ShowRaceSummary()
    {
        if (!raceSummaryPopup.gameObject.activeSelf)
        {
            raceSummaryPopup.gameObject.SetActive(_CanDisplaySummary);
        }
    }

    private void ReceiveRaceSummary(RaceSummary raceSummary)
    {
        if (raceSummaryPopup == null || raceSummary == null)
        {
            return;
        }

        _InvokePersonalSummary();

        // Each record's holder is looked up by the id stored at that record's index in PlayerIds.
        // The name label is only overwritten when a name is found, so an unknown id keeps the
        // previous label, while the numeric value is always updated.
        string userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_AVERAGE_SPEED_PLAYER_INDEX]);
        if (!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralBestAverageSpeedName = userName;
        }
        raceSummaryPopup.GeneralBestAverageSpeedNum = raceSummary.Statistics.BestAverageSpeedKnots;

        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_MAX_SPEED_PLAYER_INDEX]);
        if (!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralBestMaxSpeedName = userName;
        }
        raceSummaryPopup.GeneralBestMaxSpeedNum = raceSummary.Statistics.BestMaxSpeedKnots;

        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_START_PLAYER_INDEX]);
        if (!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralBestStartName = userName;
        }
        raceSummaryPopup.GeneralBestStartNum = raceSummary.Statistics.BestStartSeconds;

        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.MOST_GYBES_PLAYER_INDEX]);
        if (!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralLargestNumberOfGybesName = userName;
        }
        raceSummaryPopup.GeneralLargestNumberOfGybesNum = raceSummary.Statistics.MostGybes;

        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.SHORTEST_DISTANCE_PLAYER_INDEX]);
        if(!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralShortestDistSailedName = userName;
        }
        raceSummaryPopup.GeneralShortestDistSailedNum = raceSummary.Statistics.ShortestDistanceSailedNauticalMiles;

        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.MOST_PENALTIES_PLAYER_INDEX]);
        if(!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralLargestNumOfPenaltiesName = userName;
        }
        raceSummaryPopup.GeneralLargestNumOfPenaltiesNum = raceSummary.Statistics.MostPenalties;

        raceSummaryPopup.GeneralBestWindMaxSpeedNum = raceSummary.Statistics.BestMaxWindKnots;
        userName = UsersManager.Instance.GetUserNameById(raceSummary.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_MAX_WIND_PLAYER_INDEX]);
        if (!string.IsNullOrEmpty(userName))
        {
            raceSummaryPopup.GeneralBestWindMaxSpeedName = userName;
        }

        List<RaceSummary.ActorRanking> actorRankings = new List<RaceSummary.ActorRanking>(raceSummary.ActorRankings);

        int actorRankingsCount = actorRankings.Count;

        // Chart data is cleared before the empty check, so even an aborted summary leaves no
        // players from an earlier race in the chart.
        raceSummaryPopup.LegsChartClearPlayersData();

        if (actorRankingsCount <= 0)
        {
            Debug.LogError("Race summary with 0 legs arrived. Aborting creating race summary");
            return;
        }

        //Find the smallest finished time.
        var finishedRoomTimeMsMin = long.MaxValue;

        // Only actors with status 'F' count toward the minimum; if none finished, the minimum
        // stays at long.MaxValue.
        foreach (var actorRanking in actorRankings)
        {
            if (actorRanking.Status == 'F')
            {
                finishedRoomTimeMsMin = Math.Min(finishedRoomTimeMsMin, actorRanking.FinishedRoomTimeMs);
            }
        }

        long finishedRoomTimeMs;
        long timeDiffMs;
        float legTime;
        float timeDiff;
        User user = null;
        // Based on the count of all received rankings, including those whose user is skipped
        // below.
        bool forceHideTimeDiff = actorRankingsCount < 2;

        // The outer index is the leg, and each inner list holds one entry per resolved actor that
        // has a rank for that leg. Legs are added on demand, so the outer count equals the length
        // of the longest rank string.
        List<List<RankedPlayer>> allLegsRankedPlayersSorted = new List<List<RankedPlayer>>();

        var rankedPlayersUser = new List<RankedPlayerUser>();
        for (int i = 0; i < actorRankingsCount; ++i)
        {
            var actorRanking = actorRankings[i];
            UsersManager.Instance.TryGetUserByIdIncludingDisconnected(actorRanking.ActorID, out user);
            // Actors with no user, even among disconnected ones, are left out of both the chart
            // and the leg lists.
            if (user == null)
            {
                continue;
            }

            rankedPlayersUser.Add(new RankedPlayerUser(actorRanking, user));

            // One entry per leg; for example, "3,1,2" gives three legs starting at progress 0, 1/3
            // and 2/3. Every entry must parse as an int, or int.Parse throws and the rest of the
            // summary is not built.
            var ranks = actorRanking.Ranks.Split(',');
            float progress = 0f;

            var ranksNum = ranks.Length;
            var progressDelta = 1f / ranksNum;

            for (int leg = 0; leg < ranksNum; ++leg)
            {
                if (allLegsRankedPlayersSorted.Count <= leg)
                {
                    allLegsRankedPlayersSorted.Add(new List<RankedPlayer>());
                }

                allLegsRankedPlayersSorted[leg].Add(new RankedPlayer(actorRanking.ActorID, int.Parse(ranks[leg]), progress));

                progress += progressDelta;
            }
        }

        var ranksLength = allLegsRankedPlayersSorted.Count;
        for (var legIndex = 0; legIndex < ranksLength; legIndex++)
        {
            // Sorting by ascending rank puts each leg list in place order, so an entry's position
            // in the list plus one is its displayed place.
            allLegsRankedPlayersSorted[legIndex].Sort((RankedPlayer rp1, RankedPlayer rp2) => rp1.Rank - rp2.Rank);
        }

        // From here on, the count covers only actors with a resolved user.
        actorRankingsCount = rankedPlayersUser.Count;

        for (int i = 0; i < actorRankingsCount; ++i)
        {
            var rankedPlayerUser = rankedPlayersUser[i];

            var actorRanking = rankedPlayerUser.ActorRanking;
            user = rankedPlayerUser.User;

            RaceSummaryPopup.PlayerStatus playerStatus = actorRanking.Status.ToPlayerStatus(actorRanking.ActorID);
            finishedRoomTimeMs = actorRanking.FinishedRoomTimeMs;
            // Worked example: if the fastest finish is 120000 ms and this actor finished at 125500
            // ms, legTime is 125.5 and timeDiff is 5.5 seconds.
            timeDiffMs = finishedRoomTimeMs - finishedRoomTimeMsMin;
            legTime = finishedRoomTimeMs / 1000f;
            timeDiff = timeDiffMs / 1000f;
            // A timeDiff of -1 means no gap is shown, which applies to the leader and to a race
            // with a single ranking.
            if (actorRankings.Count < 2 || finishedRoomTimeMs == finishedRoomTimeMsMin)
            {
                timeDiff = -1.0f;
            }
            raceSummaryPopup.LegsChartAddPlayer(actorRanking, user, legTime, timeDiff, playerStatus, forceHideTimeDiff);

            var progress = 0f;

            // Starts at last place (the number of resolved actors), so a leg with no data for this
            // actor plots at the bottom, at the progress of the last leg that had data.
            var position = rankedPlayersUser.Count;

            for (var legIndex = 0; legIndex < ranksLength; legIndex++)
            {
                // Each lookup is a linear scan of that leg's list, so building the chart costs
                // players × legs × players comparisons.
                var rankedPlayer = _GetRankPlayer(actorRanking.ActorID, legIndex, allLegsRankedPlayersSorted);

                if (rankedPlayer == null)
                {
                    raceSummaryPopup.LegsChartAddPositionChange(raceProgress: progress, position: position, actorRanking.ActorID);
                }
                else
                {
                    var rankedPlayerValue = rankedPlayer.Value;

                    progress = rankedPlayerValue.Progress;
                    position = rankedPlayerValue.RankIndex;
                    raceSummaryPopup.LegsChartAddPositionChange(raceProgress: progress, position: position, actorRanking.ActorID);
                }
            }

            // Called once per player, always with the same leg count.
            raceSummaryPopup.LegsChartSetLegsNum(ranksLength);
        }
        // Tables are rebuilt once, after every player and position change has been added.
        raceSummaryPopup.RebuildTables();
    }

    /// <summary>
    /// Finds the actor in one leg's sorted list and returns a copy with RankIndex set to its
    /// 1-based place; because RankedPlayer is a struct, the list entry itself keeps RankIndex 0.
    /// Returns null when the actor has no entry for that leg, and leg must be below the outer
    /// list's count.
    /// </summary>
    private RankedPlayer? _GetRankPlayer(int actorID, int leg, List<List<RankedPlayer>> allLegsRankedPlayersSorted)
    {
        var rankedPlayersSorted = allLegsRankedPlayersSorted[leg];

        var rankedPlayersSortedLength = rankedPlayersSorted.Count;

        for (var index = 0; index < rankedPlayersSortedLength; index++)
        {
            var rankedPlayer = rankedPlayersSorted[index];

            if (rankedPlayer.ActorID == actorID)
            {
                rankedPlayer.RankIndex = index + 1;
                return rankedPlayer;
            }
        }

        return null;
    }
}
