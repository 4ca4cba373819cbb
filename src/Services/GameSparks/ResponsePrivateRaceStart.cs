/*
 * Parses the reply to starting a private race, in the same shape as joining one plus a
 * ShouldJoinInstead flag. Race id and challenge id are required: without a usable value for
 * either, FromDefault clears the parsed fields, OwnerId and ShouldJoinInstead included, and the
 * method returns. The boat, decoration and free-help fields are optional and fall back to null or
 * an empty dictionary.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponsePrivateRaceStart : ResponseBase<ResponsePrivateRaceStart>
	{
		public string RaceId;
		public int ChallengeId = -1;
		public string OwnerId;
		public bool ShouldJoinInstead;
		public BoatSetupData GivenBoat;
		
		public string DecoIdSelectionColor;
		public string DecoIdSelectionLogo;
		public List<string> DecosListColors;
		public List<string> DecosListLogos;
		
		public Dictionary<string, bool> FreeHelps;

		public ResponsePrivateRaceStart() : base("scriptData", true) { }

		/// <summary>
		/// Every failure path uses this method; it resets all parsed fields and returns this.
		/// </summary>
		public override ResponsePrivateRaceStart FromDefault()
		{
			RaceId = null;
			ChallengeId = -1;
			OwnerId = null;
			GivenBoat = null;
			DecoIdSelectionColor
				= DecoIdSelectionLogo = null;
			DecosListColors = DecosListLogos = null;
			
			FreeHelps = null;
			ShouldJoinInstead = false;
			return this;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponsePrivateRaceStart FromJsonDict(Dictionary<string, object> dictRoot)
		{
            
			if (!CheckRC(dictRoot)) return FromDefault();

			object val;
			Dictionary<string, object> dictRes;
			// The race id is the value under the first key the raceId object enumerates. RaceId is
			// written inside the condition, which is why failure must go through FromDefault.
			if (!dictRoot.TryGetValue("raceId", out val) ||
			    (dictRes = val as Dictionary<string, object>) == null || dictRes.Keys.Count == 0 ||
			    !dictRes.TryGetValue(new List<string>(dictRes.Keys)[0], out val) || val == null ||
			    string.IsNullOrEmpty(RaceId = val.ToString()))
			{
				return FromDefault();
			}
			
			// Negative ids are rejected even when they parse, e.g. "-1".
			if (!dictRoot.TryGetValue("challengeId", out val) || val == null ||
			    !int.TryParse(val.ToString(), out ChallengeId) || ChallengeId < 0)
			{
				return FromDefault();
			}

			
			OwnerId = dictRoot.TryGetValue("ownerId", out val) && val != null && !string.IsNullOrEmpty(OwnerId = val.ToString())
				? OwnerId
				: null;
			
			// bool.TryParse accepts "true" or "false" in any letter case. Any other value, or a
			// missing key, leaves ShouldJoinInstead false.
			if (!dictRoot.TryGetValue("shouldJoinInstead", out val) || val == null ||
			    !bool.TryParse(val.ToString(), out ShouldJoinInstead))
			{
				ShouldJoinInstead = false;
			}
			
			Dictionary<string, object> dictGiven = null;
			// Only a givenBoat dictionary sets dictGiven, and the decoration parsing below depends
			// on it.
			GivenBoat = dictRoot.ContainsKey("givenBoat") ? new BoatSetupData(dictGiven = dictRoot["givenBoat"] as Dictionary<string, object>) : null;
			DecoIdSelectionLogo = DecoIdSelectionColor = null;
			DecosListColors = DecosListLogos = null;
			if (dictGiven != null)
			{
				List<object> array;
				int nbItems;
				if (dictGiven.ContainsKey("logos"))
				{
					array = dictGiven["logos"] as List<object>;
					nbItems = array != null ? array.Count : 0;
					// An empty or missing array leaves the list null rather than empty.
					if (nbItems > 0)
					{
						DecosListLogos = new List<string>();
						for (int i = 0; i < nbItems; ++i) if ((val = array[i]) != null) DecosListLogos.Add(val.ToString());
					}
				}
				if (dictGiven.ContainsKey("colors"))
				{
					array = dictGiven["colors"] as List<object>;
					nbItems = array != null ? array.Count : 0;
					if (nbItems > 0)
					{
						DecosListColors = new List<string>();
						for (int i = 0; i < nbItems; ++i) if ((val = array[i]) != null) DecosListColors.Add(val.ToString());
					}
				}
				// Selections are read independently of the lists, so a selection can be set while
				// its list is null.
				if (dictGiven.TryGetValue("selectedLogo", out val) && val != null)
				{
					DecoIdSelectionLogo = val.ToString();
				}
				if (dictGiven.TryGetValue("selectedColor", out val) && val != null)
				{
					DecoIdSelectionColor = val.ToString();
				}
			}

			Dictionary<string, object> dictFreeHelps = dictRoot.ContainsKey("freeHelps") ? dictRoot["freeHelps"] as Dictionary<string, object> : null;
			FreeHelps = new Dictionary<string, bool>();
			if (dictFreeHelps != null)
			{
				foreach (var kvp in dictFreeHelps)
				{
					bool active = false;
					float valActif = 0;
					// Values parse as floats, and only a result above zero marks the help active,
					// e.g. "3" gives true and "0" gives false.
					if (float.TryParse(kvp.Value.ToString(), out valActif))
					{
						active = valActif > 0;
					}
					FreeHelps.Add(kvp.Key, active);
				}
			}
			
			
			IsValid = true;
			return this;
		}
		
	}
}
