/// <summary>
/// Boat detail shown by the debug tools: the normal LOD group, or one fixed mesh of about 1k, 2k
/// or 4k vertices. Lod is 0, the mode the debug manager starts in.
/// </summary>
public enum BoatLodMode
{
    Lod,
    Lod1k,
    Lod2k,
    Lod4k
}
