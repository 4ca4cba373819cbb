/*
 * Builds the User_DeleteAccount request through RequestBase with a zero float argument. Call
 * attaches a single password attribute.
 */
using System;
using Services.GameSparks;

/// <summary>
/// Instanciates a request to GameSparks server.
/// </summary>
public class RequestUserDeleteAccount : Services.GameSparks.RequestBase<ResponseUserDeleteAccount>
{                
    public RequestUserDeleteAccount(Action<ResponseUserDeleteAccount> callback, Action<ResponseUserDeleteAccount> RCErrorHandler = null, Action<ResponseUserDeleteAccount> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_DeleteAccount", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

    /// <summary>
    /// The password is forwarded unchanged, with no check made here for null or empty, so it still
    /// becomes an attribute named password.
    /// </summary>
    public static RequestUserDeleteAccount Call(Action<ResponseUserDeleteAccount> callback, string password, Action<ResponseUserDeleteAccount> RCErrorHandler = null, Action<ResponseUserDeleteAccount> GSErrorHandler = null)
    {
        return new RequestUserDeleteAccount(callback, RCErrorHandler, GSErrorHandler,
        new GameSparksAttribute("password", password));
    }
}
