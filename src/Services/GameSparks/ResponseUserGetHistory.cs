/*
 * Parses a player's challenge history. Each dictionary in the res list is handed to a new
 * ChallengeResult, entries it rejects are dropped, and the remaining ones become challengesResult.
 */
using GameSparks;
using GameSparks.Core;
using System.Collections.Generic;
using System.Linq;

namespace Services.GameSparks
{
	public class ResponseUserGetHistory : ResponseBase<ResponseUserGetHistory>
	{
		public ChallengeResult[] challengesResult;

		public ResponseUserGetHistory() : base("scriptData", true) { }

		/// <summary>
		/// A rejected reply yields an empty array rather than null.
		/// </summary>
		public override ResponseUserGetHistory FromDefault()
		{
			challengesResult = new ChallengeResult[0];
			return this;
		}

		public override ResponseUserGetHistory FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
				return FromDefault();

			object res;
			List<object> challengesRootList = dictRoot.TryGetValue("res", out res) && res != null ? res as List<object> : null;
			if (challengesRootList != null)
			{
				List<ChallengeResult> realChallengesResult = new List<ChallengeResult>();
				challengesResult = new ChallengeResult[challengesRootList.Count];
				ChallengeResult challenge;
				// The loop pre-increments i from -1, so it visits indices 0 to Count-1.
				for (int i = -1; ++i < challengesRootList.Count;)
					if ((challenge = new ChallengeResult().FromJsonDict(challengesRootList[i] as Dictionary<string, object>)) != null)
						realChallengesResult.Add(challenge);

				// A non-empty list with no usable entry is rejected, while an empty list is valid
				// with zero results. With three entries of which one lacks a positive challenge
				// id, two results are kept.
				if (realChallengesResult.Count == 0 && challengesRootList.Count > 0)
					return FromDefault();

				challengesResult = realChallengesResult.ToArray();

				IsValid = true;
				return this;
			}

			return FromDefault();
		}

		public override string ToString()
		{
			return "Response of UserGetHistory :";
		}
	}
}
