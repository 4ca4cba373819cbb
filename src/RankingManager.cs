/*
 * Tracks race ranking in three lists: arrived users in finish order with a parallel list of finish
 * times, racing users ordered by RankSorter, and removed users newest first. Update initialises
 * once the race is Racing (and nicknames have arrived, if required) by copying UsersManager's
 * users and subscribing to its add and remove events. Reset makes it initialise again on the next
 * frame. The event handlers move users between lists and zero their distances. The ranking getters
 * concatenate the lists and assign consecutive Rank values; the sorted getters also sort the
 * racing list and fire UpdateCallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common.Protocol;

public class RankingManager : Singleton<RankingManager>
{
    /// <summary>
    /// Fired after every sorted ranking build, including the initial one in Update.
    /// </summary>
    public Action UpdateCallback;
    /// <summary>
    /// When true, initialisation also waits for NetworkManager to report nicknames received.
    /// </summary>
    public bool ShouldWaitForNicknames = true;

    /// <summary>
    /// Cleared by Reset and OnDestroy; while false, Update retries initialisation each frame.
    /// </summary>
    private bool m_isInit = false;

    private List<User> m_arrivedUsers = new List<User>();
    /// <summary>
    /// Kept parallel to m_arrivedUsers: entry i is the finish time in whole seconds of arrived user
    /// i. Both lists are always appended and removed together.
    /// </summary>
    private List<int> m_arrivedUsersTimesS = new List<int>();
    /// <summary>
    /// Sorted in place by the sorted getters, so its order is that of the last sorted ranking.
    /// </summary>
    private List<User> m_racingUsers = new List<User>();
    /// <summary>
    /// New removals are inserted at the front, so the most recent removal ranks first among removed
    /// users.
    /// </summary>
    private List<User> m_removedUsers = new List<User>();
    /// <summary>
    /// Ensures the victory music, sound and notification happen once; Reset does not clear it.
    /// </summary>
    private bool m_isArrivalAlreadyPopped = false;

    /// <summary>
    /// The sorted getters reorder racing users and fire UpdateCallback. The unsorted ones keep the
    /// current order but still overwrite every listed user's Rank.
    /// </summary>
    public List<User> OverallSortedList
    {
        get
        {
            return _GetOverallRanking(false);
        }
    }

    public List<User> ActiveOnlySortedList
    {
        get
        {
            return _GetOverallRanking(true);
        }
    }

    public List<User> OverallList
    {
        get
        {
            return _GetOverallRanking(false, false);
        }
    }

    public List<User> ActiveOnlyList
    {
        get
        {
            return _GetOverallRanking(true, false);
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so changes made by callers alter the manager's
    /// state.
    /// </summary>
    public List<User> CurrentRacingList
    {
        get
        {
            return m_racingUsers;
        }
    }

    public List<User> CurrentArrivedList
    {
        get
        {
            return m_arrivedUsers;
        }
    }

    /// <summary>
    /// Reads the first racing user, so it is only as current as the last sort and ignores arrived
    /// users.
    /// </summary>
    public User CurrentLeader
    {
        get
        {
            if (m_racingUsers == null || m_racingUsers.Count == 0)
            {
                return null;
            }
            return m_racingUsers[0];
        }
    }

    public int TotalNumUsers
    {
        get
        {
            return m_arrivedUsers.Count + m_racingUsers.Count + m_removedUsers.Count;
        }
    }

    public bool IsLocalUserArrived
    {
        get
        {
            for (int i = 0, count = m_arrivedUsers != null ? m_arrivedUsers.Count : 0; i < count; ++i)
            {
                var user = m_arrivedUsers[i];
                if (user != null && user.IsLocal)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool IsRaceFinished
    {
        get
        {
            return GameplayManager.Instance != null && GameplayManager.Instance.RaceState == RaceStateIDs.Finished;
        }
    }

    /// <summary>
    /// True only when the race is finished, at least two users are ranked, the first non-null user
    /// is local, and every other non-null user is disqualified. Reading it sorts and fires
    /// UpdateCallback.
    /// </summary>
    public bool CheckLocalVictoryByForfeit
    {
        get
        {
            if (!IsRaceFinished)
            {
                return false;
            }

            var rankedUsers = OverallSortedList;
            var numRankedUsers = rankedUsers != null ? rankedUsers.Count : 0;
            if (numRankedUsers < 2)
            {
                return false;
            }

            User user;
            var hasFirst = false;
            for (int i = 0; i < numRankedUsers; ++i)
            {
                user = rankedUsers[i];
                if (user == null)
                {
                    continue;
                }

                if (!hasFirst)
                {
                    hasFirst = true;

                    if (!user.IsLocal)
                    {
                        return false;
                    }

                    continue;
                }

                if (user.UserRuleState != UserStateIDs.Disqualified)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public int NumUsersRacing
    {
        get
        {
            return m_racingUsers.Count;
        }
    }

    /// <summary>
    /// The first entry is the absolute finish time; later entries are gaps to it. For example,
    /// times 125 and 140 give "02:05" and "+00:15".
    /// </summary>
    public List<string> TimesTexts
    {
        get
        {
            var texts = new List<string>();
            var count = m_arrivedUsersTimesS.Count;

            int minutes, seconds;

            int firstTime = 0;
            int currTime = 0;

            for (int i = 0; i < count; ++i)
            {
                if (i == 0)
                {
                    firstTime = m_arrivedUsersTimesS[i];
                    minutes = firstTime / 60;
                    seconds = firstTime % 60;
                    texts.Add(_FormatTime(minutes, seconds));
                    continue;
                }

                currTime = m_arrivedUsersTimesS[i] - firstTime;
                minutes = currTime / 60;
                seconds = currTime % 60;
                texts.Add(_FormatTime(minutes, seconds, "+"));
            }

            return texts;
        }
    }

    /// <summary>
    /// Only clears the init flag; the arrived and removed lists are kept, and the racing list is
    /// recopied on the next init.
    /// </summary>
    public void Reset()
    {
        m_isInit = false;
    }

    void Update()
    {
        if (m_isInit)
        {
            return;
        }

        if (NetworkManager.Instance == null || GameplayManager.Instance == null || (ShouldWaitForNicknames && !NetworkManager.Instance.NicknamesReceived))
        {
            return;
        }

        if (GameplayManager.Instance.RaceState != RaceStateIDs.Racing)
        {
            return;
        }

        // Copies the list, so later changes in UsersManager reach this manager only through the
        // subscribed events.
        m_racingUsers = new List<User>(UsersManager.Instance.Users);
        // Called for its side effects: sorting racing users, setting ranks and firing
        // UpdateCallback.
        _GetOverallRanking(false);

        // Removed first, so a re-init after Reset() does not subscribe the handlers twice.
        UsersManager.Instance.OnUserAdded -= _OnUserAdded;
        UsersManager.Instance.OnUserRemoved -= _OnUserRemoved;
        UsersManager.Instance.OnUserAboutToBeRemoved -= _OnUserRemoved;
        UsersManager.Instance.OnUserAdded += _OnUserAdded;
        UsersManager.Instance.OnUserRemoved += _OnUserRemoved;
        UsersManager.Instance.OnUserAboutToBeRemoved += _OnUserRemoved;
        m_isInit = true;
    }

    void OnDestroy()
    {
        m_isInit = false;
        UpdateCallback = null;

        UsersManager.Instance.OnUserAdded -= _OnUserAdded;
        UsersManager.Instance.OnUserRemoved -= _OnUserRemoved;
        UsersManager.Instance.OnUserAboutToBeRemoved -= _OnUserRemoved;

        m_arrivedUsers.Clear();
        m_racingUsers.Clear();
        m_removedUsers.Clear();
        m_arrivedUsersTimesS.Clear();

        m_arrivedUsers = null;
        m_racingUsers = null;
        m_removedUsers = null;
        m_arrivedUsersTimesS = null;
    }

    public User GetRacingUser(int userId)
    {
        for (int i = 0, count = NumUsersRacing; i < count; ++i)
        {
            User user = m_racingUsers[i];
            if (user != null && user.Id == userId)
            {
                return user;
            }
        }
        return null;
    }

    /// <summary>
    /// Locates refUser as the first racing entry whose Rank is at least refUser's and equal to it;
    /// otherwise it returns null. It then searches ahead, nearest first, for a user at least
    /// minDistMeters closer to the finish, and if none exists searches behind. For example, with
    /// ref at 100 m and users ahead at 98 and 95 m, 98 is skipped (gap 2) and 95 is returned.
    /// </summary>
    public User GetCloseRacingUser(User refUser, float minDistMeters = 4f)
    {
        if (refUser == null)
        {
            return null;
        }

        var numRacing = NumUsersRacing;
        User user;
        int refIndex = -1;
        int i;
        for (i = 0; i < numRacing; ++i)
        {
            user = m_racingUsers[i];
            if (user == null || user.Rank < refUser.Rank)
            {
                continue;
            }

            if (user.Rank == refUser.Rank)
            {
                refIndex = i;
            }
            break;
        }

        if (refIndex < 0)
        {
            return null;
        }

        for (i = refIndex - 1; i >= 0; --i)
        {
            user = m_racingUsers[i];
            if (user == null || refUser.DistanceToFinish - user.DistanceToFinish < minDistMeters)
            {
                continue;
            }
            return user;
        }

        for (i = refIndex + 1; i < numRacing; ++i)
        {
            user = m_racingUsers[i];
            if (user == null || user.DistanceToFinish - refUser.DistanceToFinish < minDistMeters)
            {
                continue;
            }
            return user;
        }

        return null;
    }

    /// <summary>
    /// States ordered after Finished are treated as a removal. Otherwise the user is cleared from
    /// the removed and arrived lists (times kept parallel) and appended to racing if absent; the
    /// next sort places it.
    /// </summary>
    private void _OnUserAdded(User user)
    {
        if (user.UserRuleState > UserStateIDs.Finished)
        {
            _OnUserRemoved(user, user.UserRuleState);
            return;
        }

        var i = _GetRankedUserIndex(user, m_removedUsers);
        if (i > -1)
        {
            m_removedUsers.RemoveAt(i);
        }

        i = _GetRankedUserIndex(user, m_arrivedUsers);
        if (i > -1)
        {
            m_arrivedUsers.RemoveAt(i);
            m_arrivedUsersTimesS.RemoveAt(i);
        }

        i = _GetRankedUserIndex(user, m_racingUsers);
        if (i < 0)
        {
            m_racingUsers.Add(user);
        }
    }

    /// <summary>
    /// Also subscribed to OnUserAboutToBeRemoved, so it can run twice for one user; the index
    /// checks keep lists free of duplicates.
    /// </summary>
    private void _OnUserRemoved(User user, UserStateIDs lastUserState)
    {
        var i = _GetRankedUserIndex(user, m_racingUsers);
        if (i > -1)
        {
            m_racingUsers.RemoveAt(i);
        }

        if (lastUserState == UserStateIDs.Finished)
        {
            if (!m_isArrivalAlreadyPopped && user.IsLocal)
            {
                SoundsManager.Instance.SetupMainMusic(SoundMusic.Marina);
                SoundsManager.Instance.PlaySound(SoundAction.Victory);
                m_isArrivalAlreadyPopped = true;

                LobbyPopupsOverlayManager lobbyPopupOverlay = LobbyPopupsOverlayManager.Instance;
                // Notifies the overlay immediately if it exists; otherwise it records a pending
                // notification.
                if (lobbyPopupOverlay != null)
                    lobbyPopupOverlay.CheckNotificationsLogic(1);
                else
                    LobbyPopupsOverlayManager.NumPendingFinishedRegattasForNotifs++;
            }

            i = _GetRankedUserIndex(user, m_arrivedUsers);
            if (i < 0)
            {
                // Room time minus race start, made absolute and integer-divided to whole seconds;
                // for example, 125900 ms becomes 125 s.
                var diffMs = (int) (BoatStatesManager.Instance.RoomTimeMs - GameplayManager.Instance.RaceStartTimeMs);
                var diffS = Mathf.Abs(diffMs) / 1000;

                m_arrivedUsersTimesS.Add(diffS);
                m_arrivedUsers.Add(user);
            }

            user.DistanceToLegEnd = 0f;
            user.DistanceToFinish = 0f;
            user.DistanceFromFirst = 0f;
            user.HasPenalty = false;
            user.UserRuleState = UserStateIDs.Finished;

            i = _GetRankedUserIndex(user, m_removedUsers);
            if (i > -1)
            {
                m_removedUsers.RemoveAt(i);
            }

            return;
        }

        // A later non-finish removal of an already arrived user keeps them arrived and re-marks
        // them Finished.
        i = _GetRankedUserIndex(user, m_arrivedUsers);
        if (i > -1)
        {
            user.DistanceToLegEnd = 0f;
            user.DistanceToFinish = 0f;
            user.DistanceFromFirst = 0f;
            user.HasPenalty = false;
            user.UserRuleState = UserStateIDs.Finished;
            return;
        }

        i = _GetRankedUserIndex(user, m_racingUsers);
        if (i > -1)
        {
            m_racingUsers.RemoveAt(i);
        }

        i = _GetRankedUserIndex(user, m_removedUsers);

        user.DistanceToLegEnd = 0f;
        user.DistanceToFinish = 0f;
        user.DistanceFromFirst = 0f;
        user.HasPenalty = false;

        // The user is marked disqualified whatever the reported state, and added to the front of
        // the removed list only if not already present.
        if (user.UserRuleState != UserStateIDs.Disqualified)
        {
            user.UserRuleState = UserStateIDs.Disqualified;
        }

        if (i < 0)
        {
            m_removedUsers.Insert(0, user);
        }
    }

    /// <summary>
    /// Matches by Id, not by reference, so a new User object for the same player is found. A null
    /// user or null list yields -1.
    /// </summary>
    private int _GetRankedUserIndex(User user, List<User> collection)
    {
        if (user == null)
        {
            return -1;
        }

        for (int i = 0, count = collection != null ? collection.Count : 0; i < count; ++i)
        {
            var otherUser = collection[i];
            if (otherUser == null || user.Id != otherUser.Id)
            {
                continue;
            }
            return i;
        }

        return -1;
    }

    /// <summary>
    /// Same Id search as the index lookup, but returns the stored instance.
    /// </summary>
    private User _GetRankedUser(User user, List<User> collection)
    {
        if (user == null)
        {
            return null;
        }

        for (int i = 0, count = collection != null ? collection.Count : 0; i < count; ++i)
        {
            var otherUser = collection[i];
            if (otherUser == null || user.Id != otherUser.Id)
            {
                continue;
            }
            return otherUser;
        }

        return null;
    }

    /// <summary>
    /// Ranks arrived users first, then racing users, then removed users unless activeOnly. For
    /// example, 2 arrived, 3 racing and 1 removed get ranks 1-2, 3-5 and 6. With activeOnly,
    /// removed users keep their old Rank.
    /// </summary>
    private List<User> _GetOverallRanking(bool activeOnly, bool shouldSort = true)
    {
        var users = new List<User>();

        int rank = 0;
        User user;
        for (int i = 0, count = m_arrivedUsers != null ? m_arrivedUsers.Count : 0; i < count; ++i)
        {
            user = m_arrivedUsers[i];
            user.Rank = (rank = rank + 1);
            users.Add(user);
        }

        if (shouldSort)
        {
            UsersManager.RankSorter sorter = new UsersManager.RankSorter();
            m_racingUsers.Sort(sorter);
        }

        for (int i = 0, count = m_racingUsers != null ? m_racingUsers.Count : 0; i < count; ++i)
        {
            user = m_racingUsers[i];
            user.Rank = (rank = rank + 1);
            users.Add(user);
        }

        if (!activeOnly)
        {
            for (int i = 0, count = m_removedUsers != null ? m_removedUsers.Count : 0; i < count; ++i)
            {
                user = m_removedUsers[i];
                user.Rank = (rank = rank + 1);
                users.Add(user);
            }
        }

        if (shouldSort && UpdateCallback != null)
        {
            UpdateCallback();
        }

        return users;
    }

    /// <summary>
    /// Compares names with case-sensitive string equality against arrived users only.
    /// </summary>
    public bool IsUserArrivedByName(string name)
    {
        bool isUserArrived = false;

        if (CurrentArrivedList != null)
        {
            foreach (var user in CurrentArrivedList)
            {
                if (user.Name == name)
                {
                    isUserArrived = true;
                    break;
                }
            }
        }

        return isUserArrived;
    }

    /// <summary>
    /// Zero-pads both fields to two digits, with larger values printed in full. For example, (3, 7,
    /// "+") gives "+03:07" and (0, 0) gives "00:00".
    /// </summary>
    private string _FormatTime(int minutes, int seconds, string prefix = null)
    {
        var resString = prefix != null ? prefix : string.Empty;

        if (minutes > 0)
        {
            resString += (minutes < 10 ? "0" + minutes : minutes.ToString()) + ":";
        }
        else
        {
            resString += "00:";
        }

        if (seconds > 0)
        {
            resString += seconds < 10 ? "0" + seconds : seconds.ToString();
        }
        else
        {
            resString += "00";
        }

        return resString;
    }
}
