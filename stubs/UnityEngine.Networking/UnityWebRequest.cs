// Stand-in for UnityEngine.Networking.UnityWebRequest (engine, not rebuilt), served through WebHost.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_data;
		public byte[] data { get { return m_data; } }
		public string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }
		public bool isDone { get; internal set; }
		public void Dispose() { }
	}
	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		internal byte[] m_data;
		public byte[] data { get { return m_data; } }
		public string contentType { get; set; }
		public void Dispose() { }
	}
	public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { m_data = data; } }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
		WebResponse m_response;

		public UnityWebRequest() : this(null, kHttpVerbGET) { }
		public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
		public static UnityWebRequest Post(string uri, string postData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))));
			r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			return r;
		}
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
			foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
			return r;
		}
		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));
		}
		public static string EscapeURL(string s) { return WWW.EscapeURL(s); }

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool isDone { get; private set; }
		public long responseCode { get { return m_response == null ? 0 : m_response.Code; } }
		public string error { get { return m_response?.Error; } }
		public bool isNetworkError { get { return m_response != null && m_response.Code == 0 && m_response.Error != null; } }
		public bool isHttpError { get { return m_response != null && m_response.Code >= 400; } }
		public float downloadProgress { get { return isDone ? 1f : 0f; } }
		public ulong downloadedBytes { get { return (ulong)(m_response?.Body.Length ?? 0); } }

		public void SetRequestHeader(string name, string value) { m_headers[name] = value; }
		public string GetRequestHeader(string name) { return m_headers.TryGetValue(name, out var v) ? v : null; }
		public string GetResponseHeader(string name) { return m_response != null && m_response.Headers.TryGetValue(name.ToUpperInvariant(), out var v) ? v : null; }
		public Dictionary<string, string> GetResponseHeaders() { return m_response?.Headers; }

		/// <summary>Starts the request; the operation ends on a later frame, once the answer is there.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			Task<WebResponse> task = WebHost.Send(url, method, uploadHandler?.data, m_headers);
			int start = Time.frameCount;
			Action poll = null;
			poll = () =>
			{
				if (Time.frameCount <= start || !task.IsCompleted) return;
				EngineLoop.OnFrame -= poll;
				m_response = task.Result;
				if (downloadHandler != null) { downloadHandler.m_data = m_response.Body; downloadHandler.isDone = true; }
				isDone = true;
				op.Complete();
			};
			EngineLoop.OnFrame += poll;
			return op;
		}
		[Obsolete] public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }
		public void Abort() { }
		public void Dispose() { }
	}
}
