/*
 * Parses the server reply confirming access to a room: a given boat setup, its decoration lists
 * and selections, and a map of free helps flagged on or off. CheckResponse turns a failed reply
 * into a localized generic message. FromJsonDict fills the fields from the script data dictionary.
 * Both methods leave IsValid true, so the boolean that CheckResponse returns is what tells success
 * apart.
 */
using System.Collections.Generic;

using GameSparks.Core;
using Services.GameSparks;

using ScriptableActionsData;

namespace Services.GameSparks
{
	public class ResponseGetRoomAccessConfirmation : ResponseBase<ResponseGetRoomAccessConfirmation>
	{
		public string errorMessage;
		public BoatSetupData givenBoat;
		public string DecoIdSelectionColor;
		public string DecoIdSelectionLogo;
		
		public List<string> DecosListColors;
		public List<string> DecosListLogos;
		
		public Dictionary<string, bool> freeHelps;
		
		
		public ResponseGetRoomAccessConfirmation() : base("scriptData", true) { }
		
		public override bool CheckResponse(GSTypedResponse eventResponse)
		{
			var success = base.CheckResponse(eventResponse);
			if (!success)
			{
				// On failure the text comes from the translation manager when one exists,
				// otherwise from the English fallback.
				errorMessage = Singleton<TranslationManager>.Instance != null
					? Singleton<TranslationManager>.Instance.Get("error_generic",string.Empty,"An error occurred")
					: "An error occurred";
				GSErrors = null;
			}
			else
			{
				errorMessage = null;
			}
			
			IsValid = true;
			return success;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponseGetRoomAccessConfirmation FromJsonDict(Dictionary<string, object> dictRoot)
		{
			// The CheckRC result is not used here; parsing goes on whatever it returns.
			CheckRC(dictRoot);

			Dictionary<string, object> dictGiven = null;
			// dictGiven is captured inside the constructor argument. It is non-null only when
			// givenBoat exists and is a dictionary; otherwise the decoration fields below stay
			// null.
			givenBoat = dictRoot.ContainsKey("givenBoat") ? new BoatSetupData(dictGiven = dictRoot["givenBoat"] as Dictionary<string, object>) : null;
			DecoIdSelectionLogo = DecoIdSelectionColor = null;
			DecosListColors = DecosListLogos = null;
			if (dictGiven != null)
			{
				List<object> array;
				int nbItems;
				object val;
				
				if (dictGiven.ContainsKey("logos"))
				{
					array = dictGiven["logos"] as List<object>;
					nbItems = array != null ? array.Count : 0;
					// A list is created only when the array has items, so an empty or missing
					// array leaves it null. Null entries are skipped, e.g. ["a", null, 3] gives
					// ["a", "3"].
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
			// freeHelps is always a fresh dictionary, empty when the key is missing or not a
			// dictionary.
			freeHelps = new Dictionary<string, bool>();
			if (dictFreeHelps != null)
			{
				foreach (var kvp in dictFreeHelps)
				{
					bool active = false;
					float valActif = 0;
					// Each value is read as a float and counts as active only above zero: "1"
					// gives true, "0" or "abc" gives false.
					if (float.TryParse(kvp.Value.ToString(), out valActif))
					{
						active = valActif > 0;
					}
					freeHelps.Add(kvp.Key, active);
				}
			}
			
			
			IsValid = true;
			return this;
		}

		public override string ToString()
		{
			return "{ RC : " + RCError.Type + ", Message : " + errorMessage + "}";
		}

	}
}
