/*
 * Defines the string keys for custom player properties as shared constants, so every reader and
 * writer spells them the same way.
 */
using System;

namespace AlvaRen.Common.Protocol {
	public class CustomPlayerPropertyKeys {
	
		public const String GlobalUserIdKey			= "GUID";
		public const String GlobalUserPlatformKey	= "PLATFORM";
		public const String GlobalUserCountryKey	= "COUNTRY";
		public const String GlobalUserBoatMods		= "BOATMODS";
		public const String GlobalUserCertified     = "CERTIFIED";

    }
}
