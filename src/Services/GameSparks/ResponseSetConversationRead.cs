/*
 * Declares no fields or parsing beyond ResponseBase; only its constructor arguments are set.
 */
using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseSetConversationRead : ResponseBase<ResponseSetConversationRead>
	{
		public ResponseSetConversationRead() : base("scriptData", true) { }
	}
}
