// Stand-in for ExitGames.Client.Photon (Photon client library, not rebuilt): an operation's answer from the server.
namespace ExitGames.Client.Photon
{
	public class OperationResponse
	{
		public string DebugMessage;
	}

	public enum ConnectionProtocol : byte
	{
		Udp = 0,
		Tcp = 1,
		WebSocket = 4,
		WebSocketSecure = 5
	}
}
