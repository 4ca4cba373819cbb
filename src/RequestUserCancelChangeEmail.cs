/*
 * Wraps the server call named User_CancelChangeEmail as a typed request. The constructor hands
 * that name, the callback, a zero float argument and the two optional error handlers to
 * RequestBase. Call builds one with no attributes, so no data goes with it.
 */
using System;
using Services.GameSparks;

/// <summary>
/// Instanciates a request to GameSparks server.
/// </summary>
public class RequestUserCancelChangeEmail : Services.GameSparks.RequestBase<ResponseUserCancelChangeEmail>
{                
    public RequestUserCancelChangeEmail(Action<ResponseUserCancelChangeEmail> callback, Action<ResponseUserCancelChangeEmail> RCErrorHandler = null, Action<ResponseUserCancelChangeEmail> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_CancelChangeEmail", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

    public static RequestUserCancelChangeEmail Call(Action<ResponseUserCancelChangeEmail> callback, Action<ResponseUserCancelChangeEmail> RCErrorHandler = null, Action<ResponseUserCancelChangeEmail> GSErrorHandler = null)
    {
        return new RequestUserCancelChangeEmail(callback, RCErrorHandler, GSErrorHandler);
    }
}
