// Stand-in for Photon PUN classic (not rebuilt): a player of the current room, as the client sees it.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string name { get; set; }
	public bool isLocal { get; private set; }
	public Hashtable customProperties { get; internal set; }

	internal PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.isLocal = isLocal;
		ID = actorID;
		this.name = name;
		customProperties = new Hashtable();
	}

	/// <summary>The player of the current room with this actor number, or null.</summary>
	public static PhotonPlayer Find(int ID)
	{
		return PhotonNetwork.networkingPeer.GetPlayer(ID);
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'", ID, name);
	}
}
