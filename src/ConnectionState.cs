/// <summary>
/// Declaration order gives the implicit values 0 to 4, so Disconnected is the default of an unset
/// field; adding states anywhere but the end shifts the later values.
/// </summary>
public enum ConnectionState {
 
    /// <summary>
    /// No connection to a server. Call Connect to start one.
    /// </summary>
    Disconnected, 
 
    /// <summary>
    /// After Connect is called, this is the state while the connection gets established. On error, it goes back to Disconnected.
    /// </summary>
    Connecting,
 
    /// <summary>
    /// This is the typical runtime state when the client is connected to the server and can do all sorts of fun stuff.
    /// </summary>
    Connected, 
 
    /// <summary>
    /// While the connection to the server is being closed.
    /// </summary>
    Disconnecting, 
 
    /// <summary>
    /// In some cases, a client script verifies the game version matches. After that part of the connection procedure (which starts in Master Server connection), the library switches to InitializingApplication until the Region Code was set (which was provided by the Master Server).
    /// </summary>
    InitializingApplication,
}
