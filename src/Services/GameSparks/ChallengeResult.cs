/*
 * Parses one challenge entry of a player's history. The nested challenge dictionary goes to the
 * Challenge field, and four per-player figures come from the result dictionary. FromJsonDict
 * returns null for an unusable entry so that a caller can drop it.
 */
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;
using GameSparks;

namespace Services.GameSparks
{
	public class ChallengeResult
	{
		public Challenge challenge;
		public int minRaces;
		public int nbRace;
		public float avgPoints;
		public int rank;

		public ChallengeResult() { }

		public ChallengeResult FromDefault()
		{
			challenge.FromDefault();
			minRaces = 0;
			nbRace = 0;
			avgPoints = 0;
			rank = 0;
			return this;
		}

		public ChallengeResult FromJsonDict(Dictionary<string, object> dict)
		{
			if (dict == null)
				return null;

			object res;
			challenge.FromJsonDict(dict.TryGetValue("challenge", out res) && res != null ? res as Dictionary<string, object> : null);
			// An entry counts only when the parsed challenge and its boat both carry a positive
			// id; otherwise null is returned and the result numbers stay untouched.
			if (challenge._id <= 0 || challenge.boat.id <= 0)
				return null;

			Dictionary<string, object> resDict = dict.TryGetValue("result", out res) && res != null ? res as Dictionary<string, object> : null;
			if (resDict != null)
			{
				// Each figure falls back to 0 when it is missing, null or not parsable from its
				// text; if result itself is absent, all four keep their prior values.
				if (!resDict.TryGetValue("minRaces", out res) || res == null || !int.TryParse(res.ToString(), out minRaces))
					minRaces = 0;
				if (!resDict.TryGetValue("nbRace", out res) || res == null || !int.TryParse(res.ToString(), out nbRace))
					nbRace = 0;
				if (!resDict.TryGetValue("avgPoints", out res) || res == null || !float.TryParse(res.ToString(), out avgPoints))
					avgPoints = 0;
				if (!resDict.TryGetValue("rank", out res) || res == null || !int.TryParse(res.ToString(), out rank))
					rank = 0;
			}

			return this;
		}

		public override string ToString()
		{
			return "{\n\tchallenge : " + challenge + "\n\tminRaces : " + minRaces + "\n\tnbRace : " + nbRace + "\n\tavgPoints : " + avgPoints + "\n\trank : " + rank;
		}
	}
}
