// Stand-in for UnityEngine.WWW and WWWForm (engine, not rebuilt), served through WebHost.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public byte[] data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var f in m_fields)
					sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<WebResponse> m_task;
		readonly int m_startFrame;
		Texture2D m_texture;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_startFrame = Time.frameCount;
			// postData and headers are ignored and only the URL is fetched, unlike Unity, where
			// post data makes the request a POST with those headers.
			m_task = WebHost.Send(url);
		}

		public string url { get; private set; }
		/// <summary>Done from the frame after the request, once the answer is there.</summary>
		public bool isDone { get { return Time.frameCount > m_startFrame && m_task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		WebResponse Response { get { return isDone ? m_task.Result : null; } }
		public string error { get { return Response?.Error; } }
		public byte[] bytes { get { return Response?.Body ?? new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : string.Empty; } }
		public Dictionary<string, string> responseHeaders { get { return Response?.Headers ?? new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get
			{
				// The texture is made once and cached, unlike Unity, where each read of texture
				// allocates a new Texture2D.
				if (m_texture == null && isDone)
				{
					m_texture = new Texture2D(2, 2);
					m_texture.LoadImage(bytes);
				}
				return m_texture;
			}
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public void Dispose() { }
	}
}
