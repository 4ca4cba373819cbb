using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Enumes the result of the symbol-(for-match-)checks on item-lines.
/// Some games need to know if only line-formation fits, only that symbols are in line
/// or if both is true: symbols are in line (HasSymbol) and line is of sufficient length (HasMatch).
/// </summary>
internal enum MatchState
{
    /// <summary>On the playfield's items-collection, all target item coordinates have a matching symbol.</summary>
    HasSymbol = 1,
 
    /// <summary>On the playfield's items-collection, there is a row/line of at least one orientation with at least the desired length.</summary>
    HasMatch = 2,

    /// <summary>Combines value of HasSymbol and HasMatch in a value that will be true if any of these is true.</summary>
    HasSymbolAndMatch = 3,
}
