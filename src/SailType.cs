/// <summary>
/// Byte sail kinds starting at 1, so the zero default names neither sail.
/// </summary>
public enum SailType : byte
{
    Solent = 1,
    Spinnaker = 2,
}
