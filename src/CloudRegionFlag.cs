/// <summary>Defines the currently available Cloud Regions as flag for less network load.</summary>
[System.FlagsAttribute]
public enum CloudRegionFlag
{
    /// <summary>
    /// Values are powers of two so several regions can be combined in one value, e.g. eu | jp = 9.
    /// </summary>
    eu = 1,
    us = 2,
    asia = 4,
    jp = 8,
    au = 16
}
