/*
 * Holds one challenge's settings as XmlSerializer reads them from elements such as id_challenge,
 * wind, matchmaking, location and racecourse, with nested classes for the wind, the matchmaking
 * limits, the location with its country, and the race course. The serializer fills the public
 * fields. The read-only properties then derive values from those fields: the wind ID, the
 * location's asset bundle name, and race-course picture URLs made absolute against the static path
 * in GameManager's server settings.
 */
using System;
using System.Xml.Serialization;
using Services.GameSparks;

namespace AlvaRen.Common.Config
{
    public sealed class ChallengeConfig
    {
        /// <summary>
        /// PictureUrlComplete falls back to this base path when GameManager, its server settings
        /// response or that response's serverSettings is null.
        /// </summary>
        private const string DefaultPathToStatic = "https://static.sailinggame.example/inshore/images";

        [XmlElement("id_challenge")]
        public string ID;

        [XmlElement("id_course")]
        public string CourseID;

        [XmlElement("id_vehicle")]
        public string VehicleID;

        [XmlElement("wind")]
        public ChallengeConfig.Wind WindGlobal;

        [XmlElement("countdown_sec")]
        public int CountDownSec;

        [XmlElement("matchmaking")]
        public ChallengeConfig.MatchMaking Matchmaking;

        [XmlElement("location")]
        public ChallengeConfig.LocationConfig Location;

        [XmlElement("racecourse")]
        public ChallengeConfig.RaceCourseConfig RaceCourse;

        /// <summary>
        /// The getter reads through WindGlobal, so the wind element must have been deserialized;
        /// without it the getter throws NullReferenceException.
        /// </summary>
        public string WindID
        {
            get { return this.WindGlobal.ID; }
        }

        public sealed class Wind
        {
            [XmlElement("id_wind")]
            public string ID;

            [XmlElement("wind_direction")]
            public float Direction;

            [XmlElement("wind_speed")]
            public float Speed;

            [XmlElement("wind_variability")]
            public float Variability;
        }

        public sealed class MatchMaking
        {
            [XmlElement("max_players")]
            public int MaxPlayers;

            [XmlElement("min_players")]
            public int MinPlayers;

            [XmlElement("drop_rate")]
            public float DropRatePlayersPerMinute;

            [XmlElement("base_wait")]
            public float BaseWaitMinutes;
        }

        public sealed class LocationConfig
        {
            public const string AssetBundleNamePrefix = "decor_";

            [XmlElement("id")]
            public string Id;

            [XmlElement("name")]
            public string Name;

            [XmlElement("country")]
            public ChallengeConfig.CountryConfig Country;

            /// <summary>
            /// The name is the prefix plus the location ID, so an Id of "bay" gives "decor_bay".
            /// </summary>
            public string AssetBundleName
            {
                get { return AssetBundleNamePrefix + this.Id; }
            }
        }

        public sealed class CountryConfig
        {
            [XmlElement("id")]
            public string ID;

            [XmlElement("name")]
            public string Name;

            [XmlElement("ioc")]
            public string IOC;
        }

        public sealed class RaceCourseConfig
        {
            [XmlElement("picture")]
            public string PictureUrl;

            /// <summary>
            /// Built from PictureUrlComplete by inserting "-blanc-radar" before the last dot, so
            /// ".../course1.png" becomes ".../course1-blanc-radar.png"; a null or empty URL is
            /// returned unchanged.
            /// </summary>
            [XmlIgnore]
            public string PictureUrlCompleteWhite
            {
                get
                {
                    string url = this.PictureUrlComplete;
                    if (!string.IsNullOrEmpty(url))
                    {
                        // The URL must contain a dot, because with none LastIndexOf returns -1 and
                        // Substring(0, -1) throws ArgumentOutOfRangeException.
                        int extensionIndex = url.LastIndexOf(".");
                        url = string.Format("{0}-blanc-radar{1}", url.Substring(0, extensionIndex), url.Substring(extensionIndex));
                    }
                    return url;
                }
            }

            /// <summary>
            /// A null or empty PictureUrl is returned unchanged; any other value gets the static
            /// path in front of it.
            /// </summary>
            [XmlIgnore]
            public string PictureUrlComplete
            {
                get
                {
                    // Each link in the chain is null-checked, so a missing GameManager or missing
                    // settings falls back to DefaultPathToStatic instead of throwing.
                    GameManager gameManager = Singleton<GameManager>.Instance;
                    ResponseServerSettings settings = (gameManager != null) ? gameManager.ServerSettingsResponse : null;
                    string pathToStatic = (settings != null && settings.serverSettings != null) ? settings.serverSettings.pathToStatic : DefaultPathToStatic;
                    string url = this.PictureUrl;
                    if (!string.IsNullOrEmpty(url))
                    {
                        // A slash is added only when the relative path lacks one, so "a.png" and
                        // "/a.png" both become "<path>/a.png".
                        if (url[0] != '/')
                        {
                            url = string.Format("{0}/{1}", pathToStatic, url);
                        }
                        else
                        {
                            url = string.Format("{0}{1}", pathToStatic, url);
                        }
                    }
                    return url;
                }
            }
        }
    }
}
