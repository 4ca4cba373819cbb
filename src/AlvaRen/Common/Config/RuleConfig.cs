/*
 * Race rule settings read from a RulesSettings element. Fields with XmlElement can be overridden
 * from XML. Fields with XmlIgnore always keep their initializer value. Most durations are stored
 * in milliseconds and built from TimeSpan values. Nested Priorities holds one Priority object per
 * rule, and each carries an enabled setting.
 */
using System;
using System.Xml.Serialization;

namespace AlvaRen.Common.Config
{
  [XmlRoot(ElementName = "RulesSettings")]
  public class RuleConfig
  {
    [XmlElement("PenaltySpeedModeOn")]
    public bool PenaltySpeedModeOn = false;

    [XmlElement("PriorityRules")]
    public Priorities PriorityRules = new Priorities();

    /// <summary>
    /// XmlIgnore, so it is always 120000 ms (two minutes).
    /// </summary>
    [XmlIgnore]
    public int SetupTimeMs = (int)TimeSpan.FromMinutes(2).TotalMilliseconds;

    [XmlIgnore]
    public int MaxBoatActors = 64;

    [XmlIgnore]
    public int MinBoatActors = 1;

    [XmlIgnore]
    public float BoatActorsDropOffRateBoatsPerMinute = 1;

    [XmlIgnore]
    public float BoatActorsBaseWaitTimeMinutes = 3;

    /// <summary>
    /// Default 60000 ms.
    /// </summary>
    [XmlElement("NotStartingTimeBeforeDisqualificationMs")]
    public int NotStartingTimeBeforeDisqualificationMs = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

    /// <summary>
    /// Default 20000 ms.
    /// </summary>
    [XmlElement("RemovalAfterFinishOrDisqualificationMs")]
    public int RemovalAfterFinishOrDisqualificationMs = (int)TimeSpan.FromSeconds(20).TotalMilliseconds;

    /// <summary>
    /// The XML element name lacks the Ms suffix, but the value is in milliseconds: default 600000
    /// (ten minutes).
    /// </summary>
    [XmlElement("MaxRaceTimeAfterFirstPlayerOnFinishLine")]
    public int MaxRaceTimeAfterFirstPlayerOnFinishLineMs = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;

    [XmlElement("TimeToRecoverFromPenaltyMs")]
    public int TimeToRecoverFromPenaltyMs = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

    [XmlElement("MaxNumberOfPenalties")]
    public int MaxNumberOfPenalties = 2;

    [XmlElement("MinTimeBetweenPenaltiesOfMarkCollisionsMs")]
    public int MinTimeBetweenPenaltiesOfMarkCollisionsMs = 5000;

    [XmlElement("MinTimeBetweenPenaltiesOfPriorityRuleViolation")]
    public int MinTimeBetweenPenaltiesOfPriorityRuleViolation = 5000;

    [XmlElement("MaxTimeBetweenManeuversToRecoverMs")]
    public int MaxTimeBetweenManeuversToRecoverMs = 10000;

    [XmlElement("CloseHauledAngleDeg")]
    public int CloseHauledAngleDeg = 30;

    [XmlElement("RuleCheckInterestRadiusBoatLengths")]
    public int RuleCheckInterestRadiusBoatLengths = 5;

    [XmlElement("CollisionExtrapolationTimeMs")]
    public int CollisionExtrapolationTimeMs = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;

    [XmlElement("SpaceRequiredBetweenMarkAndBoatInBoatWidths")]
    public float SpaceRequiredBetweenMarkAndBoatInBoatWidths = 1.5f;

    [XmlElement("PenaltySpeedDuration")]
    public int PenaltySpeedDuration = 12;

    [XmlElement("BoostPercentage")]
    public float BoostPercentage = 1.0f;

    [XmlElement("MinLegForBoost")]
    public int MinLegForBoost = 2;

    /// <summary>
    /// These initializers stand when a rule element is missing. A present element is read into a
    /// new instance that carries its parsed attribute and the class defaults.
    /// </summary>
    public class Priorities
    {
      /// <summary>
      /// If a rule element is present without an enabled attribute, the new instance gets the zero
      /// value of PriorityValidatorSetup rather than PriorityValidatorSetup.Enabled.
      /// </summary>
      [XmlElement("rule10_config")]
      public Priority R10 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlElement("rule11_config")]
      public Priority R11 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlElement("rule12_config")]
      public Priority R12 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlElement("rule13_config")]
      public Priority R13 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      /// <summary>
      /// TimeWindowMs is 1000 here, and R15Priority has the same initializer. An instance read from
      /// XML therefore also ends up with 1000, since that field is never read.
      /// </summary>
      [XmlElement("rule15_config")]
      public R15Priority R15 = new R15Priority() { Enabled = PriorityValidatorSetup.Enabled, TimeWindowMs = (int)TimeSpan.FromSeconds(1.0f).TotalMilliseconds };

      /// <summary>
      /// This field is named R161 but is read from the rule16_config element.
      /// </summary>
      [XmlElement("rule16_config")]
      public Priority R161 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      /// <summary>
      /// R17 and R192 are not read from XML, so they stay Disabled.
      /// </summary>
      [XmlIgnore]
      public Priority R17 = new Priority() { Enabled = PriorityValidatorSetup.Disabled };

      [XmlElement("rule18_config")]
      public Priority R18 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlIgnore]
      public Priority R192 = new Priority() { Enabled = PriorityValidatorSetup.Disabled };

      [XmlElement("rule22_2_config")]
      public Priority R222 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlElement("rule22_3_config")]
      public Priority R223 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      /// <summary>
      /// Not read from XML, so it always stays Enabled.
      /// </summary>
      [XmlIgnore]
      public Priority R31 = new Priority() { Enabled = PriorityValidatorSetup.Enabled };

      [XmlIgnore]
      public double ProperCourseTolaranceWindward = 10;

      [XmlIgnore]
      public double ProperCourseTolaranceLeeward = 17;

      public class Priority
      {
        [XmlAttribute("enabled")]
        public PriorityValidatorSetup Enabled;
      }

      /// <summary>
      /// Adds a time window that is not read from XML and always stays 1000 ms.
      /// </summary>
      public class R15Priority : Priority
      {
        [XmlIgnore]
        public int TimeWindowMs = (int)TimeSpan.FromSeconds(1.0f).TotalMilliseconds;
      }
    }
  }
}
