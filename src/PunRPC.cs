using UnityEngine;

/// <summary>Defines Photon's Remote Procedure Calls.</summary>
public class PunRPC : System.Attribute
{
}
