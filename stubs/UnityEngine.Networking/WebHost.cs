// Stand-in for the engine's web layer (UnityWebRequest/WWW, engine not rebuilt): the product's hosts are
// mapped to a local folder of plain files (EngineSettings.WebRoot/<host>/<path>); any other host is
// unreachable, so no run reaches the internet. The request's method and body play no part. A file
// "<name>.headers" beside a served file gives its response headers ("Name: value" lines). A path that is a
// folder serves the file named by the value of the query's first field if there is one, else its "index".
// Header names come back upper-cased, as the engine returns them. An in-process server stand-in may answer
// a host itself (Servers); where it answers null the folder serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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
		/// <summary>In-process servers by host: the request's URL → the JSON body of a 200 reply, or null.</summary>
		internal static readonly Dictionary<string, Func<Uri, string>> Servers = new Dictionary<string, Func<Uri, string>>();

		/// <summary>Starts a request; the task ends with the response (never throws).</summary>
		public static Task<WebResponse> Send(string url)
		{
			try
			{
				var uri = new Uri(url);
				// "file:///" + an absolute path (as the engine takes it) reads here as a network share's path
				if (uri.IsFile) return Task.FromResult(FromFile(uri.IsUnc ? "/" + Uri.UnescapeDataString(url.Substring(url.IndexOf(':') + 1).TrimStart('/')) : uri.LocalPath));
				Func<Uri, string> server;
				string answer = Servers.TryGetValue(uri.Host, out server) ? server(uri) : null;
				if (answer != null)
					return Task.FromResult(new WebResponse { Code = 200, Body = Encoding.UTF8.GetBytes(answer), Headers = { { "CONTENT-TYPE", "application/json" } } });
				string root = EngineSettings.WebRoot;
				if (!string.IsNullOrEmpty(root) && Directory.Exists(Path.Combine(root, uri.Host)))
				{
					string path = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
					string file = Path.Combine(root, uri.Host, path.Length == 0 ? "index" : path);
					if (Directory.Exists(file)) file = Path.Combine(file, _QueryName(uri, file) ?? "index");
					return Task.FromResult(FromFile(file));
				}
				return Task.FromResult(new WebResponse { Error = "Cannot resolve destination host" });
			}
			catch (Exception e)
			{
				return Task.FromResult(new WebResponse { Error = e.Message });
			}
		}

		/// <summary>The value of the query's first field when the folder holds a file of that name (a script's
		/// answers by request, e.g. ServiceCaller.php?service=X serves ServiceCaller.php/X), else null.</summary>
		static string _QueryName(Uri uri, string folder)
		{
			string first = uri.Query.TrimStart('?').Split('&')[0];
			string name = Uri.UnescapeDataString(first.Substring(first.IndexOf('=') + 1));
			return name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !name.StartsWith(".") && File.Exists(Path.Combine(folder, name)) ? name : null;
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
	}
}
