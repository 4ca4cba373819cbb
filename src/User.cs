/*
 * Holds one race participant. Identity and rating are fixed at construction, race state is
 * assigned from outside, and several properties are derived from that state. CurrentPriorityState
 * hides the stored priority once a user stops racing, except in a challenge match. One rule-data
 * byte is read either as a disqualification reason or as a leg index. SetBoatData rebuilds
 * BoatData and keeps the displayed state unless a new one is given.
 */
using System.Text;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;

public class User
{
    public enum PriorityState
    {
        None,
        Priority,
        NoPriority
    }

    public readonly int Id;
    public readonly bool IsLocal;
    public readonly int EloRating;

    public string Name { get; set; }
    /// <summary>
    /// A user counts as initialised only with a positive Id, a boat object and a displayed state.
    /// </summary>
    public bool IsInit { get { return Id > 0 && BoatData != null 
                                            && BoatData.BoatObject != null && BoatData.DisplayedState != null; } }
    public PriorityState CurrentPriorityState
    {
        get
        {
            // In a challenge match the stored priority is returned whatever the rule state.
            if (null != Singleton<GameplayManager>.Instance && Singleton<GameplayManager>.Instance.IsCurrentChallengeMatch)
            {
                return _priorityState;
            }
            // Finished, disqualified or removed users report None, as does any state not listed,
            // including UserStateIDs.None.
            switch (UserRuleState)
            {
                case UserStateIDs.Finished:
                case UserStateIDs.Disqualified:
                case UserStateIDs.Removed:
                    return PriorityState.None;
                case UserStateIDs.NotStarted:
                case UserStateIDs.FalseStarted:
                case UserStateIDs.Racing:
                    return _priorityState;
            }
            return PriorityState.None;
        }
        set
        {
            _priorityState = value;
        }
    }

    public bool IsInRace
    {
        get
        {
            switch (UserRuleState)
            {
                case UserStateIDs.NotStarted:
                case UserStateIDs.FalseStarted:
                case UserStateIDs.Racing:
                // The None state counts as in race here, although CurrentPriorityState treats it
                // as having no priority.
                case UserStateIDs.None: 
                    {
                        return true;
                    }
                default: 
                    {
                        return false;
                    }
            }
        }
    }

    public bool HasActiveBoat
    {
        get
        {
            if(null == BoatData)
            {
                return false;
            }

            if(null == BoatData.BoatObject)
            {
                return false;
            }
            return BoatData.BoatObject.isActiveAndEnabled;
        }

    }
    public int PenaltiesCount { get; private set; }
    /// <summary>
    /// The byte can only be written. DisqualificationReason casts it to the enum and LegIndex
    /// widens it to 0–255; this class does not choose which meaning applies.
    /// </summary>
    public byte UserRuleData
    {
        set
        {
            _userRuleData = value;
        }
    }
    public DisqualificationReasons DisqualificationReason
    {
        get
        {
            return (DisqualificationReasons)_userRuleData;
        }
    }
    public int LegIndex { get { return _userRuleData; } }
    public int Rank { get; set; }
    public float DistanceFromFirst { get; set; }
    public float DistanceToFinish { get; set; }
    public float DistanceToLegEnd { get; set; }
    public Color Color { get; set; }
    public string Country { get; set; }
    public bool IsCertified { get; set; }
    public bool IsCloseToOther { get; set; }
    public bool HasPenalty;
    public PenaltyInfo LastPenalty;
    public UserStateIDs UserRuleState;
    /// <summary>
    /// -1 stands for no terminated state applied yet.
    /// </summary>
    public long TimeOfTerminatedStateApplied = -1;
    public BoatData BoatData { get; private set; }
    public Vector3 PositionServer;

    private PriorityState _priorityState;
    private byte _userRuleData;
    public PriorityRuleIDs CurrentPriorityRule = PriorityRuleIDs.None;

    public User(int id, string name, int eloRating, BoatConfig setup,
                BoatState initState, bool isLocal)
    {
        Id = id;
        Name = name;
        EloRating = eloRating;
        IsLocal = isLocal;

        BoatData = new BoatData(setup, initState);
    }

    public void SetupPenaltiesCount(int penaltiesCount)
    {
        // Sounds play only when the count changes and only for the local user. A rise plays the
        // penalty sound, plus a mark-touch sound at the boat when LastPenalty was a mark
        // collision; a drop plays the recovery sound. Other users update silently.
        if (penaltiesCount != PenaltiesCount)
        {
            if (IsLocal)
            {
                if (penaltiesCount > PenaltiesCount)
                {
                    if (LastPenalty.Reason == PenaltyReasons.MarkCollision)
                    {
                        Singleton<SoundsManager>.Instance.PlaySound(SoundAction.TouchMark, BoatData.BoatObject.transform);
                    }
                    Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Penalty);

                }
                else
                {
                    Singleton<SoundsManager>.Instance.PlaySound(SoundAction.PenaltyRecovered);
                }
            }

            PenaltiesCount = penaltiesCount;
        }
    }

    public void SetBoatData(BoatConfig setup, Boat boatObj, BoatState initState = null)
    {
        if (null == initState)
        {
            // Without an explicit state, the previous displayed state is carried over, or a fresh
            // BoatState is used when there is no BoatData.
            initState = null != BoatData ? BoatData.DisplayedState : new BoatState();
        }

        BoatData = new BoatData(setup, initState)
        {
            BoatObject = boatObj
        };
    }

    /// <summary>
    /// After this, IsInit and HasActiveBoat both return false.
    /// </summary>
    public void Dispose()
    {
        if (null != BoatData)
        {
            BoatData.Dispose();
            BoatData = null;
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder("{ ");
        // Produces a JSON-style object such as { "id": 3, "name" : "X", ... } with Name inserted
        // unescaped.
        sb.AppendFormat("\"id\": {0}, \"name\" : \"{1}\", \"eloRating\" : {2}, \"isLocal\" : {3}, \"LegIndex\" : {4}, \"rule state\" : \"{5}\"",
                         Id, Name, EloRating, IsLocal, LegIndex, UserRuleState);
        return sb.Append(" }").ToString();
    }
}
