/*
 * Root of the XML document named config. Each child element fills one section object, and a
 * section whose element is missing stays null.
 */
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Providers;

namespace AlvaRen.Common.Config
{
  /// <summary>
  /// Respresenet a full in game config
  /// </summary>

  [XmlRoot(ElementName = "config")]
  public sealed class GameConfig
  {
    [XmlElement("challenge")]
    public ChallengeConfig Challenge;

    [XmlElement("boat")]
    public BoatConfig Boat;

    [XmlElement("course")]
    public CourseConfig Course;

    [XmlElement("wind")]
    public WindConfig Wind;

    [XmlElement("rule")]
    public RuleConfig Rule;

    [XmlElement("room")]
    public RoomConfig Room;

    [XmlElement("server")]
    public ServerConfig Server;
  }
}
