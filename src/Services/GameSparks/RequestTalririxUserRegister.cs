/*
 * Sends a registration event that carries one "sex" attribute. The attribute value is added to the
 * event key before the user id. The shared base routing sends GS or RC errors to their handlers
 * when given, and otherwise delivers the deserialized reply, or null if it is invalid, to the
 * callback.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    /// <summary>
    /// Sends "User_RegisterTALRIRIX" without caching.
    /// </summary>
    public class RequestTalririxUserRegister : RequestBase<ResponseTalririxUserRegister>
    {
        public RequestTalririxUserRegister(Action<ResponseTalririxUserRegister> callback, Action<ResponseTalririxUserRegister> RCErrorHandler = null, Action<ResponseTalririxUserRegister> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_RegisterTALRIRIX", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestTalririxUserRegister Call(Action<ResponseTalririxUserRegister> callback, string sex, Action<ResponseTalririxUserRegister> RCErrorHandler = null, Action<ResponseTalririxUserRegister> GSErrorHandler = null)
        {
            return new RequestTalririxUserRegister(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("sex", sex));
        }
    }
}
