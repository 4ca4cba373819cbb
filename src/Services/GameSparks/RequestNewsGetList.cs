/*
 * Requests the news list through the "Social_getVRmsg" event, passing 60 as the base constructor's
 * third argument. Call requires a language and sends it in upper case as the only "lang"
 * attribute.
 */
using System;
using UnityEngine;
using GameSparks.Api.Responses;
using Services;

namespace Services.GameSparks
{
	public class RequestNewsGetList : RequestBase<ResponseNewsGetList>
    {
		#region PUBLIC_FUNCTIONS
		
		public RequestNewsGetList(Action<ResponseNewsGetList> callback, Action<ResponseNewsGetList> RCErrorHandler = null, 
	    	Action<ResponseNewsGetList> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("Social_getVRmsg", callback, 60, RCErrorHandler, GSErrorHandler, attributes)
	    {}

	    public static RequestNewsGetList Call(Action<ResponseNewsGetList> callback, string lang, Action<ResponseNewsGetList> RCErrorHandler = null,
	    	Action<ResponseNewsGetList> GSErrorHandler = null)
	    {
		    // For a null or empty language, Call logs an error and returns null without building a
		    // request, so callers must check for null.
		    if (lang == null || lang == String.Empty)
		    {
			    Debug.LogError("[RequestNewsGetList][Call] lang is null or empty");
			    return null;
		    }
		    
		    // ToUpper uses the current culture; for example "en" becomes "EN".
		    return new RequestNewsGetList(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
		    	new GameSparksAttribute("lang", lang.ToUpper())
		    });
	    }
	    
	    #endregion
    }
}
