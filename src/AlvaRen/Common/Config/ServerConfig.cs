/*
 * Server update settings read from XML. No field has an initializer, so any missing element leaves
 * that field at 0. Two of the fields are counts measured in boat state updates.
 */
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Providers;

namespace AlvaRen.Common.Config
{
  public sealed class ServerConfig
  {
    [XmlElement("PlayerStateUpdateRadius")]
    public double PlayerStateUpdateRadius;

    [XmlElement("BoatStateUpdateIntervalMs")]
    public int BoatStateUpdateIntervalMs;

    [XmlElement("AllPlayersUpdatesPerBoatStateUpdates")]
    public int AllPlayersUpdatesPerBoatStateUpdates;

    [XmlElement("RuleStatesUpdatesPerBoatStateUpdates")]
    public int RuleStatesUpdatesPerBoatStateUpdates;
  }

}
