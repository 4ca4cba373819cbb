using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;

public class UsersManager : Singleton<UsersManager> {

    /// <summary> For debug: log each time two boats swap ranking positions. </summary>
    public bool DBG_LogPositionSwaps = false;
    /// <summary> For debug: log the states of each players in each frame. </summary>
    public bool DBG_StatesOfPlayers = false;

    /// <summary> The callback invoked whenever a new user is added. </summary>
    public Action<User> OnUserAdded;
    /// <summary> The callback invoked whenever a user is defined as the focused user (e.g. to be followed by the camera). </summary>
    public Action<User> OnUserFocused;
    /// <summary> The callback invoked whenever a user is removed (not necessarily arrived, can be disqualified). </summary>
    public Action<User, UserStateIDs> OnUserRemoved;
    /// <summary> The callback invoked whenever a user is about to be removed (and before the actual removal happens).  </summary>
    public Action<User, UserStateIDs> OnUserAboutToBeRemoved;
    /// <summary> The callback invoked whenever the user ranking has been updated. </summary>
    public Action<List<User>> OnUserRankingUpdated;


    /// <summary> The list of active users. </summary>
    private List<User> activeUsers = new List<User>();

    /// <summary> The list of all users, including ones that have disconnected. </summary>
    private Dictionary<int, User> allUsers = new Dictionary<int, User>();

    // how often to sort the users
    private const float timeBetweenSort = 0.5f; // 0.08f for frequent sort, 0.5f for seldom sort

    // The maximum distance between boats to be considered in a close race
    [Header("Ranking")]
    [SerializeField] private float maxDistanceForCloseRace = 5.0f;

    [SerializeField] private float minTimeAfterStart = 30.0f; // in seconds

    /// <summary> Time of next sort. </summary>
    private float nextSortTime = -1;

    /// <summary> How much time, in seconds, a User must be notified that he has arrived before being removed. </summary>
    private float m_arrivedUserRemovalDelayS = 20f;
    /// <summary> All the User removals that must be delayed. </summary>
    [SerializeField] private List<DelayedUserRemoval> m_delayedUsersRemoval = new List<DelayedUserRemoval>();


    /// <summary> The number of ALL users, including the ones that got disconnected. </summary>
    public int AllUsersCount {
        get {
            return this.allUsers.Count;
        }
    }

    /// <summary> The list of active users (they are sorted by ranking but must be manually updated -- see <see cref="SortUserByLegAndDistance"/>) </summary>
    public List<User> Users {
        get {
            return activeUsers;
        }
    }

    /// <summary> The number of active users. </summary>
    public int UsersCount {
        get {
            return activeUsers.Count;
        }
    }

    /// <summary> The user corresponding to the player. </summary>
    public User LocalUser {
        get;
        private set;
    }

    /// <summary> The spectated user. Wrapped by to use a getter only (we shouldn't be able to set this value directly, but use FocusOnUser). </summary>
    public User FocusedUser {
        get;
        private set;
    }

    /// <summary> The local user if the spectated user is unassigned, or the spectated user otherwise. </summary>
    public User MainUser {
        get {
            return FocusedUser == null ? LocalUser : FocusedUser;
        }
    }


    /// <summary>
    /// Coroutine Start: subscribes to scene loads at once, then waits until the gameplay manager
    /// has loaded the level config before reading the removal delay from its rules.
    /// </summary>
    private IEnumerator Start() {
        var gameManager = Singleton<GameManager>.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        if (sceneController != null) {
            sceneController.OnSceneLoaded += this._OnSceneLoaded;
        }

        // Waiting for level config to be available
        yield return new WaitUntil(() => Singleton<GameplayManager>.Instance != null && Singleton<GameplayManager>.Instance.LevelConfigLoaded);

        // Getting the delay used when a boat arrived from the game rules
        m_arrivedUserRemovalDelayS = Singleton<GameplayManager>.Instance.LevelConfig.Rule.RemovalAfterFinishOrDisqualificationMs * 0.0009f;
    }

    private void Update() {
        var gameManager = Singleton<GameManager>.Instance;
        // Ranking only runs inside a gameplay scene; removals and delayed removals still run every
        // frame.
        if (gameManager != null && gameManager.SceneController.IsInGameplayScene) {
            this.SortUserByLegAndDistance();
        }

        // Remove users if states have been received from the network
        for (int i = 0; i < this.Users.Count; i++) this.RemoveIfRemovedByServer(this.Users[i]);

        this._HandleDelayedUsersRemoval();
    }

    /// <summary>
    /// Create a new user and add it to the <see cref="UsersManager"/>.
    /// If there is already a user for the same id, it will be returned as an user, but, obviously, not added twice.
    /// </summary>
    /// <param name="id">The user ID.</param>
    /// <param name="initState">The initial state.</param>
    /// <param name="name">The user name.</param>
    /// <param name="eloRating">The user Elo Rating.</param>
    /// <param name="boatconfig">The boat configuration (used to know which boat hull model to instantiate). </param>
    /// <param name="isLocal">Whether the user should be attach to this client.</param>
    /// <param name="customProperties">The photon hashtable for custom properties. </param>
    /// <returns></returns>
    public User AddUser(int id, BoatState initState, string name = null, int eloRating = 0, BoatConfig boatconfig = null, bool isLocal = false, ExitGames.Client.Photon.Hashtable customProperties = null) {
        // Duplicate ids are not added twice: the existing active user is returned and OnUserAdded
        // is not raised again. Only active users are searched, so a disconnected id gets a new
        // User that replaces the one in allUsers.
        User user = this.GetUserById(id);
        if (user != null) return user;

        user = new User(id, name, eloRating, boatconfig, initState, isLocal);
        user.Color = new Color(0.5f, 0.5f, 0.5f);

        // Casts assume the Photon properties hold a string and a bool; another type throws
        // InvalidCastException.
        if (customProperties != null && customProperties.ContainsKey("COUNTRY")) {
            user.Country = (string)customProperties["COUNTRY"];
        }

        if (customProperties != null && customProperties.ContainsKey("CERTIFIED")) {
            user.IsCertified = (bool)customProperties["CERTIFIED"];
        } else {
            user.IsCertified = false;
        }

        this.activeUsers.Add(user);
        // allUsers keeps every user ever added, so names and ids stay resolvable after removal
        // from activeUsers.
        this.allUsers[id] = user;

        if (user.IsLocal) this.LocalUser = user; // this user is attached to the local client

        if (this.OnUserAdded != null) this.OnUserAdded(user);
        return user;
    }

    /// <summary>
    /// Remove a user previously added with <see cref="AddUser"/>.
    /// </summary>
    /// <param name="user">The user to be removed.</param>
    /// <param name="shouldDispose">Whether it should immediately dispose the user (i.e. destroy the boat model) -- set it to <c>false</c> if it's already done.</param>
    /// <param name="forcedState">The state to be notified for this user. Must be <c>Removed</c>, <c>Disqualified</c> or <c>Finished</c> (if kept to <c>None</c>, the currently known state will be notified).</param>
    /// <returns>Whether the user could be found (and removed).</returns>
    public bool RemoveUser(User user, bool shouldDispose = true, UserStateIDs forcedState = UserStateIDs.None) {
        int removedIndex;
        if (user == null || (removedIndex = this.activeUsers.IndexOf(user)) < 0) return false;

        // A Finished user keeps its Finished state even if another state is forced, so it still
        // gets the delayed removal.
        var state = forcedState != UserStateIDs.None && user.UserRuleState != UserStateIDs.Finished ? forcedState : user.UserRuleState;

        return RemoveUserByIndex(removedIndex, shouldDispose, state);
    }

    /// <summary>
    /// Remove a user previously added with <see cref="AddUser"/>.
    /// </summary>
    /// <param name="index">The index of the user in the list of active users (this is not the ID, but simply the current index of the joined user).</param>
    /// <param name="shouldDispose">Whether it should immediately dispose the user (i.e. destroy the boat model) -- set it to <c>false</c> if it's already done.</param>
    /// <param name="forcedState">The state to be notified for this user. Must be <c>Removed</c>, <c>Disqualified</c> or <c>Finished</c> (if kept to <c>None</c>, the currently known state will be notified).</param>
    /// <returns>Whether the user could be found (and removed).</returns>
    public bool RemoveUserByIndex(int index, bool shouldDispose = true, UserStateIDs forcedState = UserStateIDs.None) {
        if (index < 0 || index >= this.activeUsers.Count) return false;

        var candidate = this.activeUsers[index];
        if (candidate != null) {
            var state = forcedState != UserStateIDs.None && candidate.UserRuleState != UserStateIDs.Finished ? forcedState : candidate.UserRuleState;

            // Apply removal delay if required for this user
            if (state == UserStateIDs.Finished && m_arrivedUserRemovalDelayS > 0f) {
                var delayedUserRemoval = new DelayedUserRemoval {
                    User = candidate, RemainingTimeS = m_arrivedUserRemovalDelayS
                };
                // Contains uses DelayedUserRemoval.Equals, which compares user ids, so calling
                // this every frame for a finished user keeps one entry and does not reset its
                // countdown.
                if (!m_delayedUsersRemoval.Contains(delayedUserRemoval)) {
                    m_delayedUsersRemoval.Add(delayedUserRemoval);
                }
                return false;
            }

            if (shouldDispose) {
                // cleanup boat representation
                if (Singleton<NetworkManager>.Instance != null && Singleton<NetworkManager>.Instance.GameMode == NetworkManager.Mode.Observation) {
                    // In observation mode, a boat still in the race is not disposed.
                    shouldDispose = !candidate.IsInRace;
                }

                if (shouldDispose) {
                    candidate.Dispose();
                }
            }

            if (candidate == LocalUser) {
                LocalUser = null; // local user is removed
            }

            if (this.OnUserRemoved != null) {
                this.OnUserRemoved(candidate, state);
            }
        }
        // A null entry is still removed from the list and reported as found.
        this.activeUsers.RemoveAt(index);
        return true;
    }

    /// <summary>
    /// Remove a user previously added with <see cref="AddUser"/>.
    /// </summary>
    /// <param name="id">The user ID.</param>
    /// <param name="shouldDispose">Whether it should immediately dispose the user (i.e. destroy the boat model) -- set it to <c>false</c> if it's already done.</param>
    /// <param name="forcedState">The state to be notified for this user. Must be <c>Removed</c>, <c>Disqualified</c> or <c>Finished</c>.</param>
    /// <returns>Whether the user could be found (and removed).</returns>
    public bool RemoveUserById(int id, bool shouldDispose = true, UserStateIDs forcedState = UserStateIDs.None) {
        for (int i = 0, count = this.activeUsers.Count; i < count; i++) {
            var candidate = this.activeUsers[i];
            if (candidate != null && candidate.Id == id) {
                // The state is resolved here as well as in RemoveUserByIndex; both apply the same
                // rule, so the result is the same.
                return RemoveUserByIndex(i, shouldDispose, forcedState != UserStateIDs.None && candidate.UserRuleState != UserStateIDs.Finished ? forcedState : candidate.UserRuleState);
            }
        }
        return false;
    }

    /// <summary>
    /// Remove a user previously added with <see cref="AddUser"/>.
    /// </summary>
    /// <param name="name">The user name.</param>
    /// <param name="shouldDispose">Whether it should immediately dispose the user (i.e. destroy the boat model) -- set it to <c>false</c> if it's already done.</param>
    /// <returns>Whether the user could be found (and removed).</returns>
    public bool RemoveUserByName(string name, bool shouldDispose = true) {
        if (string.IsNullOrEmpty(name)) return false;
        for (int i = 0, count = this.activeUsers.Count; i < count; i++) {
            var candidate = this.activeUsers[i];
            if (candidate != null && candidate.Name == name) {
                return RemoveUserByIndex(i, shouldDispose);
            }
        }
        return false;
    }

    /// <summary>
    /// Removes all the users in <see cref="activeUsers"/> and clears it (<c>activeUsers</c> will have count of 0).
    /// </summary>
    /// <param name="shouldDispose">Whether to dispose all the user representations.</param>
    public void RemoveAllUsers(bool shouldDispose = true) {
        // Forcing users state termination
        for (int i = this.activeUsers.Count - 1; i >= 0; i--) {
            // Iterates backwards because each removal shifts later indices. Finished users are
            // only queued there, so they are disposed and notified here; the lists are cleared
            // afterwards.
            var candidate = this.activeUsers[i];
            if (!this.RemoveUserByIndex(i, shouldDispose) && candidate != null) {
                if (shouldDispose) candidate.Dispose();
                if (candidate == LocalUser) LocalUser = null;
                if (this.OnUserRemoved != null) this.OnUserRemoved(candidate, candidate.UserRuleState);
            }
        }

        this.activeUsers.Clear();
        this.m_delayedUsersRemoval.Clear();
    }

    /// <summary>
    /// Disposes all the user representations, then clears <see cref="activeUsers"/> and the pending delayed removals.
    /// </summary>
    public void ClearAllUsers() {
        // Unlike RemoveAllUsers, this disposes directly, with no callbacks and no observation-mode
        // exception. allUsers is left intact.
        for (int i = 0, count = this.activeUsers.Count; i < count; i++) {
            var u = this.activeUsers[i];
            if (u != null) {
                u.Dispose();
            }
        }

        this.activeUsers.Clear();
        this.m_delayedUsersRemoval.Clear();
        LocalUser = null;
    }

    /// <summary> Get the <see cref="User"/> for an ID (or null if not found). </summary>
    /// <param name="id">The integer ID. </param>
    /// <param name="all">Whether to search in ALL users (including the one that might be disconnected), or only the connected (active) users. </param>
    public User GetUserById(int id, bool all = false) {
        // With all set, disconnected users are found first; otherwise only activeUsers is scanned
        // linearly.
        if (all && this.allUsers.ContainsKey(id)) return this.allUsers[id];

        var count = activeUsers.Count;
        for (var i = 0; i < count; ++i) {
            var u = activeUsers[i];
            if (u != null && u.Id == id) {
                return u;
            }
        }

        return null;
    }

    public bool TryGetUserByIdIncludingDisconnected(int id, out User user) {
        return allUsers.TryGetValue(id, out user);
    }
    
    public string GetUserNameById(int id) {
        // The indexer throws on a missing id; the exception is caught so a missing id returns
        // null.
        try {
            var user = this.allUsers[id];
            return user.Name;
        }
        catch (KeyNotFoundException) {
            return null;
        }
    }

    /// <summary> Get the <see cref="User"/> for an name (or null if not found). </summary>
    /// <param name="name">The user name. </param>
    public User GetUserByName(string name) {
        if (name == null) return null;

        var count = activeUsers.Count;
        for (var i = 0; i < count; ++i) {
            var u = activeUsers[i];
            if (u != null && u.Name == name) {
                return u;
            }
        }

        return null;
    }

    /// <summary> Get the <see cref="User"/> for a rank, or null if not found. </summary>
    /// <param name="rank">The ranking position, starting after 0. </param>
    public User GetUserByRank(int rank) {
        var count = activeUsers.Count;
        for (var i = 0; i < count; ++i) {
            var u = activeUsers[i];
            if (u != null && u.Rank == rank) {
                return u;
            }
        }

        return null;
    }

    /// <summary> Sets the <see cref="UsersManager.FocusedUser"/> to the given <see cref="User"/>. </summary>
    /// <param name="u">The user to focus on. Use null for "no user", which means using the local user again. </param>
    public void FocusOnUser(User u) {
        this.FocusedUser = u;
        // Focusing null falls back to LocalUser through MainUser, but the callback is not raised
        // for null.
        if (this.OnUserFocused != null && u != null) {
            this.OnUserFocused(u);
        }
    }

    /// <summary> Sets the <see cref="UsersManager.FocusedUser"/> to the User of the given name. </summary>
    /// <param name="name">The name of the user to focus. If no active user has this name, the focus is left unchanged. </param>
    public void FocusOnUser(string name) {
        for (var i = 0; i < activeUsers.Count; ++i) {
            // Entries are not null-checked here, unlike the other lookups.
            if (activeUsers[i].Name == name) {
                FocusOnUser(activeUsers[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Check all user state to see if it's disqualified or removed, in which case it will remove it from the <see cref="UsersManager"/>.
    /// Note that a user is also considered terminated if it's been waiting for more than rule.RemovalAfterFinishOrDisqualificationMs
    /// for some reason (e.g. last racer is not RTT detected as ready -- no more emitters around). 
    /// </summary>
    private void RemoveIfRemovedByServer(User user) {
        // During the tutorial no user is removed, either by state or by timeout.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning) return; // using a fake user)

        var userState = user.UserRuleState;
        bool shouldRemove = userState == UserStateIDs.Disqualified || userState == UserStateIDs.Removed;

        if (userState == UserStateIDs.Finished) {
            if (this.OnUserAboutToBeRemoved != null) {
                this.OnUserAboutToBeRemoved(user, userState);
            }
            // Finished users get the about-to-be-removed callback every frame while they wait in
            // the delayed queue, since they stay in activeUsers until the delay ends.
            this.RemoveUser(user, true, userState);
        }
        else if (shouldRemove) {
            this.RemoveUser(user, true, userState);
        }

        var boatStateManager = Singleton<BoatStatesManager>.Instance;
        if (boatStateManager == null) return;

        var gameplayManager = Singleton<GameplayManager>.Instance;
        if (gameplayManager == null) return;
        if (!gameplayManager.LevelConfigLoaded) return;
        // -1 means no terminated state has been applied yet, so the timeout does not apply.
        if (user.TimeOfTerminatedStateApplied == -1) return;

        // Both times are room milliseconds. Once the rule delay has passed, the user is forced to
        // Removed, but a Finished user is still only queued.
        if ((boatStateManager.RoomTimeMs - user.TimeOfTerminatedStateApplied) > gameplayManager.LevelConfig.Rule.RemovalAfterFinishOrDisqualificationMs) {
            this.RemoveUser(user, true, UserStateIDs.Removed);
        }
    }

    /// <summary> Sort the <see cref="Users"/> list and set the rank.
    /// Note that the <see cref="Users"/> list will be updated only every half second, where the rest of the time will do nothing.
    /// If the list needs to be sorted, you can use <see cref="RankSorter"/> directly, but don't forget use <see cref="User.Rank"/>
    /// to properly access to the <see cref="User"/> in the list (as the ordering will have changed).
    /// </summary>
    ///
    /// The RTT must order the user according to the following:
    /// 1 - Finished then Removed then Disqualified
    /// 2 - Those still racing are all ordered as following: 
    /// 2.1 Those who have finished more leg get the higher rank
    /// 2.2 If two racers have finished the same amount of leg the distance to the next buoy to round is used to compare rank. 
    /// The lower distance gets a lower rank value.
    private void SortUserByLegAndDistance() {
        // check we have users to sort
        if (this.activeUsers.Count < 1) return;

        // nextSortTime starts at -1, so the first call sorts at once; after that, sorting happens
        // at most every timeBetweenSort seconds.
        if (nextSortTime < -1.0f || nextSortTime > Time.time) return;
        nextSortTime = Time.time + timeBetweenSort;

        int count = this.activeUsers.Count;
        float halfBoatHeadToTailLength = float.NaN; // lazy

        for (int i = 0; i < count; i++) {
            User user = this.activeUsers[i];
            // The hull length is taken from the first user only and reused for all boats. If that
            // user has no Setup it stays NaN, and NaN head positions break the distance ordering.
            if (i == 0 && user.BoatData.Setup != null) {
                halfBoatHeadToTailLength = user.BoatData.Setup.General.VisualHullLengthMeters * 0.5f;
            }

            // Position of the boat head, from the server position and the displayed heading
            Vector3 headPosition = OBRARENSimulationProjection.ToUnityPosition(new Vector3D(user.PositionServer));
            float headingRad = OBRARENSimulationProjection.ToUnityBoatHeadingDegrees(user.BoatData.DisplayedState.Rotation.HeadingDegrees) * Mathf.Deg2Rad;
            // Moves from the boat centre to its bow by half the hull length along the heading, so
            // rank is measured at the bow, e.g. a 10 m hull adds 5 m.
            headPosition.x += Mathf.Cos(headingRad) * halfBoatHeadToTailLength;
            headPosition.z -= Mathf.Sin(headingRad) * halfBoatHeadToTailLength;

            // LegIndex appears 1-based, so the leg passed is LegIndex - 1. The distance is
            // truncated to whole units and made non-negative.
            int distanceToLegEnd = Math.Abs((int)Singleton<GameplayManager>.Instance.GetDistanceToLegEnd(headPosition, user.LegIndex - 1));
            float distanceToFinish = distanceToLegEnd + Singleton<GameplayManager>.Instance.GetRemainingDistanceToRaceEnd(user.LegIndex - 1);
            user.DistanceToLegEnd = distanceToLegEnd;
            user.DistanceToFinish = distanceToFinish;
            user.DistanceFromFirst = 0;
        }

        bool isRacing = Singleton<GameplayManager>.Instance.RaceState == RaceStateIDs.Racing;
        var sorter = new RankSorter();
        // Ranks only change during Racing; before that the list keeps its insertion order.
        if (isRacing) this.activeUsers.Sort(sorter); // does not work well if race not yet started (e.g. waiting for some boat)

        // Checking distance from first not the best way but simples
        if (count > 0) {
            var first = this.activeUsers[0];
            first.IsCloseToOther = false;
            for (int i = 1; i < count; i++) {
                var candidate = this.activeUsers[i];
                bool isRunning = candidate.UserRuleState == UserStateIDs.Racing;
                // Terminated boats get -1 instead of a gap to the leader.
                candidate.DistanceFromFirst = isRunning ? candidate.DistanceToFinish - first.DistanceToFinish : -1;
                
                // Checking if the boat is close to another/the one before
                candidate.IsCloseToOther = false;

                var timeSinceStart = (Singleton<BoatStatesManager>.Instance.RoomTimeMs - Singleton<GameplayManager>.Instance.RaceStartTimeMs) * 1.0f / 1000;
                // Close race needs the race to have run more than minTimeAfterStart seconds, and
                // the candidate to be within maxDistanceForCloseRace of the boat ranked just
                // ahead, e.g. 102 vs 98 with 5 flags both boats.
                if (isRacing && timeSinceStart > this.minTimeAfterStart && isRunning && (candidate.DistanceToFinish < this.activeUsers[i - 1].DistanceToFinish + this.maxDistanceForCloseRace)) {
                    candidate.IsCloseToOther = true;
                    this.activeUsers[i - 1].IsCloseToOther = true;
                }
            }
        }

        if (this.OnUserRankingUpdated != null) this.OnUserRankingUpdated(this.activeUsers);
    }

    private void _HandleDelayedUsersRemoval() {
        var delayedUserRemovalCount = m_delayedUsersRemoval.Count;
        var deltaTimeS = Time.deltaTime;
        for (var i = 0; i < delayedUserRemovalCount; i++) {
            var delayedUserRemoval = m_delayedUsersRemoval[i];
            // The entry is a class, so decrementing through this alias updates the stored
            // countdown.
            var delayedUser = delayedUserRemoval;

            var user = delayedUserRemoval.User;
            // Each removal steps i and the count back so the next entry is not skipped.
            if (user == null) {
                m_delayedUsersRemoval.RemoveAt(i);
                i--;
                delayedUserRemovalCount--;
                continue;
            }

            var activeUserIndex = activeUsers.IndexOf(user);
            // The user already left activeUsers by another path; it is still disposed, since that
            // path may have queued it without disposing.
            if (activeUserIndex < 0) {
                if (user.IsLocal) {
                    LocalUser = null;
                }

                // Was already removed...
                user.Dispose();
                m_delayedUsersRemoval.RemoveAt(i);
                i--;
                delayedUserRemovalCount--;
                continue;
            }

            // Unlike RemoveUserByIndex, expiry raises no OnUserRemoved.
            if ((delayedUser.RemainingTimeS -= deltaTimeS) <= 0f) {
                if (user.IsLocal) {
                    LocalUser = null;
                }

                user.Dispose();
                activeUsers.RemoveAt(activeUserIndex);
                m_delayedUsersRemoval.RemoveAt(i);
                i--;
                delayedUserRemovalCount--;
                continue;
            }
        }
    }

    /// <summary> Clear <see cref="activeUsers"/> when loading a new scene. </summary>
    private void _OnSceneLoaded() {
        var gameManager = Singleton<GameManager>.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        // Users are cleared on any non-gameplay scene, or when no scene controller is found.
        if (sceneController == null || !sceneController.IsInGameplayScene)
            ClearAllUsers();
    }

    [Serializable]
    internal class DelayedUserRemoval {
        public User User;
        public float RemainingTimeS;

        public override int GetHashCode() {
            // The hash is based on the id, to match Equals.
            return User != null ? User.Id.GetHashCode() : base.GetHashCode();
        }

        public override bool Equals(object obj) {
            // Any non-DelayedUserRemoval argument throws InvalidCastException, and null throws
            // NullReferenceException in the typed overload.
            return Equals((DelayedUserRemoval) obj);
        }
        
        public bool Equals(DelayedUserRemoval userToRemove) {
            if (userToRemove.User == null) {
                return User == null;
            }

            return User.Id == userToRemove.User.Id;
        }
    }

    /// <summary> An implementation of <see cref="IComparer"/> used to sort <see cref="UsersManager.Users"/>. </summary>
    public class RankSorter : IComparer, IComparer<User> {
        public int Compare(User user1, User user2) {
            // Nulls sort last.
            if (user1 == null) return user2 == null ? 0 : 1;
            if (user2 == null) return -1;

            if (user1.UserRuleState != UserStateIDs.Racing && user1.UserRuleState != UserStateIDs.None) {
                if (user2.UserRuleState != UserStateIDs.Racing && user2.UserRuleState != UserStateIDs.None) {
                    // Two terminated boats keep their existing Rank order, so finish positions
                    // stay frozen.
                    return user1.Rank < user2.Rank ? -1 : (user1.Rank > user2.Rank ? 1 : 0);
                } else {
                    return 1; // 1 has terminated but 2 is still racing: he goes first
                }
            } else if (user2.UserRuleState != UserStateIDs.Racing && user2.UserRuleState != UserStateIDs.None) {
                return -1; // 2 has terminated but 1 is still racing: he goes first
            } else if (user1.LegIndex > user2.LegIndex) {
                return -1; // 1 is more ahead than 2
            } else if (user1.LegIndex < user2.LegIndex) {
                return 1; // 2 is more ahead than 1
            } else {
                // they have the same portlap, so use distance to compare the two users
                return (user1.DistanceToFinish < user2.DistanceToFinish ? -1 :
                    user1.DistanceToFinish > user2.DistanceToFinish ? 1 :
                    0);
            }
        }

        int IComparer.Compare(object data1, object data2) {
            return this.Compare((User)data1, (User)data2);
        }

    }

}
