/*
 * Requests community messages through the "Social_GetCommunityMessages" event. Call sends a single
 * "lang" attribute, and it builds that attribute even when lang is left at its null default. The
 * callback and error handlers are passed to the base constructor unchanged.
 */
using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;

namespace Services.GameSparks
{
	public class RequestGetCommunityMessages : RequestBase<ResponseGetCommunityMessages>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetCommunityMessages(Action<ResponseGetCommunityMessages> callback, Action<ResponseGetCommunityMessages> RCErrorHandler = null, 
			Action<ResponseGetCommunityMessages> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetCommunityMessages", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		[PublicAPI]
		public static RequestGetCommunityMessages Call(Action<ResponseGetCommunityMessages> callback, string lang = null, Action<ResponseGetCommunityMessages> RCErrorHandler = null,
			Action<ResponseGetCommunityMessages> GSErrorHandler = null)
		{
			{
				return new RequestGetCommunityMessages(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("lang", lang)
				});
			}
		}

		#endregion
	}
}
