/*
 * Signs a user in with the GameSparks AuthenticationRequest, using the email as the user name. The
 * response is fed into the shared _OnRequestCallback handling instead of going through a keyed
 * event.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestAuthenticateUserBasic : RequestBase<ResponseAuthenticateUserBasic>
    {
        public const float CallRateS = 120;
        public RequestAuthenticateUserBasic(System.Action<ResponseAuthenticateUserBasic> callback, string email, string password, System.Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, System.Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
        {
            // The request is sent inside the constructor, so both Call and new start it at once.
            // The handlers are stored first so they are set before any response, and
            // m_shouldCheckRCErrors is turned off for it.
            m_shouldCheckRCErrors = false;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;

            AuthenticationRequest req = new AuthenticationRequest();
            req.SetUserName(email);
            req.SetPassword(password);
            req.Send((r) => _OnRequestCallback(r));
        }

        public static RequestAuthenticateUserBasic Call(System.Action<ResponseAuthenticateUserBasic> callback, string email, string password, System.Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, System.Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
        {
            return new RequestAuthenticateUserBasic(callback, email, password, RCErrorHandler, GSErrorHandler);
        }
    }
}
