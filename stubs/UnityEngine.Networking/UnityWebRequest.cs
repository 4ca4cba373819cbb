// Stand-in for UnityEngine.Networking.UnityWebRequest (engine, not rebuilt), served through WebHost.
using System;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_data;
		public byte[] data { get { return m_data; } }
		public string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }
		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		readonly string m_url;
		WebResponse m_response;

		UnityWebRequest(string url) { m_url = url; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandler() }; }
		public static string EscapeURL(string s) { return WWW.EscapeURL(s); }

		public DownloadHandler downloadHandler { get; private set; }
		public bool isNetworkError { get { return m_response != null && m_response.Code == 0 && m_response.Error != null; } }

		/// <summary>Starts the request; the operation ends on a later frame, once the answer is there.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			Task<WebResponse> task = WebHost.Send(m_url);
			int start = Time.frameCount;
			Action poll = null;
			poll = () =>
			{
				if (Time.frameCount <= start || !task.IsCompleted) return;
				EngineLoop.OnFrame -= poll;
				m_response = task.Result;
				if (downloadHandler != null) downloadHandler.m_data = m_response.Body;
				op.Complete();
			};
			EngineLoop.OnFrame += poll;
			return op;
		}
		/// <summary>
		/// This does nothing, so a request still waiting keeps polling and fills in its answer
		/// after disposal, whereas Unity's Dispose aborts a request in flight.
		/// </summary>
		public void Dispose() { }
	}
}
