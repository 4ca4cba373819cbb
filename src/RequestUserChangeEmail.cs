/*
 * Builds the User_ChangeEmail request. Call packs the password and the new address as two named
 * attributes and passes them, with the callback and optional error handlers, through the
 * constructor to RequestBase along with a zero float argument.
 */
using System;
using Services.GameSparks;

/// <summary>
/// Instanciates a request to GameSparks server.
/// </summary>
public class RequestUserChangeEmail : Services.GameSparks.RequestBase<ResponseUserChangeEmail>
{                
    public RequestUserChangeEmail(Action<ResponseUserChangeEmail> callback, Action<ResponseUserChangeEmail> RCErrorHandler = null, Action<ResponseUserChangeEmail> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_ChangeEmail", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

    /// <summary>
    /// The attribute names are password and newEmail, and their values go out as given, with no
    /// check here for null or empty strings.
    /// </summary>
    public static RequestUserChangeEmail Call(Action<ResponseUserChangeEmail> callback, string password, string newEmail, Action<ResponseUserChangeEmail> RCErrorHandler = null, Action<ResponseUserChangeEmail> GSErrorHandler = null)
    {
        return new RequestUserChangeEmail(callback, RCErrorHandler, GSErrorHandler,
        new GameSparksAttribute("password", password),
        new GameSparksAttribute("newEmail", newEmail));
    }
}
