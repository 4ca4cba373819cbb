/*
 * Reads the player's own MNA record and the list of other MNAs out of the "mna" object of a script
 * reply. MNAInfo parses one record, turning empty strings into null and unparsable numbers into
 * zero. MNAInfos gathers the records: others keeps every entry, while all keeps only valid ones,
 * with the player's own record first. The lookup members search all, so they only see records that
 * have a country and a positive season.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public struct MNAInfo
	{
		public string   country;
		public string   logo;
		public string   logo_esailing;
		public string   description;
		public int      season;
		public long     start;
		public long     end;

		public bool IsValid { get { return !string.IsNullOrEmpty(country) && season > 0; } }

		public void FromJsonDict(Dictionary<string, object> dictRoot)
		{
			// A null dictionary returns early and leaves every field as it was. An empty one
			// instead clears them all, which is what Reset relies on.
			if (dictRoot == null) return;

			object val;

			// The assignment sits inside the condition, so a present but empty value is first
			// stored and then replaced by null.
			if (!dictRoot.TryGetValue("country", out val) || val == null ||
			    (country = val.ToString()).Length == 0)
				country = null;

			if (!dictRoot.TryGetValue("logo", out val) || val == null ||
			    (logo = val.ToString()).Length == 0)
				logo = null;
			
			if (!dictRoot.TryGetValue("logo_esailing", out val) || val == null ||
			    (logo_esailing = val.ToString()).Length == 0)
				logo_esailing = null;
			
			if (!dictRoot.TryGetValue("description", out val) || val == null ||
			    (description = val.ToString()).Length == 0)
				description = null;

			// A missing or non-numeric value becomes zero, e.g. season "3" gives 3 and "x" gives
			// 0.
			if (!dictRoot.TryGetValue("season",  out val) || val == null || !int.TryParse(val.ToString(),  out season))  season  = 0;
			if (!dictRoot.TryGetValue("start",   out val) || val == null || !long.TryParse(val.ToString(), out start))   start   = 0L;
			if (!dictRoot.TryGetValue("end",     out val) || val == null || !long.TryParse(val.ToString(), out end))     end     = 0L;
		}

		public void Reset()
		{
			FromJsonDict(new Dictionary<string, object>());
		}
		
		public override string ToString()
		{
			var str = "MNA: ";
			str += string.Format("\nCountry: {0}", country);
			str += string.Format("\nSeason: {0}", season);
			str += string.Format("\nLogo: {0}", logo);
			str += string.Format("\nLogo esailing: {0}", logo_esailing);
			str += string.Format("\nDescription: {0}", description);
			str += string.Format("\nStart: {0}", start);
			str += string.Format("\nEnd: {0}", end);
			return str;
		}
		
	}
	
	
	public struct MNAInfos
	{
		public MNAInfo              mine;
		public List<MNAInfo>        others;
		public List<MNAInfo>        all;

		public bool CanViewOthers { get { return others != null && others.Count > 0; } }
		public bool IsValid { get
		{
			// True as soon as one valid entry exists in all.
			if (all != null)
				foreach (var m in all)
					if (m.IsValid) return true;
			return false;
		} }

		public MNAInfo? DefaultMNA { get
		{
			// Returns a copy of the first valid entry in all, which is the player's own record
			// whenever that record is valid.
			if (all != null)
				foreach (var m in all)
					if (m.IsValid) return m;
			return null;	
		} }

		public MNAInfo? GetInfoFromCountry(string countryCode)
		{
			if (all != null)
			{
				foreach (var m in all)
				{
					// Matching is exact string equality, and only against the valid entries held
					// in all.
					if (m.country == countryCode)
						return m;
				}
			}

			return null;
		}

		public void FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (dictRoot != null)
			{
				
				// all and others are rebuilt on each call with a non-null dictionary, but mine
				// keeps its earlier value when the "mine" key is absent.
				all = new List<MNAInfo>();

				
				if (dictRoot.ContainsKey("mine"))
				{
					mine.FromJsonDict(dictRoot["mine"] as Dictionary<string, object>);
					if (mine.IsValid)
						all.Add(mine);
				}
				
				var listTemp = new List<object>();
				others = new List<MNAInfo>();
				if (dictRoot.ContainsKey("others") && dictRoot["others"] is List<object>)
				{
					listTemp = dictRoot["others"] as List<object>;
					foreach (var other in listTemp)
					{
						var mna = new MNAInfo();
						// A non-dictionary element reaches MNAInfo.FromJsonDict as null, so a
						// default entry is still added to others, as an invalid record.
						mna.FromJsonDict(other as Dictionary<string, object>);
						others.Add(mna);
						if (mna.IsValid)
							all.Add(mna);
					}
				}
				
			}
		}
		
	}
	
	
	
	public class ResponseGetUserMnaInfos : ResponseBase<ResponseGetUserMnaInfos>
	{
		public string errorMessage;

		public MNAInfos MNAInfos;
		
		public ResponseGetUserMnaInfos() : base("scriptData", true) { }

		// Convert JSON to class response with Response fields set.
		public override ResponseGetUserMnaInfos FromJsonDict(Dictionary<string, object> dict)
		{
			CheckRC(dict);
			MNAInfos = new MNAInfos();
			if (dict.ContainsKey("mna"))
				MNAInfos.FromJsonDict(dict["mna"] as Dictionary<string, object>);
			
			IsValid = true;
			return this;
		}

		public override string ToString()
		{
			return "{ RC : " + RCError.Type + ", Message : " + errorMessage + "}";
		}
	}
}
