// Stand-in for the GameSparks Real-Time SDK (not served here): plain types. No real-time server runs here,
// so a session never connects and SendData reports failure (-1).
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;

namespace GameSparks.RT
{
	public class RTData : IDisposable
	{
		readonly Dictionary<uint, object> m_values = new Dictionary<uint, object>();

		public static RTData Get()
		{
			return new RTData();
		}

		public RTData SetString(uint index, string value) { m_values[index] = value; return this; }
		public RTData SetLong(uint index, long value) { m_values[index] = value; return this; }
		public RTData SetInt(uint index, int value) { m_values[index] = value; return this; }

		public string GetString(uint index) { object v; return m_values.TryGetValue(index, out v) ? v as string : null; }
		public long? GetLong(uint index) { object v; return m_values.TryGetValue(index, out v) && (v is long || v is int) ? Convert.ToInt64(v) : (long?)null; }
		public int? GetInt(uint index) { object v; return m_values.TryGetValue(index, out v) && (v is long || v is int) ? Convert.ToInt32(v) : (int?)null; }

		public void Dispose()
		{
			m_values.Clear();
		}
	}

	public class RTPacket
	{
		public RTData Data { get; private set; }
	}

	public static class GameSparksRT
	{
		public enum DeliveryIntent
		{
			RELIABLE
		}
	}

	public class GameSparksRTUnity
	{
		static GameSparksRTUnity s_instance;

		public static GameSparksRTUnity Instance { get { return s_instance ?? (s_instance = new GameSparksRTUnity()); } }

		/// <summary>
		/// Ignores every argument in this stub, so no callback is ever called, unlike the
		/// GameSparks Real-Time SDK, whose Configure sets up the session and its callbacks from the
		/// match response.
		/// </summary>
		public void Configure(FindMatchResponse response, Action<int> onPlayerConnect, Action<int> onPlayerDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
		{
		}

		public void Connect()
		{
		}

		/// <summary>No session ever connects here, so nothing is sent.</summary>
		public int SendData(int opCode, GameSparksRT.DeliveryIntent intent, RTData data)
		{
			return -1;
		}
	}
}
