/*
 * Collects wind configurations from the "res" array of a script reply into Data, skipping any
 * config that Data.Contains already reports.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseGetWindConfigs : ResponseBase<ResponseGetWindConfigs>
	{
		public List<GSWindConfig> Data = new List<GSWindConfig>();
		
		public ResponseGetWindConfigs() : base("scriptData", true) { }

		/// <summary>
		/// Leaves Data untouched, so configs from an earlier call on the same instance stay in
		/// place.
		/// </summary>
		public override ResponseGetWindConfigs FromDefault()
		{
			return this;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponseGetWindConfigs FromJsonDict(Dictionary<string, object> dictRoot)
		{
			FromDefault();
			// The early returns leave IsValid as it was. It is set only after the loop, and is
			// true only when Data holds at least one config.
			if (!CheckRC(dictRoot)||
			    !dictRoot.ContainsKey("res")) return this;
			
			var array = dictRoot["res"] as List<object>;
			int nbtems;
			if (array == null || (nbtems = array.Count) == 0) return this;
			
			
			GSWindConfig config;
			foreach (var item in array)
			{
				config = new GSWindConfig().FromJsonDict(item as Dictionary<string, object>);
				if (!Data.Contains(config))
				{
					Data.Add(config);
				}
			}
			
			IsValid = Data.Count > 0;
			return this;
		}
	}
}
