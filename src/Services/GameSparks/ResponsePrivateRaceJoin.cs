/*
 * Parses the reply to joining a private race: race and challenge ids, owner, a given boat with its
 * decoration lists and selections, and free helps. A missing race id, or a missing or negative
 * challenge id, sends the result back through FromDefault. Whenever parsing reaches the end,
 * RaceId is therefore set and ChallengeId is non-negative.
 */
using System.Collections.Generic;
using GameSparks.Core;


namespace Services.GameSparks
{
	public class ResponsePrivateRaceJoin : ResponseBase<ResponsePrivateRaceJoin>
	{
		public string RaceId;
		public int ChallengeId = -1;
		public string OwnerId;
		public BoatSetupData GivenBoat;

		public string DecoIdSelectionColor;
		public string DecoIdSelectionLogo;
		public List<string> DecosListColors;
		public List<string> DecosListLogos;
		
		public Dictionary<string, bool> FreeHelps;
		
		public ResponsePrivateRaceJoin() : base("scriptData", true) { }

		/// <summary>
		/// Clears the parsed fields back to their initial values, with ChallengeId at -1. It
		/// returns this so that failure paths can return it directly.
		/// </summary>
		public override ResponsePrivateRaceJoin FromDefault()
		{
			RaceId = null;
			ChallengeId = -1;
			GivenBoat = null;
			DecoIdSelectionColor
				= DecoIdSelectionLogo = null;
			DecosListColors = DecosListLogos = null;
			
			FreeHelps = null;
			return this;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponsePrivateRaceJoin FromJsonDict(Dictionary<string, object> dictRoot)
		{
            
			if (!CheckRC(dictRoot)) return FromDefault();

			object val;
			Dictionary<string, object> dictRes;
			// raceId arrives as an object, and the race id is the value under the first key it
			// enumerates. An empty object, a null value or an empty string all count as failure.
			// RaceId is assigned inside the condition, so FromDefault has to clear it afterwards.
			if (!dictRoot.TryGetValue("raceId", out val) ||
			    (dictRes = val as Dictionary<string, object>) == null || dictRes.Keys.Count == 0 ||
			    !dictRes.TryGetValue(new List<string>(dictRes.Keys)[0], out val) || val == null ||
			    string.IsNullOrEmpty(RaceId = val.ToString()))
			{
				return FromDefault();
			}
			
			// A failed int.TryParse writes 0, and a negative id still parses. Both cases go to
			// FromDefault, which restores -1; for example "-2" parses but is rejected.
			if (!dictRoot.TryGetValue("challengeId", out val) || val == null ||
			    !int.TryParse(val.ToString(), out ChallengeId) || ChallengeId < 0)
			{
				return FromDefault();
			}

			// OwnerId is assigned inside the condition; an absent, null or empty value leaves it
			// null.
			OwnerId = dictRoot.TryGetValue("ownerId", out val) && val != null && !string.IsNullOrEmpty(OwnerId = val.ToString())
				? OwnerId
				: null;
			
			Dictionary<string, object> dictGiven = null;
			// dictGiven is set only when givenBoat is a dictionary; without it the decoration
			// lists and selections stay null.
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
					// The list exists only when the array has items, and null items are skipped.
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
			// Each free help is active only when its value parses as a float above zero, e.g. "1"
			// gives true, while "0" or "no" gives false.
			FreeHelps = new Dictionary<string, bool>();
			if (dictFreeHelps != null)
			{
				foreach (var kvp in dictFreeHelps)
				{
					bool active = false;
					float valActif = 0;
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
