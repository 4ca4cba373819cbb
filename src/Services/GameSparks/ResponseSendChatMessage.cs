using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseSendChatMessage : ResponseBase<ResponseSendChatMessage>
	{
		public ResponseSendChatMessage() : base("scriptData", true) { }
		
		// Convert JSON to class response with Response fields set.
		public override ResponseSendChatMessage FromJsonDict(Dictionary<string, object> dictRoot)
		{
			// A chat send has no payload; success is shown by IsValid alone.
			if (!CheckRC(dictRoot)) return this;

			IsValid = true;
			return this;
		}
	}
}
