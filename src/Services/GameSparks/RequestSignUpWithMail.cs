/*
 * Builds a request under the name User_SendPasswordEmail, despite the class name
 * RequestSignUpWithMail. Call attaches the email and a language code, and the constructor passes
 * them with a zero float argument to RequestBase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestSignUpWithMail : RequestBase<ResponseSignUpWithMail>
    {
        public RequestSignUpWithMail(Action<ResponseSignUpWithMail> callback, Action<ResponseSignUpWithMail> RCErrorHandler = null, Action<ResponseSignUpWithMail> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_SendPasswordEmail", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// lang defaults to "FR" and is sent under the attribute name languageCode, not lang.
        /// </summary>
        public static RequestSignUpWithMail Call(Action<ResponseSignUpWithMail> callback, string email, string lang = "FR", Action<ResponseSignUpWithMail> RCErrorHandler = null, Action<ResponseSignUpWithMail> GSErrorHandler = null)
        {
            return new RequestSignUpWithMail(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("email", email),
                new GameSparksAttribute("languageCode", lang));
        }
    }
}
