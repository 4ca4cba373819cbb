/*
 * Holds one course as read by XmlSerializer: its name, geographic origin, streaming timings, size,
 * laps, setup times and start-line settings, plus lists of beacons, marks and legs. Beacon, Mark
 * and Leg link to each other only through plain integer ids and strings, and nothing here resolves
 * those links. Fields marked XmlIgnore are never read from XML, so after deserialization they hold
 * 0 or null until code assigns them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Providers;

namespace AlvaRen.Common.Config
{
  public sealed class CourseConfig
  {
    [XmlElement("name")]
    public String Name;

    [XmlElement("origine")]
    public LonLatCoord CoordinatesPointOfOrigin;

    [XmlElement("streaming")]
    public int Streaming;

    [XmlElement("streaming_step_sec")]
    public int StreamingStepSec;

    [XmlElement("streaming_remove_sec")]
    public int StreamingRemoveSec;

    [XmlElement("size")]
    public int Size;

    [XmlElement("laps")]
    public int Laps;

    [XmlElement("roundCells")]
    public int RoundCells;

    [XmlElement("cellSize")]
    public int CellSize;

    [XmlElement("image_race_course")]
    public string ImageRaceCourse;

    [XmlElement("setup_time_match_sec")]
    public int SetupTimeMatchSec;

    [XmlElement("setup_time_solo_sec")]
    public int SetupTimeSoloSec;

    [XmlElement("start_line_wind_type")]
    public WindLegType StartLineWindType;

    /// <summary>
    /// Not read from XML, so it is 0 after deserialization.
    /// </summary>
    [XmlIgnore]
    public float StartLineOrientation;

    /// <summary>
    /// XmlSerializer runs field initializers before reading, so 1.25 stays when the element is
    /// absent.
    /// </summary>
    [XmlElement("BoatLengthToStartLineLengthCoefficient")]
    public float BoatLengthToStartLineLengthCoefficient = 1.25f;

    [XmlElement("BeaconPositionRandomnessRadiusMeters")]
    public float BeaconPositionRandomnessRadiusMeters = 4;

    /// <summary>
    /// The list starts empty, so a course without a beacons element yields an empty list rather
    /// than null.
    /// </summary>
    [XmlArray("beacons"), XmlArrayItem("beacon")]

    public List<Beacon> Beacons = new List<Beacon>();

    [XmlArray("marks"), XmlArrayItem("mark")]
    public List<Mark> Marks = new List<Mark>();

    [XmlArray("legs"), XmlArrayItem("leg")]
    public List<Leg> Legs = new List<Leg>();

    public sealed class LonLatCoord
    {
      [XmlAttribute("lon")]
      public Double Lon;

      [XmlAttribute("lat")]
      public Double Lat;
    }

    public sealed class Beacon
    {
      [XmlAttribute("type")]
      public String Type;

      [XmlAttribute("id")]
      public Int32 ID;

      [XmlAttribute("radius")]
      public Double Radius;

      /// <summary>
      /// A beacon without a height attribute keeps 2.
      /// </summary>
      [XmlAttribute("height")]
      public Double Height = 2;

      /// <summary>
      /// Read from the isComity attribute, separately from the committee attribute below.
      /// </summary>
      [XmlAttribute("isComity")]
      public bool IsComity;

      [XmlAttribute("committee")]
      public bool Comittee;

      [XmlElement("position")]
      public XmlVector2D Position;

      /// <summary>
      /// Not read from XML, so it is null after deserialization.
      /// </summary>
      [XmlIgnore]
      public XmlVector2D PositionUnrotated;

      [XmlArray("outline"), XmlArrayItem("point")]
      public List<XmlVector2D> OutlinePoints = new List<XmlVector2D>();
    }

    public sealed class Mark
    {
      [XmlAttribute("id")]
      public Int32 ID;

      [XmlAttribute("name")]
      public String Name;

      [XmlAttribute("beacon")]
      public Int32 Beacon;

      /// <summary>
      /// Leave and Zone are kept as raw strings, and nothing here checks them.
      /// </summary>
      [XmlAttribute("leave")]
      public String Leave;

      [XmlAttribute("zone")]
      public String Zone;
    }

    public sealed class Leg
    {
      [XmlAttribute("order")]
      public String Order;

      [XmlAttribute("lap_id")]
      public int LapID;

      [XmlElement("start")]
      public Marks Start;

      [XmlElement("end")]
      public Marks End;

      [XmlElement("wind_type")]
      public WindLegType WindType;

      public sealed class Marks
      {
        /// <summary>
        /// The attribute text is stored unsplit, so callers must split it on commas to get mark
        /// references.
        /// </summary>
        [XmlAttribute("marks")]
        public String MarksCommaSeparated;
      }
    }
  }
}
