/*
 * Deserializes a challenge list response, held as a dictionary parsed from JSON, into an array of
 * Challenge objects. It also defines the serializable structs that each read their own
 * sub-dictionary. Every struct follows one pattern: look up a key, parse the value's string form,
 * and for most fields fall back to a fixed value when the key is missing, null or unparseable.
 * Before reading the list, FromJsonDict on the response pushes two values into
 * GameManager.Instance: lastChallengeRemoveDate and the server settings' panicModeEnabled flag.
 * Boat, Course and Description build absolute image URLs by prefixing pathToStatic from the
 * GameManager's server settings. When those settings are absent, Boat and Description use an empty
 * prefix and Course uses a fixed fallback URL.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Services
{
	namespace GameSparks
	{
		[Serializable]
		public class ResponseGetListChallenges : ResponseBase<ResponseGetListChallenges>
		{
            /// <summary>
            /// Holds one Challenge per entry of the "challenges" list, in list order. Before
            /// FromDefault or FromJsonDict runs it is null, which ToString tolerates; after either
            /// returns normally it is an array, possibly empty.
            /// </summary>
            public Challenge[] challenges;
            
            /// <summary>
            /// Constructor
            /// </summary>
            public ResponseGetListChallenges()
                : base("scriptData", true)
            {
            }

			/// <summary>
			/// Builds the text from each challenge's own ToString, one per line with commas between
			/// them; a null or empty array yields "{ challenges : [" followed by a newline and "]
			/// }".
			/// </summary>
			public override string ToString()
			{
				string _strResult = "{ challenges : [";
				int _numCount = ((this.challenges != null) ? this.challenges.Length : 0);
				for(int _numCurrentIndex = 0; _numCurrentIndex < _numCount; _numCurrentIndex++)
				{
					_strResult += "\n" + this.challenges[_numCurrentIndex];
					// No comma follows the last entry: with 3 challenges, indexes 0 and 1 get one
					// and index 2 does not.
					if(_numCurrentIndex < (_numCount - 1))
					{
						_strResult += ",";
					}
				}
				_strResult += "\n] }";
				return _strResult;
			}

            /// <summary>
            /// Used when CheckRC rejects the root; it leaves IsValid as it was, so IsValid tells a
            /// default result apart from a parsed one.
            /// </summary>
            public override ResponseGetListChallenges FromDefault()
            {
                this.challenges = new Challenge[0];
                return this;
            }

            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="dictRoot"></param>
            /// <returns></returns>
            public override ResponseGetListChallenges FromJsonDict(Dictionary<string, object> dictRoot)
            {
                // On rejection the GameManager values below are left untouched as well.
                if(!this.CheckRC(dictRoot))
                    return this.FromDefault();

				// The GameManager side effects only run when an instance exists; the challenge
				// list is parsed either way.
				if(GameManager.Instance != null)
				{
					object _obj;
					// lastChallengeRemoveDate is only written when the key exists. A null or
					// non-numeric value stores -1, and an absent key keeps the GameManager's
					// previous value.
					if(dictRoot.ContainsKey("lastChallengeRemoveDate"))
					{
						long _value = -1;
						if(dictRoot.TryGetValue("lastChallengeRemoveDate", out _obj) == false || _obj == null || long.TryParse(_obj.ToString(), out _value) == false)
						{
							_value = -1;
						}
						GameManager.Instance.lastChallengeRemoveDate = _value;
					}

					bool _bPanicMode;
					// A missing or non-boolean "panicMode" reads as false, so a response without
					// the key switches panic mode off below when it was on. bool.TryParse ignores
					// case, so "True" and "false" both parse.
					if(dictRoot.TryGetValue("panicMode", out _obj) == false || bool.TryParse(_obj.ToString(), out _bPanicMode) == false)
					{
						_bPanicMode = false;
					}

					GameManager _gameManager = GameManager.Instance;
					ResponseServerSettings _serverSettingResponse = (_gameManager != null) ? _gameManager.ServerSettingsResponse : null;
					SerializableServerSettings _serverSettings = (_serverSettingResponse != null) ? _serverSettingResponse.serverSettings : null;
					// panicModeEnabled is only overwritten when server settings are already loaded
					// and the value differs; nothing here creates server settings.
					if(_serverSettings != null && _serverSettings.panicModeEnabled != _bPanicMode && (_gameManager != null && _gameManager.ServerSettingsResponse != null))
					{
						_gameManager.ServerSettingsResponse.serverSettings.panicModeEnabled = _bPanicMode;
					}
				}

				List<object> _res;
                int _numCount;
                // A value that is not a List<object>, or an empty list, still counts as a valid
                // response: challenges becomes an empty array and IsValid is set.
                if((_res = dictRoot["challenges"] as List<object>) == null || (_numCount = _res.Count) == 0)
                {	// No challenge to load, we stop here
                    this.challenges = new Challenge[0];
                    this.IsValid = true;
                    return this;
                }

                // The array is sized from the list count and filled in list order; the foreach
                // casts every element to Dictionary<string, object>, so each list entry is
                // expected to be one.
                this.challenges = new Challenge[_numCount];
                int _numIndex = 0;
                {
                    foreach(Dictionary<string, object> _dictChallenge in _res)
                    {
                        this.challenges[_numIndex] = (new Challenge()).FromJsonDict(_dictChallenge);
                        _numIndex++;
                    }
                }

                this.IsValid = true;
                return this;
            }

			/// <summary>
			/// Lobby settings of a challenge; the defaults are enabled, lobby 1, not locked, not
			/// private and no password.
			/// </summary>
			[Serializable]
			public struct Config
			{
				public bool enabled;
				public int id_lobby;
				public bool isLocked;
				public bool isPrivate;
				public string password;

                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
				{
					this.enabled = true;
					this.id_lobby = 1;
					this.isLocked = false;
					this.isPrivate = false;
					this.password = null;
				}

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					// A null dictionary resets every field to the FromDefault values instead of
					// keeping earlier ones.
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

                    object _obj;
                    // A non-bool value in "enabled" gives true here; the TryParse below then
                    // overwrites the result.
                    this.enabled = dict.TryGetValue("enabled", out _obj) ? ((_obj as bool?) ?? true) : true;
                    // Parsing goes through the string form, so both a boxed bool and text such as
                    // "False" are accepted. A failed parse writes false into the out field, which
                    // is why it is reset to true here.
                    if(dict.TryGetValue("enabled", out _obj) == false || bool.TryParse(_obj.ToString(), out this.enabled) == false)
                    {
                        this.enabled = true;
                    }
                    // A missing key or text such as "abc" gives lobby 1; the same pattern applies
                    // to isLocked and isPrivate with false.
                    if(dict.TryGetValue("id_lobby", out _obj) == false || int.TryParse(_obj.ToString(), out this.id_lobby) == false)
                    {
                        this.id_lobby = 1;
                    }
                    if(dict.TryGetValue("isLocked", out _obj) == false || bool.TryParse(_obj.ToString(), out this.isLocked) == false)
                    {
                        this.isLocked = false;
                    }
                    if(dict.TryGetValue("isPrivate", out _obj) == false || bool.TryParse(_obj.ToString(), out this.isPrivate) == false)
                    {
                        this.isPrivate = false;
                    }
                    // password keeps the string form of any non-null value, so a numeric 1234
                    // becomes "1234"; an absent or null value gives null.
                    this.password = (dict.TryGetValue("password", out _obj) && _obj != null) ? _obj.ToString() : null;

                    _obj = null;
				}

				public override string ToString()
				{
					return "{ enabled : " + this.enabled + ", id_lobby : " + this.id_lobby + ", isLocked : " + this.isLocked + ", isPrivate : " + this.isPrivate + ", password : " + this.password + " }";
				}
			}

			/// <summary>
			/// Four timestamps of a challenge; each is 0 when its key is absent, null or
			/// non-numeric.
			/// </summary>
			[Serializable]
			public struct Date
			{
				public long visible;
				public long start;
				public long end;
				public long removed;

				/// <summary>
				/// Deserialization : Default values
				/// </summary>
				public void FromDefault()
				{
					this.visible = 0;
					this.start = 0;
					this.end = 0;
					this.removed = 0;
				}

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

					// Reference for the rescale check below: a parsed value that is larger than
					// this and more than 500 times it is divided by 1000.
					long _ticksNow = TimeUtils.UnixTimeStampNowByTicks;
                    object _obj;
                    if(dict.TryGetValue("visible", out _obj) && _obj != null && long.TryParse(_obj.ToString(), out this.visible))
					{
						// Example: with _ticksNow 1,600,000,000 and visible 1,650,000,000,000, the
						// integer ratio is 1031, which is above 500, so visible becomes
						// 1,650,000,000. A visible of 1,650,000,000 has a ratio of 1 and is kept
						// as is.
						if(this.visible > _ticksNow && this.visible / _ticksNow > 500)
						{
							this.visible /= 1000;
						}
					}
					else
					{
                        this.visible = 0;
					}
                    // start, end and removed below use the same rescale rule as visible.
                    if(dict.TryGetValue("start", out _obj) && _obj != null && long.TryParse(_obj.ToString(), out this.start))
                    {
						if(this.start > _ticksNow && this.start / _ticksNow > 500)
						{
							this.start /= 1000;
						}
                    }
                    else
                    {
                        this.start = 0;
                    }
                    if(dict.TryGetValue("end", out _obj) && _obj != null && long.TryParse(_obj.ToString(), out this.end))
                    {
						if(this.end > _ticksNow && this.end / _ticksNow > 500)
						{
							this.end /= 1000;
						}
                    }
                    else
                    {
                        this.end = 0;
                    }
                    if(dict.TryGetValue("removed", out _obj) && _obj != null && long.TryParse(_obj.ToString(), out this.removed))
                    {
						if(this.removed > _ticksNow && this.removed / _ticksNow > 500)
						{
							this.removed /= 1000;
						}
                    }
                    else
                    {
                        this.removed = 0;
                    }

                    _obj = null;
				}

				public override string ToString()
				{
					return "{ visible : " + this.visible + ", start : " + this.start + ", end : " + this.end + ", removed : " + this.removed + " }";
				}
			}

			/// <summary>
			/// Boat entry of a challenge. It has no FromDefault, so a null dictionary leaves every
			/// field unchanged.
			/// </summary>
			[Serializable]
			public struct Boat
			{
				public int id;
				public string name;
				public string picture;
				public string sponsor;

                /// <summary>
                /// Deserialize
                /// </summary>
                /// <param name="dict"></param>
                public void FromJsonDict(Dictionary<string, object> dict)
                {
                    if(dict == null)
                        return;

					object _obj;
					string _tmp;
					GameManager _gameManager = GameManager.Instance;
					ResponseServerSettings _serverSettingResponse = (_gameManager != null) ? _gameManager.ServerSettingsResponse : null;
					// Prefix for relative image paths; it is empty when the GameManager or its
					// server settings are not loaded, and then picture and sponsor stay relative.
					string _pathToStatic = (_serverSettingResponse != null && _serverSettingResponse.serverSettings != null) ? _serverSettingResponse.serverSettings.pathToStatic : string.Empty;
					if(dict.TryGetValue("id", out _obj) && _obj != null)
					{
						// A non-numeric id leaves 0, because int.TryParse writes 0 on failure; a
						// missing id keeps the previous value, and the same holds for name.
						int.TryParse(_obj.ToString(), out this.id);
					}
					if(dict.TryGetValue("name", out _obj) && _obj != null)
					{
						this.name = _obj.ToString();
					}
					// picture is cleared first, so an absent or empty "picture" yields null
					// instead of a value left from an earlier parse.
					this.picture = null;
					if(dict.TryGetValue("picture", out _obj) && _obj != null)
					{
						_tmp = _obj.ToString();
						if(_tmp.Length > 0)
						{
							// A missing leading slash is added, so "boats/a.png" with prefix P
							// becomes P + "/boats/a.png".
							if(_tmp[0] != '/')
							{
								_tmp = "/" + _tmp;
							}
							this.picture = _pathToStatic + _tmp;
						}
					}
					this.sponsor = null;
					if(dict.TryGetValue("sponsor", out _obj) && _obj != null)
					{
						_tmp = _obj.ToString();
						if(_tmp.Length > 0)
						{
							if(_tmp[0] != '/')
							{
								_tmp = "/" + _tmp;
							}
							this.sponsor = _pathToStatic + _tmp;
						}
					}

					// No Sponsor in gameplay settings, get default sponsor
					if(string.IsNullOrEmpty(this.sponsor))
					{
						// Because this runs after the sponsor parse, sponsor is never null or
						// empty when the method returns for a non-null dictionary.
						this.sponsor = _pathToStatic + "/sponsor/vr/Sponsor_Inshore.png";
					}

                    _obj = null;
					_tmp = null;
                }

                public override string ToString()
				{
                    // sponsor is not included in this text.
                    return "{ id : " + this.id + ", name : " + this.name + ", picture : " + this.picture + " }";
				}
			}

			[Serializable]
			public struct Course
			{
				public int id;
				public string picture;
				public string PictureWhite;
				public int countdown_sec;

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
						return;

					object _obj;
					string _tmp;
					GameManager _gameManager = GameManager.Instance;
					ResponseServerSettings _serverSettingResponse = (_gameManager != null) ? _gameManager.ServerSettingsResponse : null;
					// Unlike Boat and Description, Course uses a fixed fallback URL as the prefix
					// when server settings are not loaded.
					string _pathToStatic = (_serverSettingResponse != null && _serverSettingResponse.serverSettings != null) ? _serverSettingResponse.serverSettings.pathToStatic : "https://static.example/inshore/images";
					// A course without "id" stops here, and picture, PictureWhite and
					// countdown_sec keep whatever they held before.
					if(dict.TryGetValue("id", out _obj) && _obj != null)
					{
						int.TryParse(_obj.ToString(), out this.id);
					}
					else
					{
						return;
					}
					if(dict.TryGetValue("picture", out _obj) && _obj != null)
					{
						_tmp = _obj.ToString();
						if(_tmp.Length > 0)
						{
							if(_tmp[0] != '/')
							{
								_tmp = "/" + _tmp;
							}
							this.picture = _pathToStatic + _tmp;
							if(string.IsNullOrEmpty(this.picture) == false)
							{
								int _last = this.picture.LastIndexOf(".");
								// Inserts "-blanc-radar" before the last dot of the full URL, so
								// ".../c.png" gives ".../c-blanc-radar.png". This only runs for a
								// non-empty picture: an absent picture sets picture to null but
								// keeps the old PictureWhite, and an empty one changes neither.
								PictureWhite = string.Format("{0}-blanc-radar{1}", this.picture.Substring(0, _last), this.picture.Substring(_last));
							}
						}
					}
					else
					{
						this.picture = null;
					}
					if(dict.TryGetValue("countdown_sec", out _obj) && _obj != null)
					{
						// countdown_sec keeps its previous value when absent and becomes 0 when
						// the value is non-numeric.
						int.TryParse(_obj.ToString(), out this.countdown_sec);
					}

					_obj = null;
					_tmp = null;
				}

				public override string ToString()
                {
                    return string.Format("[ id : {0}, picture : {1}, countdown_sec: {2} ]", this.id, this.picture, this.countdown_sec);
                }
			}

			[Serializable]
			public struct Wind
			{
				public int id;

				public float direction;
				public float speed;
				public float variability;

				/// <summary>
				/// Deserialization : Default values
				/// </summary>
				public void FromDefault()
				{
					// Sets direction 0, speed 20 and variability 0.1, but does not touch id.
					this.direction = 0.0f;
					this.speed = 20.0f;
					this.variability = 0.1f;
				}

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

					object _obj;
					// Without an id the method returns before reading anything else, so unlike the
					// null-dictionary case no defaults are applied.
					if(dict.TryGetValue("id", out _obj) && _obj != null)
					{
						int.TryParse(_obj.ToString(), out this.id);
					}
					else
					{
						return;
					}
					// A missing, null or unparseable value falls back to the same numbers
					// FromDefault uses.
					if(dict.TryGetValue("direction", out _obj) == false || _obj == null || float.TryParse(_obj.ToString(), out this.direction) == false)
					{
						this.direction = 0.0f;
					}
					if(dict.TryGetValue("speed", out _obj) == false || _obj == null || float.TryParse(_obj.ToString(), out this.speed) == false)
					{
						this.speed = 20.0f;
					}
					if(dict.TryGetValue("variability", out _obj) == false || _obj == null || float.TryParse(_obj.ToString(), out this.variability) == false)
					{
						this.variability = 0.1f;
					}

					_obj = null;
				}

				public override string ToString()
				{
					return "{ id : " + this.id + ", direction : " + this.direction + ", speed : " + this.speed + ", variability : " + this.variability + " }";
				}
			}

			[Serializable]
			public struct Matchmaking
			{
				public int max_players;

                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
                {
                    this.max_players = 12;
                }

                /// <summary>
                /// Deserialize
                /// </summary>
                /// <param name="dict"></param>
                public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

                    object _obj;
                    // max_players is 12 both for a null dictionary and for a missing or
                    // non-numeric value.
                    if(dict.TryGetValue("max_players", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.max_players) == false)
                    {
                        this.max_players = 12;
                    }

                    _obj = null;
                }

				public override string ToString()
				{
					return "{ max_players : " + this.max_players + " }";
				}
			}

			[Serializable]
			public struct Pricing
			{
				public int entry_fee;
				public int reward_first;
				public int race_token;
				public int remaining_tokens;
                public int max_races;
				public int race_count_ranking;

                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
				{
					// The defaults are entry_fee 0, reward_first 0, race_token 1, max_races and
					// remaining_tokens 9999, and race_count_ranking 5.
					this.entry_fee = 0;
					this.reward_first = 0;
					this.race_token = 1;
					this.max_races = 9999;
					this.remaining_tokens = 9999;
					this.race_count_ranking = 5;
				}

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

					object _obj;
					// Each field falls back to its FromDefault value on its own. A dictionary
					// holding only entry_fee 50 yields entry_fee 50 and defaults for the other
					// fields.
					if(dict.TryGetValue("entry_fee", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.entry_fee) == false)
                    {
                        this.entry_fee = 0;
                    }
                    if(dict.TryGetValue("reward_first", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.reward_first) == false)
                    {
                        this.reward_first = 0;
                    }
					if(dict.TryGetValue("race_token", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.race_token) == false)
                    {
                        this.race_token = 1;
                    }
					if(dict.TryGetValue("remaining_tokens", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.remaining_tokens) == false)
                    {
                        this.remaining_tokens = 9999;
                    }
                    if(dict.TryGetValue("max_races", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.max_races) == false)
                    {
                        this.max_races = 9999;
                    }
					if(dict.TryGetValue("race_count_ranking", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.race_count_ranking) == false)
					{
						this.race_count_ranking = 5;
					}

                    _obj = null;
                }

				public override string ToString()
				{
					return "{ entry_fee : " + this.entry_fee + ", reward_first : " + this.reward_first + ", race_token : " + this.race_token + ", remaining_tokens : " + this.remaining_tokens + ", max_races : " + this.max_races + ", race_count_ranking : " + this.race_count_ranking + " }";
				}
			}

			[Serializable]
			public struct Description
			{
				public string subtitle;
				public string location;
				public string lobby_picture;
				public string ingame_picture;
				public string lobby_banner;
				public string lobby_color;
				public int priority;
				public bool centered;

                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
                {
                    // Only priority, centered and lobby_color are set; the text and image fields
                    // keep their previous values.
                    this.priority = 1;
                    this.centered = false;
					this.lobby_color = "#FF0000";
                }

                /// <summary>
                /// Deserialize
                /// </summary>
                /// <param name="dict"></param>
                public void FromJsonDict(Dictionary<string, object> dict)
                {
                    if(dict == null)
                    {
                        this.FromDefault();
                        return;
                    }

                    object _obj;
                    // Text and image fields are only assigned when present and non-null, and
                    // otherwise keep their previous values. lobby_color, priority and centered
                    // always receive a value.
                    if(dict.TryGetValue("subtitle", out _obj) && _obj != null)
                    {
                        this.subtitle = _obj.ToString();
                    }
                    if(dict.TryGetValue("location", out _obj) && _obj != null)
                    {
                        this.location = _obj.ToString();
                    }
                    if(dict.TryGetValue("lobby_picture", out _obj) && _obj != null)
                    {
                        // Image values go through _PrefixImageURL to become absolute URLs.
                        this.lobby_picture = _PrefixImageURL(_obj.ToString());
                    }
                    if(dict.TryGetValue("ingame_picture", out _obj) && _obj != null)
                    {
                        this.ingame_picture = _PrefixImageURL(_obj.ToString());
                    }
					if(dict.TryGetValue("lobby_banner", out _obj) && _obj != null)
					{
						this.lobby_banner = _PrefixImageURL(_obj.ToString());
					}
					// lobby_color is stored as given, with no format check; an absent or null
					// value gives "#FF0000".
					this.lobby_color = (dict.TryGetValue("lobby_color", out _obj) && _obj != null) ? _obj.ToString() : "#FF0000";
                    if(dict.TryGetValue("priority", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.priority) == false)
                    {
                        this.priority = 1;
                    }
                    if(dict.TryGetValue("centered", out _obj) == false || _obj == null || bool.TryParse(_obj.ToString(), out this.centered) == false)
                    {
                        this.centered = false;
                    }

                    _obj = null;
                }

                public override string ToString()
                {
                    return "{ subtitle : " + this.subtitle + ", location : " + this.location + ", lobby_picture : " + this.lobby_picture + ", ingame_picture : " + this.ingame_picture + ", lobby_banner : " + this.lobby_banner + ", lobby_color : " + this.lobby_color + ", priority : " + this.priority + ", centered : " + this.centered + " }";
                }

                /// <summary>
                /// Prefix an image's url with the url to images on the server
                /// </summary>
                /// <param name="url">URL to process</param>
                /// <returns>Complete url with absolute path</returns>
                private string _PrefixImageURL(string url)
                {
                    GameManager _gameManager = GameManager.Instance;
					ResponseServerSettings _serverSettingResponse = (_gameManager != null) ? _gameManager.ServerSettingsResponse : null;
                    // The prefix is empty when the GameManager or its server settings are not
                    // loaded.
                    string _pathToStatic = (_serverSettingResponse != null && _serverSettingResponse.serverSettings != null) ? _serverSettingResponse.serverSettings.pathToStatic : string.Empty;
					// An empty url is returned as it is, with no prefix or slash.
					if(url.Length > 0)
					{
                        // A url that already starts with the prefix is kept. With an empty prefix,
                        // IndexOf returns 0 for every url, so every url is returned unchanged when
                        // server settings are missing.
                        if(url.IndexOf(_pathToStatic) == 0)
                        {   // Already correct already. Return
                            return url;
                        }
						// Example with prefix P: "img/x.png" and "/img/x.png" both become P +
						// "/img/x.png".
						if(url[0] != '/')
						{
							url = "/" + url;
						}
						url = _pathToStatic + url;
					}
                    return url;
                }
			}

			[SerializeField]
			public struct Ranking
			{
				public int vsr_rank;
				public bool vsr_ranked;
				public int race_count;
				public int ssl_category;

                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
				{
					// Defaults: vsr_rank -1, vsr_ranked false, race_count 1 and ssl_category 8.
					// FromJsonDict falls back to the same values field by field.
					this.vsr_rank = -1;
					this.vsr_ranked = false;
					this.race_count = 1;
					this.ssl_category = 8;
				}

				/// <summary>
				/// Deserialize
				/// </summary>
				/// <param name="dict"></param>
				public void FromJsonDict(Dictionary<string, object> dict)
				{
					if(dict == null)
					{
						this.FromDefault();
						return;
					}

					object _obj;
					if(dict.TryGetValue("vsr_rank", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.vsr_rank) == false)
					{
						this.vsr_rank = -1;
					}
					if(dict.TryGetValue("vsr_ranked", out _obj) == false || _obj == null || bool.TryParse(_obj.ToString(), out this.vsr_ranked) == false)
					{
						this.vsr_ranked = false;
					}
					if(dict.TryGetValue("race_count", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.race_count) == false)
					{
						this.race_count = 1;
					}
					if(dict.TryGetValue("ssl_category", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.ssl_category) == false)
					{
						this.ssl_category = 8;
					}

					_obj = null;
				}

				public override string ToString()
				{
					return "{ race_count : " + this.race_count + ", ssl_category : " + this.ssl_category + ", vsr_ranking : " + this.vsr_rank + ", vsr_ranked : " + this.vsr_ranked + " }";
				}
            }

			[Serializable]
            public struct Location
            {
				// This string is added to all AssetBundle's name SENT FROM THE SERVER.
				// This is needed to make decor's AssetBundle unique as these asset bundle will be overwritten if unity decides that there is more than one AssetBundle's name with the same string.
				// AssetBundle file name provided from the server
				public const string AssetBundleNamePrefix = "decor_";

                /// <summary>
                /// Identifier sent by the server; it also forms the suffix of AssetBundleName.
                /// </summary>
                public string _id;
                public string name;
                public DataCountry country;

                // AssetBundle's name provided to Unity and to Download Manager
                public string AssetBundleName
                {
                    get
                    {
                        // For example, _id "abc" gives "decor_abc"; a null _id gives just
                        // "decor_", since string concatenation treats null as empty.
                        return AssetBundleNamePrefix + this._id;
                    }
                }


                /// <summary>
                /// Deserialization : Default values
                /// </summary>
                public void FromDefault()
                {
                    this._id = null;
					this.name = null;
                    // country is reset through its own FromDefault.
                    this.country.FromDefault();
                }

                /// <summary>
                /// Deserialize
                /// </summary>
                /// <param name="dict"></param>
                public void FromJsonDict(Dictionary<string, object> dict)
                {
                    if(dict == null)
                    {
                        this.FromDefault();
                        return;
                    }

					object _obj;
                    // A missing, null or empty _id discards the whole location: every field,
                    // including name and country, is reset to its default.
                    if(dict.TryGetValue("_id", out _obj) == false || _obj == null || (this._id = _obj.ToString()).Length == 0)
                    {
                        this.FromDefault();
                        return;
                    }
                    // A missing or empty name falls back to _id, so name is non-empty whenever _id
                    // is.
                    if(dict.TryGetValue("name", out _obj) == false || _obj == null || (this.name = _obj.ToString()).Length == 0)
                    {
                        this.name = this._id;
                    }
                    // country is only parsed when the value is a dictionary; otherwise it keeps
                    // its previous content.
                    if(dict.TryGetValue("country", out _obj) && _obj is Dictionary<string, object>)
                    {
                        this.country.FromJsonDict(_obj as Dictionary<string, object>);
                    }

                    _obj = null;
                }

                public override string ToString()
                {
                    return "{ _id : " + this._id + ", name : " + this.name + " }";
                }
			}		
		}
	}
}
