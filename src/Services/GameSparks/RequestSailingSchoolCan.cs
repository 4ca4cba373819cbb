using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{

    /// <summary>
    /// Request to the server to reward the end of the sailing school.
    /// </summary>
    public class RequestSailingSchoolCan : RequestBase<ResponseOpenCan>
    {
	    #region PUBLIC_FUNCTIONS

	    /// <summary>
	    /// Initializes a new instance of the <see cref="RequestSailingSchoolCan"/> class.
	    /// </summary>
	    /// <param name="callback">Called when the request is done.</param>
	    /// <param name="RCErrorHandler">RC error handler.</param>
	    /// <param name="GSErrorHandler">GS error handler.</param>
	    /// <param name="attributes">Attributes of the request, should be left empty since it is filled by RequestManager.</param>
		public RequestSailingSchoolCan(Action<ResponseOpenCan> callback, Action<ResponseOpenCan> RCErrorHandler = null, 
				Action<ResponseOpenCan> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("User_FinishSchool", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		/// <summary>
		/// The early way of doing requests, not to be used anymore.
		/// <para>We have to use the <see cref="RequestManager"/> to send requests.</para>
		/// <para>Example : RequestManager.EnqueueRequest(new RequestSailingSchoolCan(callback));</para>
		/// </summary>
		/// <param name="callback">Called when the request is done.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		public static RequestSailingSchoolCan Call(Action<ResponseOpenCan> callback, Action<ResponseOpenCan> RCErrorHandler = null, 
				Action<ResponseOpenCan> GSErrorHandler = null)
		{
			// This request takes no attributes.
			return new RequestSailingSchoolCan(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
		}

		#endregion
    }
}
