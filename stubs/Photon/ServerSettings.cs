// Stand-in for Photon PUN classic (not rebuilt): PhotonServerSettings, the address ConnectUsingSettings uses.
using ExitGames.Client.Photon;

public class ServerSettings
{
	public string ServerAddress = string.Empty;
	public int ServerPort = 5055;
	public string AppID = string.Empty;
	public ConnectionProtocol Protocol = ConnectionProtocol.Udp;

	public void UseMyServer(string serverAddress, int serverPort, string application)
	{
		ServerAddress = serverAddress;
		ServerPort = serverPort;
		AppID = application != null ? application : "master";
	}
}
