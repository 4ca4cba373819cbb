/// <summary>
/// Selects which transform parts to serialize, from a single component up to All.
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4
}
