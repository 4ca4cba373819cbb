/*
 * Builds PlayerDetails from the whole BaseData of a reply once CheckResponse accepts it. A
 * rejected reply returns before playerDetails is set.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	[System.Serializable]
	public class ResponseLoadUserDetails : ResponseBase<ResponseLoadUserDetails>
	{
		public PlayerDetails playerDetails;
        
		public ResponseLoadUserDetails() : base("scriptData", true) { }

		public override ResponseLoadUserDetails FromEventResponse(GSTypedResponse eventResponse)
		{
			if (!CheckResponse(eventResponse))
			{
				return this;
			}
			
			IsValid = true;
		
			playerDetails = new PlayerDetails(eventResponse.BaseData);
			return this;
		}
	}
}
