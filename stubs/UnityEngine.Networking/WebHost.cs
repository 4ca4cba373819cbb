// Stand-in for the engine's web layer (UnityWebRequest/WWW, engine not rebuilt): real HTTP, except that the
// product's hosts are mapped to a local folder of plain files (EngineSettings.WebRoot/<host>/<path>), so no
// run reaches the internet. A file "<name>.headers" beside a served file gives its response headers
// ("Name: value" lines). Header names come back upper-cased, as the engine returns them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	internal sealed class WebResponse
	{
		public long Code;
		public byte[] Body = new byte[0];
		public string Error;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
	}

	internal static class WebHost
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		/// <summary>Starts a request; the task ends with the response (never throws).</summary>
		public static Task<WebResponse> Send(string url, string method, byte[] body, Dictionary<string, string> headers)
		{
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile) return Task.FromResult(FromFile(uri.LocalPath));
				string root = EngineSettings.WebRoot;
				if (!string.IsNullOrEmpty(root) && Directory.Exists(Path.Combine(root, uri.Host)))
				{
					string path = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
					string file = Path.Combine(root, uri.Host, path.Length == 0 ? "index" : path);
					if (Directory.Exists(file)) file = Path.Combine(file, "index");
					return Task.FromResult(FromFile(file));
				}
				return Http(uri, method, body, headers);
			}
			catch (Exception e)
			{
				return Task.FromResult(new WebResponse { Error = e.Message });
			}
		}

		static WebResponse FromFile(string file)
		{
			if (!File.Exists(file)) return new WebResponse { Code = 404, Error = "HTTP/1.1 404 Not Found" };
			var r = new WebResponse { Code = 200, Body = File.ReadAllBytes(file) };
			r.Headers["CONTENT-TYPE"] = ContentType(file);
			string headerFile = file + ".headers";
			if (File.Exists(headerFile))
				foreach (var line in File.ReadAllLines(headerFile))
				{
					int i = line.IndexOf(':');
					if (i > 0) r.Headers[line.Substring(0, i).Trim().ToUpperInvariant()] = line.Substring(i + 1).Trim();
				}
			r.Headers["CONTENT-LENGTH"] = r.Body.Length.ToString();
			return r;
		}

		static string ContentType(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".json": return "application/json";
				case ".xml": return "text/xml";
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".html": return "text/html";
				default: return "text/plain";
			}
		}

		static async Task<WebResponse> Http(Uri uri, string method, byte[] body, Dictionary<string, string> headers)
		{
			var r = new WebResponse();
			try
			{
				var msg = new HttpRequestMessage(new HttpMethod(method), uri);
				if (body != null) msg.Content = new ByteArrayContent(body);
				if (headers != null)
					foreach (var h in headers)
						if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
							msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (var resp = await s_client.SendAsync(msg).ConfigureAwait(false))
				{
					r.Code = (long)resp.StatusCode;
					r.Body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!resp.IsSuccessStatusCode) r.Error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				r.Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			return r;
		}
	}
}
