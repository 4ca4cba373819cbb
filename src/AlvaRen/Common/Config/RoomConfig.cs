/*
 * Room limits and a start time read from XML.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Providers;

namespace AlvaRen.Common.Config
{
  public sealed class RoomConfig
  {
    [XmlElement("MaxPlayersCount")]
    public int MaxPlayersCount;

    [XmlElement("ChallengeID")]
    public int ChallengeID;
    
    [XmlElement("StartTime")]
    public int StartTime;

    /// <summary>
    /// Gives the current UTC time as whole seconds since the Unix epoch, truncated to int.
    /// </summary>
    [XmlIgnore]
    public static int UtcNowTimestamp => (int)DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds ;
  }

}
