/*
 * Fetches one page of qualified players from the "Users_GetTalririx" event and rebuilds its
 * pagination on the client. Call turns a page number into an offset and asks the server for one
 * extra entry. The constructor stores the entry count and the offset for _OnResponse, which uses
 * the extra entry to tell whether a next page exists and then hands the response to the base
 * handler.
 */
using System;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestGetTalririxQualified : RequestBase<ResponseGetTalririxQualified>
	{

		/// <summary>
		/// The value -1 means "not set", and _OnResponse builds pagination only when both fields
		/// are -1 or higher. The only constructor overwrites both fields, so they stay negative
		/// only if the caller passes negative values.
		/// </summary>
		private int m_entryCount = -1;
		private int m_offset = -1;

		#region PUBLIC_FUNCTIONS

		public RequestGetTalririxQualified(Action<ResponseGetTalririxQualified> callback, int entryCount, int offset, Action<ResponseGetTalririxQualified> RCErrorHandler = null,
			Action<ResponseGetTalririxQualified> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{
			m_entryCount = entryCount;
			m_offset = offset;
			_Init("Users_GetTalririx", callback, 60, RCErrorHandler, GSErrorHandler, attributes);
		}

		public static RequestGetTalririxQualified Call(Action<ResponseGetTalririxQualified> callback, int pageNumber = 0, int entryCount = 50, Action<ResponseGetTalririxQualified> RCErrorHandler = null,
			Action<ResponseGetTalririxQualified> GSErrorHandler = null)
		{
			// A negative page number is clamped to 0. For example, page 2 with 50 entries gives
			// offset 100.
			var offset = Mathf.Max(pageNumber, 0) * entryCount;

			// The server is asked for entryCount + 1 rows, for example 51. The surplus row only
			// signals that a next page exists.
			return new RequestGetTalririxQualified(callback, entryCount, offset, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				new GameSparksAttribute("entryCount", entryCount + 1),
				new GameSparksAttribute("offset", offset)
			});
		}

		protected override void _OnResponse(ResponseGetTalririxQualified response)
		{
			if (response != null && response.IsValid && m_entryCount > -1 && m_offset > -1)
			{
				response.Pagination							= new PaginationData();
				// Offset 100 with 50 entries gives page 3, so the page number reported here counts
				// from one.
				response.Pagination.CurrentPageNumber		= (int)((float)m_offset / m_entryCount) + 1;
				var lCount									= response.DataPlayers.Count;
				// With 51 rows back and an entry count of 50, HasNextPage is true and Count is 50,
				// which drops the probe row from the count.
				response.Pagination.HasNextPage				= lCount > m_entryCount;
				response.Pagination.Count					= Mathf.Min(lCount, m_entryCount);
				// An empty page marks the response invalid, even though pagination was already
				// filled in.
				response.IsValid							= response.DataPlayers.Count > 0;
			}
			else if (response != null)
			{
				// An invalid response, or one where the paging values were not set, has its
				// pagination cleared before the base handler sees it.
				response.Pagination = null;
			}

			base._OnResponse(response);
		}

		#endregion
	}
}
