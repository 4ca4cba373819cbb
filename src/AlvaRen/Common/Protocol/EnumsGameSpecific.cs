using System;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;

#region InputToggle
/// <summary>
/// Enumerates input string values for toggles
/// </summary>
public enum InputToggle : int
{
    SailType,
    Ease,
    Tack,
    Camera
}
#endregion

#region InputType
/// <summary>
/// Enumerates input string values for buttons
/// </summary>
public enum InputType : int
{
    Left,
    Right,
    Panic
}
#endregion

#region KeyState
public enum KeyState
{
    Up,
    Down,
    Hold
}
#endregion

#region SoundAction
public enum SoundAction {
    None,
    PlayerJoined,
    StartCountdown,
    Spinnaker,
    Countdown5s,
    RaceStart,
    LegOK,
    Penalty,
    MarkValidated,
    PenaltyRecovered,
    Victory,
    Tacking,
    FlappingFocAndMain,
    FlappingSpi,
    HoistSpi,
    SpiPop,
    SpiDn,
    Flying,
    Manouver,
    WavesHull,
    WindRegular,
    LobbyClick,
    ClickInMenu,
    Popup,
    Panic,
    TouchMark,
    PenaltyOthers,
    CanBump,
    CanArrival,
    CanTurn,
    CurrencyIncrement,
    CreditIncrement,
    CanOut,
    Splash,
    Fall,
    Swipe,
    TicTac,
    LevelUp,
    Whoosh,
    WhooshReversed,
    Ping,
    Shiny,
    Ding,
    FireWorks,
    FireWorksOnce,
    RaceStateOneMinute,
    goldIncrement,
    WindPuff,
    WindMolle
}
#endregion

#region SoundMusic
public enum SoundMusic {
    None,
    Can,
    Lobby,
    InGame,
    Marina
}
#endregion

#region ServerConnection
 
/// <summary>
/// Defines constants for the three possible roles a server can have: Master (Name- or Lobby), Game(room and actors / players).
/// </summary>
public enum ServerConnection
{
    /// <summary>
    /// The Master Server is the first included in Photon Unity Networking. Formerly known as "Lobby".
    /// In it's role as Lobby, the Master Server distributes info about rooms.
    /// </summary>
    MasterServer,
 
    /// <summary>
    /// The Game Server is assigned by the Master Server and handles one or more Rooms. 
    /// </summary>
    GameServer,
 
    /// <summary>
    /// The Name Server offers a cloud service by routing clients to their respective master their (based on your game's location and Photon account's region).
    /// </summary>
    NameServer
}
#endregion

#region JoinType
 
/// <summary>Internal definition of join operations.</summary>
internal enum JoinType
{
    CreateGame,
    JoinGame,
    JoinRandomGame,
    JoinOrCreateOnDemand,
}
#endregion

#region PhotonLogLevel
 
/// <summary>
/// Controls how verbose PUN's debug output is.
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>Will always show errors, no matter which level is set.</summary>
    ErrorsOnly,
    /// <summary>Shows errors and some informational messages like "killing GameObject".</summary>
    Informational,
    /// <summary>Shows almost all runtime info, including per-frame logs. Best for debugging your integration by seeing the inner workings of PUN. <b>Turn down for release!</b></summary>
    Full,
}
 
#endregion

#region TutorialGlobalState
public enum TutorialGlobalState
{
    START = 0,
    FINISH = 1,
    SKIP = 2
}
#endregion

#region Upgrade
public enum UpgradeAction
{
    none = 0,
    start = 1,
    speedUp = 2,
    end = 3
}

public enum UpgradeLevelType
{
    none = 0,
    upwindLevel = 1,
    downwindLevel = 2,
    manoeuvrabilityLevel = 3
}
#endregion

#region Navigation help
public enum LaylineStyle
{
    Dashed = 0,
    Dotted = 1
}

/// <summary>
/// ALL is the sum of every flag, 1 + 2 + 4 + 8 + 16 = 31; adding a new flag (32) requires raising
/// ALL to 63.
/// </summary>
[Flags]
public enum NavHelpType
{
    NONE = 0,
    LONG_LAYLINES = 1,
    TIME_TO_LINE = 2,
    WINDSHADOW_DISPLAY = 4,
    AUTO_BEST_VMG = 8,
    IMPROVED_2D_VIEW = 16,
    ALL = 31
}

[Serializable]
public enum SailMode
{
    ALWAYS = 0,
    SPI = 1,
    JIB = 2
}

/// <summary>
/// Stored as a byte; None = 0 is the default of an unset field.
/// </summary>
[Serializable]
public enum XAxis : byte
{
    None = 0,
    Left = 1,
    Right = 2
}
#endregion

#region State

namespace AlvaRen.Common.Protocol
{
    /// <summary>
    /// Byte values are exchanged in the network protocol, so existing numbers must not change.
    /// </summary>
    public enum UserStateIDs : byte
    {

        NotStarted = 0,

        FalseStarted = 1,

        Racing = 2,

        Finished = 3,

        Disqualified = 4,

        Removed = 5, 

        None = 6
    }
}
#endregion

#region RaceState
namespace AlvaRen.Common.Protocol
{
    /// <summary>
    /// Values are implicit (Pending = 0 to Removed = 5); reordering members changes what the other
    /// side decodes.
    /// </summary>
    public enum RaceStateIDs : byte
    {
        Pending,
        
        Warning,
        
        OneMinute,
        
        Racing,
        
        Finished,

        Removed
    }
}
#endregion

#region rule states

namespace AlvaRen.Common.Config
{
    /// <summary>
    /// XmlEnum maps the XML text "0", "1", "2" to these members; other text fails deserialization.
    /// </summary>
    public enum PriorityValidatorSetup : int {
        [System.Xml.Serialization.XmlEnum("0")]
        Disabled = 0,
        
        [System.Xml.Serialization.XmlEnum("1")]
        Enabled = 1,
        
        [System.Xml.Serialization.XmlEnum("2")]
        AlwaysApplicable = 2
    }
}

#endregion
