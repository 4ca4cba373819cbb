/*
 * Authenticates the current device as a guest through the GameSparks DeviceAuthenticationRequest
 * instead of a keyed event, and routes the response into the shared _OnRequestCallback handling.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

/// Handles the network call and the subsequent data process for a unquthenticated user
namespace Services.GameSparks
{
    public class RequestAuthenticateGuest : RequestBase<ResponseAuthenticateUserBasic>
    {
        public const float CallRateS = 120;
        public RequestAuthenticateGuest(System.Action<ResponseAuthenticateUserBasic> callback, System.Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, System.Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
        {
            // Constructing the object sends the request. The handlers are stored before Send so
            // they are in place whenever the response arrives, and m_shouldCheckRCErrors is turned
            // off for this response.
            m_shouldCheckRCErrors = false;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;

            new DeviceAuthenticationRequest().Send((r) => _OnRequestCallback(r));
        }

        public static RequestAuthenticateGuest Call(System.Action<ResponseAuthenticateUserBasic> callback, System.Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, System.Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
        {
            return new RequestAuthenticateGuest(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
