/// <summary>
/// Flag set of message kinds; ALL is MESSAGE | ANNOUNCEMENT (1|2=3).
/// </summary>
[System.FlagsAttribute]
public enum CommunityMessageMode {
	NONE = 0,
	MESSAGE = 1,
	ANNOUNCEMENT = 2,
	ALL = 3
}
