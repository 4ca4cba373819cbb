// Stand-in for Photon PUN classic (not rebuilt): the statistics and lag-simulation overlays (no drawing here)
// and the serialization types of IPunObservable.
using UnityEngine;

public class PhotonStatsGui : MonoBehaviour
{
	public bool healthStatsVisible;
	public bool trafficStatsOn;
	public bool buttonsOn;

	/// <summary>Starts the traffic statistics over.</summary>
	public void Reset()
	{
		PhotonNetwork.networkingPeer.TrafficStatsReset();
		PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
	}
}

public class PhotonLagSimulationGui : MonoBehaviour
{
}

public class PhotonStream
{
}

public struct PhotonMessageInfo
{
}
