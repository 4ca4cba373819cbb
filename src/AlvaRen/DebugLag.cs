/*
 * Controls Photon's network simulation. The on state mirrors IsSimulationEnabled on the networking
 * peer, and two properties expose the simulated incoming and outgoing lag. Setting a lag to a new
 * value writes it to the simulation settings and raises the matching inspector event. Setting the
 * same value raises nothing.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugLag : DebugOption
    {
        [SerializeField]
        private UnityEventInt incomingLagChanged = new UnityEventInt();

        [SerializeField]
        private UnityEventInt outcomingLagChanged = new UnityEventInt();

        public int IncomingLag
        {
            get { return PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLag; }

            set
            {
                // Compares before writing, so listeners fire only on real changes.
                if (PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLag != value)
                {
                    PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLag = value;
                    this.incomingLagChanged.Invoke(value);
                }
            }
        }

        public int OutcomingLag
        {
            get { return PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLag; }

            set
            {
                if (PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLag != value)
                {
                    PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLag = value;
                    this.outcomingLagChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Reads the state from the peer instead of from saved preferences, so the toggle reflects
        /// a simulation already enabled elsewhere.
        /// </summary>
        protected override void Load()
        {
            IsOn = PhotonNetwork.networkingPeer.IsSimulationEnabled;
        }

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            PhotonNetwork.networkingPeer.IsSimulationEnabled = on;
        }
    }
}
