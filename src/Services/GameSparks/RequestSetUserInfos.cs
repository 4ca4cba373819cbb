/*
 * Updates the user's profile through the "User_SetInfos" event. Each of the three Call overloads
 * builds a GSData object (from a language code, a school level, or a UserInfos object) and sends
 * it as a single "userInfos" attribute. Only the fields put into that object are included in the
 * request.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Services.GameSparks 
{
	public class RequestSetUserInfos : RequestBase<ResponseSetUserInfos>
	{

		#region PUBLIC_FUNCTIONS

		public RequestSetUserInfos(Action<ResponseSetUserInfos> callback, Action<ResponseSetUserInfos> RCErrorHandler = null, 
			Action<ResponseSetUserInfos> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("User_SetInfos", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		public static RequestSetUserInfos Call(Action<ResponseSetUserInfos> callback, string langCode = null, Action<ResponseSetUserInfos> RCErrorHandler = null,
			Action<ResponseSetUserInfos> GSErrorHandler = null)
		{
			// When langCode is null the dictionary stays empty, so an empty "userInfos" object is
			// still sent.
			var langData = new Dictionary<string, object>();
			
			if (langCode != null)
			{
				langData.Add("languageCode", langCode);
			}
			
			var users = new GSData(langData);
			
			var gsAttr = new GameSparksAttribute("userInfos", users);

			return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				gsAttr,
			});
		}
		
		public static RequestSetUserInfos Call(Action<ResponseSetUserInfos> callback, int schoolLevel, Action<ResponseSetUserInfos> RCErrorHandler = null,
			Action<ResponseSetUserInfos> GSErrorHandler = null)
		{
			// Only the "schoolLevel" key goes into the object, and the value is the int as given.
			var userInfoData = new Dictionary<string, object>(); 
			userInfoData.Add("schoolLevel", schoolLevel);
			
			var users = new GSData(userInfoData);
			
			var gsAttr = new GameSparksAttribute("userInfos", users);

			return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				gsAttr,
			});
		}
		
		/// <summary>
		/// Set user infos. For example to set the user's favorite brand.
		/// </summary>
		/// <param name="userInfos">Object containing the new user's infos.</param>
		[PublicAPI]
		public static RequestSetUserInfos Call(Action<ResponseSetUserInfos> callback, UserInfos userInfos, Action<ResponseSetUserInfos> RCErrorHandler = null,
			Action<ResponseSetUserInfos> GSErrorHandler = null)
		{
			// The conversion is left to UserInfos, and a null userInfos throws a
			// NullReferenceException here before any request is built.
			var users = userInfos.ToGSData();
			
			var gsAttr = new GameSparksAttribute("userInfos", users);

			return new RequestSetUserInfos(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				gsAttr,
			});
		}
		
		

		#endregion

	}             
}
