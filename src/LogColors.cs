/// <summary>
/// Holds four hex color codes, without a leading '#', as string constants.
/// </summary>
public class LogColors
{
    public const string Success = "00ff00";
    public const string Error = "d8150a";
    public const string Warning = "f2ad24";
    public const string RegularBlue = "7a92ff";
}
