/*
 * Shows a ranked list of boats in a row of pooled entry widgets, rebuilding it from the ranking
 * and user singletons. Events from the gameplay, network and users managers drive it: visibility
 * changes add or drop UpdateList as a network-message handler, and focus changes force a refresh.
 * Each refresh rebuilds userDatas from the current users, sorts a copy into datas by rank, and
 * hands the first rankingRange entries to the slots. Non-forced refreshes are throttled by a
 * countdown ticked in LateUpdate, so a burst of messages yields one rebuild per window plus one
 * deferred rebuild when the window closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;

public class Leaderboard : MonoBehaviour
{
    /// <summary>
    /// Slot count used while minimized; RefreshLeaderboardList still caps it at the number of
    /// users.
    /// </summary>
    [SerializeField] int expandableListLengthMinimized = 3;

    [SerializeField] LeaderboardEntry first;
    [SerializeField] Transform expandableListRoot;
    [SerializeField] LeaderboardEntry last;
    [SerializeField] bool isMinimized;
    [SerializeField] bool alwaysVisible;
    [SerializeField] bool needsNickname;
    [SerializeField] bool m_shouldShowInactive = true;
    [SerializeField] Image m_minimizeArrowImage;

    [SerializeField] float m_minRefreshTimeS = 0.8f;

    [SerializeField] bool IsRoomPrivate = false;

    /// <summary>
    /// How many leading slots UpdateList may fill, recomputed by RefreshLeaderboardList before each
    /// placement.
    /// </summary>
    int rankingRange = 3;
    /// <summary>
    /// Throttle countdown in seconds; a negative value means no window is open and the next
    /// UpdateList runs at once.
    /// </summary>
    float m_currentRefreshTimeRemainingS = -1f;
    /// <summary>
    /// Set when a non-forced refresh arrives inside the window, so LateUpdate runs exactly one
    /// refresh when the window ends.
    /// </summary>
    bool m_hasPushedRefresh = false;

    /// <summary>
    /// Slot widgets found under expandableListRoot in OnEnable, inactive ones included; slot i
    /// shows place i + 1.
    /// </summary>
    LeaderboardEntry[] expandableLeaderboardItems;
    /// <summary>
    /// Sorted copy of userDatas that UpdateList reads by place.
    /// </summary>
    List<LeaderboardData> datas = new List<LeaderboardData>();
    /// <summary>
    /// Reused LeaderboardData objects, one per listed user, in the order the ranking manager
    /// returns them.
    /// </summary>
    List<LeaderboardData> userDatas = new List<LeaderboardData>();

    void Start()
    {
        // Makes the ranking manager wait for nicknames when this board needs them, matching the
        // early return in UpdateList.
        Singleton<RankingManager>.Instance.ShouldWaitForNicknames = needsNickname;
    }

    void LateUpdate()
    {
        // Ticks only while a throttle window is open. Example with 0.8 s: a refresh at t=0 opens
        // the window, messages at 0.3 and 0.5 only set m_hasPushedRefresh, and at about 0.8 one
        // refresh runs and opens a new window.
        if (m_currentRefreshTimeRemainingS >= 0f)
        {
            m_currentRefreshTimeRemainingS -= Time.deltaTime;
            if (m_currentRefreshTimeRemainingS <= 0f)
            {
                // Closing the window before calling UpdateList lets that call run instead of being
                // deferred again.
                m_currentRefreshTimeRemainingS = -1f;

                if (m_hasPushedRefresh)
                {
                    m_hasPushedRefresh = false;

                    UpdateList();
                }
            }
        }
    }

    void OnEnable()
    {
        // Visibility is evaluated before subscribing, so a board enabled in a private room or
        // mid-race shows its state at once.
        UpdateVisibility();

        if (Singleton<GameplayManager>.Instance != null)
        {
            Singleton<GameplayManager>.Instance.OnRaceStateChanged += UpdateVisibility;
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += UpdateVisibility;
        }

        if (expandableListRoot != null)
        {
            // The slot array must exist before RefreshLeaderboardList and UpdateList, which both
            // read its length.
            expandableLeaderboardItems = expandableListRoot.GetComponentsInChildren<LeaderboardEntry>(true);

            RefreshLeaderboardList();
        }

        if (Singleton<UsersManager>.Instance != null)
        {
            Singleton<UsersManager>.Instance.OnUserFocused += OnUserFocused;
        }
    }

    void OnDisable()
    {
        if (Singleton<GameplayManager>.Instance != null)
        {
            Singleton<GameplayManager>.Instance.OnRaceStateChanged -= UpdateVisibility;
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= UpdateVisibility;
        }

        if (Singleton<NetworkManager>.Instance != null)
        {
            // Drops the message handler UpdateVisibility may have added, so a disabled board no
            // longer refreshes from network traffic.
            Singleton<NetworkManager>.Instance.OnReceivedMessage -= UpdateList;
        }

        if (Singleton<UsersManager>.Instance != null)
        {
            Singleton<UsersManager>.Instance.OnUserFocused -= OnUserFocused;
        }
    }

    void OnUserFocused(User focusedUser)
    {
        // Forces a refresh so the focus highlight moves without waiting for the throttle window.
        UpdateList(true);
    }

    /// <summary>
    /// A private room is always shown; otherwise alwaysVisible shows the board once the race is
    /// past Pending, and by default it shows only while racing with at least two boats listed.
    /// </summary>
    void UpdateVisibility()
    {
        var isVisible = false;

        Challenge? challenge = Singleton<GameplayManager>.Instance.GetCurrentChallenge();

        if (challenge != null && challenge.Value.config.isPrivate)
        {
            isVisible = true;
            // Nothing in this component sets the flag back to false, so UpdatePlayers keeps
            // listing every known user from here on.
            IsRoomPrivate = true;
        }
        else if (alwaysVisible)
        {
            isVisible = Singleton<GameplayManager>.Instance.RaceState > RaceStateIDs.Pending;
        }
        else if (Singleton<GameplayManager>.Instance.RaceState == RaceStateIDs.Racing)
        {
            // Counts users the same way UpdatePlayers lists them, so with inactive boats excluded
            // a race with one active boat stays hidden.
            var activeUsers = Singleton<RankingManager>.Instance != null
                ? (m_shouldShowInactive ? Singleton<RankingManager>.Instance.OverallList : Singleton<RankingManager>.Instance.ActiveOnlyList)
                : new List<User>();
            isVisible = (activeUsers.Count > 1);
        }

        if (Singleton<NetworkManager>.Instance != null)
        {
            if (isVisible)
            {
                // Removing first keeps a single subscription across visible passes, since C#
                // events allow duplicate subscriptions.
                Singleton<NetworkManager>.Instance.OnReceivedMessage -= UpdateList;
                Singleton<NetworkManager>.Instance.OnReceivedMessage += UpdateList;
            }
            else
            {
                Singleton<NetworkManager>.Instance.OnReceivedMessage -= UpdateList;
            }
        }

        // Hiding clears every slot; showing is left to UpdateList, which activates only the slots
        // it fills.
        if (!isVisible)
        {
            if (first)
            {
                first.gameObject.SetActive(false);
            }

            if (expandableLeaderboardItems != null)
            {
                for (var i = 0; i < expandableLeaderboardItems.Length; i++)
                {
                    expandableLeaderboardItems[i].gameObject.SetActive(false);
                }
            }

            if (last)
            {
                last.gameObject.SetActive(false);
            }
        }
    }

    void UpdatePlayers()
    {
        var userMgr = Singleton<UsersManager>.Instance;
        var rankingsMgr = Singleton<RankingManager>.Instance;

        // Takes the sorted list of either everyone or only active boats; with no ranking manager
        // the list is empty.
        var users = rankingsMgr != null
            ? (m_shouldShowInactive ? rankingsMgr.OverallSortedList : rankingsMgr.ActiveOnlySortedList)
            : new List<User>();

        if (userMgr != null)
        {
            // when spectating, there might not be listener callbacks for leaderboard generation, so copy from all the existing users
            if (users.Count == 0 && NetworkManager.IsSpectatorMode || IsRoomPrivate)
            {
                // Because && binds tighter than ||, a private room always takes the full user
                // list, while spectating does so only when the ranking list is empty.
                users = userMgr.Users;
            }
        }

        // Times are matched to users by index, so times[i] goes to the i-th user of the list.
        var times = rankingsMgr != null
            ? rankingsMgr.TimesTexts
            : new List<string>();

        var usersListCount = users.Count;
        var timesListCount = times.Count;

        var focusedUserId = -1;

        User userLocal = null;

        if (userMgr != null)
        {
            if (userMgr.FocusedUser != null)
            {
                focusedUserId = Singleton<UsersManager>.Instance.FocusedUser.Id;
            }

            if (userMgr.LocalUser != null)
            {
                userLocal = Singleton<UsersManager>.Instance.LocalUser;
            }
        }

        // Trims or grows userDatas to the user count, reusing existing objects across refreshes.
        while (userDatas.Count > usersListCount)
        {
            userDatas.RemoveAt(userDatas.Count - 1);
        }

        while (userDatas.Count < usersListCount)
        {
            userDatas.Add(new LeaderboardData());
        }

        for (var i = 0; i < usersListCount; i++)
        {
            // Distances become relative to the local user when one exists; see
            // LeaderboardData.CopyFrom.
            userDatas[i].CopyFrom(users[i], userLocal);
            userDatas[i].IsFocused = users[i].Id == focusedUserId;

            // When there are fewer times than users, the later entries keep the TimeText they had
            // from an earlier refresh.
            if (i < timesListCount)
            {
                userDatas[i].TimeText = times[i];
            }
        }
    }

    void SortList()
    {
        datas.Clear();
        datas.AddRange(userDatas);

        // Ascending by Rank, so a rank of 0 sorts ahead of rank 1; List.Sort is not stable, so
        // equal ranks may swap order between refreshes.
        datas.Sort((x, y) => x.Rank.CompareTo(y.Rank));
    }

    void UpdateList()
    {
        UpdateList(false);
    }

    void UpdateList(bool shouldForce)
    {
        // Until nicknames arrive the call is dropped, not deferred.
        if (needsNickname && !Singleton<NetworkManager>.Instance.NicknamesReceived)
        {
            return;
        }

        // Inside an open window a non-forced call only marks a pending refresh; a forced call
        // falls through and also restarts the window.
        if (!shouldForce && m_currentRefreshTimeRemainingS >= 0f)
        {
            m_hasPushedRefresh = true;
            return;
        }
        else
        {
            m_currentRefreshTimeRemainingS = m_minRefreshTimeS;
        }

        UpdatePlayers();

        // Recomputes rankingRange from the freshly sized userDatas before slots are filled.
        RefreshLeaderboardList();
        SortList();

        var datasCount = datas.Count;

        int place = -1;
        // Slot 0 shows the first ranked boat (place 1).
        while (++place < expandableLeaderboardItems.Length)
        {
            var userData = GetDataByPlace(place + 1);

            // Example with six slots, five users and minimized length 3: rankingRange is 3, so
            // slots 0 to 2 show places 1 to 3 and slots 3 to 5 are hidden.
            if (userData != null && place < rankingRange)
            {
                expandableLeaderboardItems[place].SetUser(userData);
                expandableLeaderboardItems[place].gameObject.SetActive(true);
            }
            else
            {
                expandableLeaderboardItems[place].gameObject.SetActive(false);
            }
        }
    }

    LeaderboardData GetDataByPlace(int place)
    {
        // Places are 1-based; anything outside 1 to datas.Count returns null and that slot is
        // hidden.
        return place >= 1 && place <= datas.Count ? datas[place - 1] : null;
    }

    public void ToggleSize()
    {
        isMinimized = !isMinimized;

        if (m_minimizeArrowImage != null)
        {
            // Negating the y scale turns the arrow image upside down to mirror the new state.
            var scale = m_minimizeArrowImage.rectTransform.localScale;
            scale.y *= -1;
            m_minimizeArrowImage.rectTransform.localScale = scale;
        }

        // The forced refresh applies the new range at once instead of waiting for the throttle
        // window.
        UpdateList(true);
        RefreshLeaderboardList();
    }

    void RefreshLeaderboardList()
    {
        // The number of slots shown: with five users and a minimized length of 3 it stays 3.
        rankingRange = isMinimized ? expandableListLengthMinimized : expandableLeaderboardItems.Length;

        rankingRange = Mathf.Min(rankingRange, userDatas.Count);
    }
}

/// <summary>
/// Display record for one leaderboard row, filled from a User or copied between rows; Different and
/// CopyFrom let an entry skip redrawing when nothing changed.
/// </summary>
[Serializable]
public class LeaderboardData
{
    public bool IsLocal;

    public float DistanceDelta;

    public string Penalty;

    public bool Show;

    public string TimeText;

    public bool IsFocused;

    public bool IsClose;

    public bool IsCertified;

    public string Nickname = string.Empty;
    public Color Color = Color.white;
    public UserStateIDs UserState = UserStateIDs.None;
    public int Rank;
    public int Id = -1;

    public LeaderboardData()
    {
    }

    public LeaderboardData(UserStateIDs userState, string name, int place, Color color, bool isLocal,
        float distanceDelta, string penalty, bool show, int id, bool isFocused = false, bool isCertified = false)
    {
        Nickname = name;
        Rank = place;
        Color = color;
        IsLocal = isLocal;
        DistanceDelta = distanceDelta;
        UserState = userState;
        Penalty = penalty;
        Show = show;
        Id = id;
        IsFocused = isFocused;
        TimeText = null;
        IsCertified = isCertified;
    }

    public bool Different(LeaderboardData data)
    {
        // Compares every displayed field; a null argument counts as different.
        return (data == null ||
                data.Id != Id ||
                data.Nickname != Nickname ||
                data.Rank != Rank ||
                data.Color != Color ||
                data.IsLocal != IsLocal ||
                data.Show != Show ||
                data.DistanceDelta != DistanceDelta ||
                data.UserState != UserState ||
                data.Penalty != Penalty ||
                data.IsFocused != IsFocused ||
                data.IsClose != IsClose ||
                data.TimeText != TimeText ||
                data.IsCertified != IsCertified);
    }

    /// <summary>
    /// Copies every field except TimeText, which SetUser reads from its argument; a null source
    /// only hides the row by clearing Show.
    /// </summary>
    public void CopyFrom(LeaderboardData data)
    {
        if (data != null)
        {
            Nickname = data.Nickname;
            Rank = data.Rank;
            Color = data.Color;
            IsLocal = data.IsLocal;
            DistanceDelta = data.DistanceDelta;
            UserState = data.UserState;
            Penalty = data.Penalty;
            Id = data.Id;
            IsFocused = data.IsFocused;
            IsClose = data.IsClose;
            Show = true;
            IsCertified = data.IsCertified;
        }
        else
        {
            Show = false;
        }
    }

    public void CopyFrom(User user, User localUser = null)
    {
        if (user != null)
        {
            Nickname = user.Name;
            Rank = user.Rank;
            Color = user.Color;
            IsLocal = user.IsLocal;
            // Example: a user at 120 with the local user at 100 gives +20, and the local user's
            // own delta is 0; with no local user the raw distance from first is kept.
            DistanceDelta = localUser == null ? user.DistanceFromFirst : (user.DistanceFromFirst - localUser.DistanceFromFirst);
            Penalty = null;
            UserState = user.UserRuleState;
            Id = user.Id;

            // A penalized user gets the code of its last penalty, or an empty string when there is
            // no last penalty, and a zero distance delta; users without a penalty get a null
            // Penalty.
            if (user.HasPenalty)
            {
                Penalty = user.HasPenalty && user.LastPenalty != null ? Penalties.GetPenaltyNumber(user.LastPenalty.Reason) : string.Empty;
                DistanceDelta = 0f;
            }

            IsClose = user.IsCloseToOther;
            Show = true;
            IsCertified = user.IsCertified;
        }
        else
        {
            Show = false;
        }
    }
}
