// Stand-in for the GameSparks SDK (not served here): the typed request and response bases. A request is a
// JSON object with its "@class"; Send queues it on the GS client and the callback gets the typed response.
using System;

namespace GameSparks.Core
{
	public class GSTypedResponse
	{
		protected GSData response;

		public GSTypedResponse(GSData data)
		{
			response = data ?? new GSData();
		}

		public GSData BaseData { get { return response; } }

		public string JSONString { get { return response.JSON; } }

		public bool HasErrors { get { return response.ContainsKey("error"); } }

		public GSData Errors { get { return response.GetGSData("error"); } }

		public GSData ScriptData { get { return response.GetGSData("scriptData"); } }
	}

	public class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse
	{
		protected readonly GSRequestData request = new GSRequestData();
		readonly Func<GSData, TResponse> m_makeResponse;

		protected GSTypedRequest(string requestClass, Func<GSData, TResponse> makeResponse)
		{
			request.AddString("@class", "." + requestClass);
			m_makeResponse = makeResponse;
		}

		public TRequest SetScriptData(GSRequestData scriptData)
		{
			request.BaseData["scriptData"] = scriptData != null ? scriptData.BaseData : null;
			return (TRequest)this;
		}

		public void Send(Action<TResponse> callback)
		{
			GS.Send(request, data =>
			{
				if (callback != null) callback(m_makeResponse(data));
			});
		}
	}
}
