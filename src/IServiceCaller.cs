/// <summary>
/// Accumulates named variables and keys, runs through Load and Update, and exposes loading state,
/// the last call timestamp and the current URL.
/// </summary>
public interface IServiceCaller {
    void AddVar(string name, object value, bool shouldIncludeInChecksum=true, bool shouldEscape=false);
    void AddKey(string name, object value);
    bool IsLoaded { get; }
    bool IsLoading { get; }
    long LastCallTimeStampS { get; }
    string CurrentURL { get; }

    void Load();
    void Update();
}
