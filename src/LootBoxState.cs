using UnityEngine;

public enum LootBoxState
{
    ready,

    locked,

    unlocked,
    
    /// <summary>
    /// not shown
    /// </summary>
    empty,

    /// <summary>
    /// Not a client state but a content representation.
    /// </summary>
    sailing_school
}
