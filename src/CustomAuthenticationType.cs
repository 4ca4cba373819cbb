/// <summary>Options for the server-side custom authentification service integration.</summary>
public enum CustomAuthenticationType : byte
{
    /// <summary>Use a custom authentification service. Currently the only implemented option.</summary>
    Custom = 0,
 
    /// <summary>Authenticates users by their Steam Account. Set auth values accordingly!</summary>
    Steam = 1,
 
    /// <summary>Authenticates users by their Facebook Account. Set auth values accordingly!</summary>
    Facebook = 2,
 
    /// <summary>Disables custom authentification. Same as not providing any AuthenticationValues for connect (more precisely for: PhotonNetwork.AuthValues).</summary>
    None = byte.MaxValue
}
