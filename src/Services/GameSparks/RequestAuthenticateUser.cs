/*
 * Signs a user in by building a request keyed "User_SignIn" that carries the email and password as
 * attributes.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestAuthenticateUser : RequestBase<ResponseAuthenticateUser>
    {

        public RequestAuthenticateUser(System.Action<ResponseAuthenticateUser> callback, System.Action<ResponseAuthenticateUser> RCErrorHandler = null, System.Action<ResponseAuthenticateUser> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
        base("User_SignIn", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {

        }

        /// <summary>
        /// Call only packs the email and password into named attributes and hands the other
        /// arguments to the constructor unchanged; both error handlers default to null.
        /// </summary>
        public static RequestAuthenticateUser Call(System.Action<ResponseAuthenticateUser> callback, string email, string password, System.Action<ResponseAuthenticateUser> RCErrorHandler = null, System.Action<ResponseAuthenticateUser> GSErrorHandler = null)
        {
            return new RequestAuthenticateUser(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("email", email), new GameSparksAttribute("password", password));
        }
    }
}
