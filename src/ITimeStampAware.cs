/// <summary>
/// A value with a millisecond timestamp that can copy itself into another instance.
/// </summary>
public interface ITimeStampAware<TTimestampAware>
{
    long TimeStampMs { get; set; }

    void CopyTo(TTimestampAware other);
}
