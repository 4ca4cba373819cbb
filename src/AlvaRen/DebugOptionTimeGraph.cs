/*
 * Enables a time graph while on. Each frame it is on, it records the Photon round-trip time into a
 * cyan data set capped at 6 * 60 * 50 = 18000 entries.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugOptionTimeGraph : DebugOption
    {
        [SerializeField]
        private TimeGraph timeGraph;

        private const int dataSize = 6 * 60 * 50;

        private TimeGraphDataSet latencyDataSet = new TimeGraphDataSet(Color.cyan);

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (this.timeGraph)
            {
                this.timeGraph.IsEnabled = on;
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (this.IsOn)
            {
                this.latencyDataSet.SetMaxEntries(dataSize);
                this.latencyDataSet.PushData(PhotonNetwork.networkingPeer.RoundTripTime);
            }
        }
    }
}
