/*
 * A user search entry: country, display name, user id and certification flag.
 */
namespace Services.GameSparks{
	public struct UserResearched
	{
		public string country;
		public string displayName;
		public string idUser;
		public bool isCertified;
	}
}
