/*
 * Shows Photon traffic statistics in UI texts and refreshes them every frame. Start turns traffic
 * statistics collection on. Each refresh reads the game-level stats and the peer counters, works
 * out per-second message averages and average bytes per message, and writes the results into the
 * texts. ResetStats clears the counters and turns collection on again.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class NetworkConsoleStatsView : MonoBehaviour
{
    // Total message
    public Text TotalOutgoingMessageCountText;
    public Text TotalIncomingMessageCountText;
    public Text TotalMessageCountText;

    // Traffic Stats
    public Text TrafficStatsIncomingText;
    public Text TrafficStatsOutgoingText;

    // Average Traffic Stats
    public Text ElapsedMsText;
    public Text AverageOutgoingMessageCountText;
    public Text AverageIncomingMessageCountText;
    public Text AverageMessageCountText;

    // Line 4 Ping,Resent and Max between
    public Text PingText;
    public Text ResentText; // message that for some reason had t obe resent (reliable but not ack'd;)
    public Text MaxMsSendText;
    public Text MaxMsDispatchText;

    // Line 5 Dispatch stats
    public Text LongestDispatchTextEv;
    public Text LongestDispatchTextEvVal;
    public Text LongestDispatchTextOp;
    public Text LongestDispatchTextOpVal;

    // Line 6 AverageBytesPerMessage
    public Text AverageIncomingBytesCount;
    public Text AverageOutgoingBytesCount;

    void Start()
    {
        PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
    }

    void Update()
    {
        if (this.gameObject.activeSelf)
        {
            GetNetworkStats();
        }
    }

    private void GetNetworkStats()
    {
        TrafficStatsGameLevel stats = PhotonNetwork.networkingPeer.TrafficStatsGameLevel;

        // Some calcualated values to make following calculations easier.
        long msDuration = PhotonNetwork.networkingPeer.TrafficStatsElapsedMs / 1000;
        // Despite its name, msDuration holds whole seconds; values under one second are raised to
        // 1 so the averages below never divide by zero. For example, 2500 ms gives 2.
        if (msDuration == 0)
        {
            msDuration = 1;
        }

        //Line 1
        this.TotalOutgoingMessageCountText.text = stats.TotalOutgoingMessageCount.ToString();
        this.TotalIncomingMessageCountText.text = stats.TotalIncomingMessageCount.ToString();

        this.TotalMessageCountText.text = stats.TotalMessageCount.ToString();

        // Line TrafficStats
        this.TrafficStatsIncomingText.text = PhotonNetwork.networkingPeer.TrafficStatsIncoming.ToString();
        this.TrafficStatsOutgoingText.text = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.ToString();


        // Line 2
        this.ElapsedMsText.text = string.Format("{0}sec average:", msDuration);

        // This is integer division, so 25 outgoing messages over 2 seconds shows 12.
        this.AverageOutgoingMessageCountText.text = (
                stats.TotalOutgoingMessageCount / msDuration).ToString();

        this.AverageIncomingMessageCountText.text = (
                stats.TotalIncomingMessageCount / msDuration).ToString();

        this.AverageMessageCountText.text = (
                stats.TotalMessageCount / msDuration).ToString();

        //Line 4 Ping,Resent and Max between
        this.PingText.text = string.Format("{0}[+/-{1}]ms", Singleton<NetworkManager>.Instance
            .RoundTripTimeMs, Singleton<NetworkManager>.Instance.RoundTripVarianceTimeMs);

        // The number of reliable commands the peer had to send again.
        this.ResentText.text = PhotonNetwork.networkingPeer.ResentReliableCommands.ToString();

        this.MaxMsSendText.text = string.Format("{0,4}", stats.LongestDeltaBetweenSending,
                stats.LongestDeltaBetweenDispatching, stats.LongestEventCallback,
                stats.LongestEventCallbackCode, stats.LongestOpResponseCallback);

        this.MaxMsDispatchText.text = string.Format("{0,3}", stats.LongestDeltaBetweenDispatching,
                stats.LongestEventCallback,
                stats.LongestEventCallbackCode, stats.LongestOpResponseCallback);

        // Line 5 Dispatch stats
        this.LongestDispatchTextEv.text = string.Format("ev({0}):",
                stats.LongestEventCallbackCode);

        this.LongestDispatchTextEvVal.text = string.Format("{0,1}ms", stats.LongestEventCallback,
                stats.LongestEventCallbackCode);

        this.LongestDispatchTextOp.text = string.Format("op({0}):",
                stats.LongestOpResponseCallbackOpCode);

        this.LongestDispatchTextOpVal.text = string.Format("{0,1}ms", stats.LongestOpResponseCallback,
                stats.LongestEventCallbackCode);

        // Line 6 AverageBytesPerMessage
        int inMessages = stats.TotalIncomingMessageCount;
        // A message count of zero becomes 1 so the byte averages do not divide by zero; with no
        // messages they show 0 bytes. For example, 3000 bytes over 12 messages shows 250 bytes.
        if (inMessages == 0)
        {
            inMessages = 1;
        }

        int outMessages = stats.TotalOutgoingMessageCount;
        if (outMessages == 0)
        {
            outMessages = 1;

        }

        // The float cast keeps the fraction, so 100 bytes over 3 messages shows about 33.33333
        // bytes.
        this.AverageIncomingBytesCount.text = string.Format("{0,1} bytes",
                (float)stats.TotalIncomingByteCount
                / inMessages);

        this.AverageOutgoingBytesCount.text = string.Format("{0,1} bytes",
                (float)stats.TotalOutgoingByteCount
                / outMessages);
    }

    public void ResetStats()
    {
        PhotonNetwork.networkingPeer.TrafficStatsReset();
        PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
    }
}
