// Stand-in for ExitGames.Client.Photon (Photon client library, not rebuilt): the peer's traffic statistics and
// network simulation settings. No socket is opened, so the lag settings are plain values; the counters count
// the messages the in-process connection really passes.
using System.Diagnostics;

namespace ExitGames.Client.Photon
{
	public class NetworkSimulationSettings
	{
		public int IncomingLag = 100;
		public int OutgoingLag = 100;
		public int IncomingJitter;
		public int OutgoingJitter;
	}

	public class TrafficStats
	{
		public int TotalPacketCount;
		public int TotalCommandsInPackets;
		/// <summary>
		/// TotalPacketBytes is never added to in this stub and stays 0, while Photon counts the
		/// bytes of every packet.
		/// </summary>
		public int TotalPacketBytes;

		public override string ToString()
		{
			return string.Format("TotalPacketBytes: {0} TotalPacketCount: {1} TotalCommandsInPackets: {2}", TotalPacketBytes, TotalPacketCount, TotalCommandsInPackets);
		}
	}

	public class TrafficStatsGameLevel
	{
		public int OperationCount;
		public int ResultCount;
		public int EventCount;
		public int TotalOutgoingByteCount;
		public int TotalIncomingByteCount;
		public int LongestDeltaBetweenSending;
		public int LongestDeltaBetweenDispatching;
		public int LongestEventCallback;
		public byte LongestEventCallbackCode;
		public int LongestOpResponseCallback;
		public byte LongestOpResponseCallbackOpCode;

		public int TotalOutgoingMessageCount { get { return OperationCount; } }
		public int TotalIncomingMessageCount { get { return ResultCount + EventCount; } }
		public int TotalMessageCount { get { return TotalOutgoingMessageCount + TotalIncomingMessageCount; } }
	}

	public class PhotonPeer
	{
		public readonly NetworkSimulationSettings NetworkSimulationSettings = new NetworkSimulationSettings();
		public bool IsSimulationEnabled;
		/// <summary>
		/// Nothing in this stub raises it, while Photon counts each reliable command it had to send
		/// again.
		/// </summary>
		public int ResentReliableCommands;

		public TrafficStats TrafficStatsIncoming { get; private set; } = new TrafficStats();
		public TrafficStats TrafficStatsOutgoing { get; private set; } = new TrafficStats();
		public TrafficStatsGameLevel TrafficStatsGameLevel { get; private set; } = new TrafficStatsGameLevel();

		bool m_trafficStatsEnabled;
		float m_trafficStatsStart;
		float m_lastSend = -1f;
		float m_lastDispatch = -1f;

		/// <summary>No real link: the round trip is what the lag simulation adds.</summary>
		public int RoundTripTime { get { return IsSimulationEnabled ? NetworkSimulationSettings.IncomingLag + NetworkSimulationSettings.OutgoingLag : 0; } }

		/// <summary>
		/// This stub sums the two jitter settings, while Photon measures the variance of real round
		/// trips.
		/// </summary>
		public int RoundTripTimeVariance { get { return IsSimulationEnabled ? NetworkSimulationSettings.IncomingJitter + NetworkSimulationSettings.OutgoingJitter : 0; } }

		public bool TrafficStatsEnabled
		{
			get { return m_trafficStatsEnabled; }
			set
			{
				if (value && !m_trafficStatsEnabled) m_trafficStatsStart = UnityEngine.Time.realtimeSinceStartup;
				m_trafficStatsEnabled = value;
			}
		}

		public long TrafficStatsElapsedMs
		{
			get { return m_trafficStatsEnabled ? (long)((UnityEngine.Time.realtimeSinceStartup - m_trafficStatsStart) * 1000f) : 0; }
		}

		public void TrafficStatsReset()
		{
			TrafficStatsIncoming = new TrafficStats();
			TrafficStatsOutgoing = new TrafficStats();
			TrafficStatsGameLevel = new TrafficStatsGameLevel();
			m_trafficStatsStart = UnityEngine.Time.realtimeSinceStartup;
			m_lastSend = m_lastDispatch = -1f;
		}

		internal void CountOperation()
		{
			if (!m_trafficStatsEnabled) return;
			TrafficStatsGameLevel.OperationCount++;
			// Each operation counts as one packet holding one command here, while Photon may
			// bundle several commands into one packet.
			TrafficStatsOutgoing.TotalPacketCount++;
			TrafficStatsOutgoing.TotalCommandsInPackets++;
			float now = UnityEngine.Time.realtimeSinceStartup;
			if (m_lastSend >= 0f) TrafficStatsGameLevel.LongestDeltaBetweenSending = System.Math.Max(TrafficStatsGameLevel.LongestDeltaBetweenSending, (int)((now - m_lastSend) * 1000f));
			m_lastSend = now;
		}

		internal void CountDispatch()
		{
			if (!m_trafficStatsEnabled) return;
			float now = UnityEngine.Time.realtimeSinceStartup;
			if (m_lastDispatch >= 0f) TrafficStatsGameLevel.LongestDeltaBetweenDispatching = System.Math.Max(TrafficStatsGameLevel.LongestDeltaBetweenDispatching, (int)((now - m_lastDispatch) * 1000f));
			m_lastDispatch = now;
		}

		internal void CountResult(byte opCode, Stopwatch callback)
		{
			if (!m_trafficStatsEnabled) return;
			TrafficStatsGameLevel.ResultCount++;
			TrafficStatsIncoming.TotalPacketCount++;
			TrafficStatsIncoming.TotalCommandsInPackets++;
			int ms = (int)callback.ElapsedMilliseconds;
			if (ms >= TrafficStatsGameLevel.LongestOpResponseCallback)
			{
				TrafficStatsGameLevel.LongestOpResponseCallback = ms;
				TrafficStatsGameLevel.LongestOpResponseCallbackOpCode = opCode;
			}
		}

		internal void CountEvent(byte code, Stopwatch callback)
		{
			if (!m_trafficStatsEnabled) return;
			TrafficStatsGameLevel.EventCount++;
			TrafficStatsIncoming.TotalPacketCount++;
			TrafficStatsIncoming.TotalCommandsInPackets++;
			int ms = (int)callback.ElapsedMilliseconds;
			if (ms >= TrafficStatsGameLevel.LongestEventCallback)
			{
				TrafficStatsGameLevel.LongestEventCallback = ms;
				TrafficStatsGameLevel.LongestEventCallbackCode = code;
			}
		}
	}
}
