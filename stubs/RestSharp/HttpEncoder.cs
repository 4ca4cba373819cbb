// Stand-in for RestSharp (Contrib HTML decoding), handing the work on to System.Net.WebUtility.
using System.Net;

namespace RestSharp.Contrib
{
	public static class HttpEncoder
	{
		public static string HtmlDecode(string s)
		{
			return WebUtility.HtmlDecode(s);
		}
	}
}
