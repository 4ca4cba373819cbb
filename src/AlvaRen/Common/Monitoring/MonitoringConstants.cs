/*
 * Holds the names that room status and room commands use in Redis. Room status is kept as one hash
 * per room, keyed by a prefix plus the room id, with the listed field names. Per-room command
 * channels follow the same prefix-plus-id pattern, and the port is Redis's standard 6379.
 */
namespace AlvaRen.Common.Monitoring {
	public static class MonitoringConstants {
		public static class RedisRoomInfo {

			public const string HashKeyPrefix = "ri_";

			public const string FieldChallengeID = "challenge_id";
			public const string FieldMaxActorNumber = "max_actors";
			public const string FieldCurrentActorNumber = "curr_actors";
			public const string FieldRaceState = "state_id";
			public const string FieldRaceStateChangedTimeUTC = "state_timestamp";

			public static string HashKeyFromRoomID(string roomID) {
				return HashKeyPrefix + roomID;
			}

		    /// <summary>
		    /// Appends "*" to the prefix, giving "ri_*", a glob pattern that matches every room
		    /// hash; room "abc" alone is "ri_abc".
		    /// </summary>
		    public static string HashKeyAll {
		        get { return HashKeyPrefix + "*"; }
            }
		}

        public static class RedisCommandChannel {
			public const int RedisPort = 6379;
            public const string ChannelNamePrefix = "command_";
            public const string CommandForceStartRace = "ForceStart";

            public static string ChannelNameFromRoomID(string roomID) {
				return ChannelNamePrefix + roomID;
			}
        }
        
    }
}
