/// <summary>
/// Destinations a community message can point to, numbered 0 to 10.
/// </summary>
public enum CommunityMessageTarget {
	EXTERNAL_URL = 0,
	CHALLENGE = 1,
	NEWS = 2,
	PROFILE = 3,
	SHOP = 4,
	SETTINGS = 5,
	MARINA = 6,
	SCHOOL = 7,
	FRIENDLIST = 8,
	RANKING = 9,
	PRIVATE = 10
}
