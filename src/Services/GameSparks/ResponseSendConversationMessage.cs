/*
 * Declares the reply type for sending a conversation message, with no fields of its own.
 */
namespace Services.GameSparks
{
	public class ResponseSendConversationMessage : ResponseBase<ResponseSendConversationMessage>
	{
		public ResponseSendConversationMessage() : base("scriptData", true) { }
	}
}
