/*
 * Holds one player's end-of-race figures as a plain object that XmlSerializer maps to a summary
 * element, with each public field becoming a short-named attribute. The figures are distance, boat
 * and wind speeds, wind shifts, percentage of time on each point of sail, manoeuvre and penalty
 * counts, credits and points, rating and XP values, and slot details. PersonalSummarySerializer
 * turns the object into compressed UTF-16 XML under key 0 of a message dictionary and back. Only
 * the attribute strings appear in the XML, so renaming a C# field keeps the format, but changing
 * an attribute string does not.
 */
using AlvaRen.Common.Config;
using AlvaRen.Common.Serialization;

namespace AlvaRen.Common.Protocol
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "summary")]
    public class PersonalSummary
    {
        /// <summary>
        /// Not written to the XML, so a deserialized summary has ActorID 0 and the receiving side
        /// has to fill it in from context.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public int ActorID;

        [System.Xml.Serialization.XmlAttributeAttribute("dist")]
        public float TotalDistanceNumNauticalMiles;
    
        [System.Xml.Serialization.XmlAttributeAttribute("max_b_speed")]
        public float MaxBoatSpeedKnots;
    
        [System.Xml.Serialization.XmlAttributeAttribute("avg_b_speed")]
        public float AvgBoatSpeedKnots;
    
        [System.Xml.Serialization.XmlAttributeAttribute("max_w_speed")]
        public float MaxWindSpeedObservedKnots;
    
        [System.Xml.Serialization.XmlAttributeAttribute("min_w_speed")]
        public float MinWindSpeedObservedKnots;
    
        [System.Xml.Serialization.XmlAttributeAttribute("max_w_shift_l")]
        public float MaxWindShiftLeft;
    
        [System.Xml.Serialization.XmlAttributeAttribute("max_w_shift_r")]
        public float MaxWindShiftRight;
    
        [System.Xml.Serialization.XmlAttributeAttribute("upwind")]
        public float UpwindSailingPercentTime;
    
        [System.Xml.Serialization.XmlAttributeAttribute("downwind")]
        public float DownwindSailingPercentTime;
    
        [System.Xml.Serialization.XmlAttributeAttribute("reaching")]
        public float ReachingSailingPercentTime;
    
        [System.Xml.Serialization.XmlAttributeAttribute("tacks")]
        public int NumberOfTacks;
    
        [System.Xml.Serialization.XmlAttributeAttribute("gibes")]
        public int NumberOfGibes;
    
        [System.Xml.Serialization.XmlAttributeAttribute("time_before_start")]
        public float TimeAtStartingLineSeconds;
    
        [System.Xml.Serialization.XmlAttributeAttribute("penalties")]
        public int NumberOfPenalties;
    
        [System.Xml.Serialization.XmlAttributeAttribute("credits_earned")]
        public int CreditsEarned;

        [System.Xml.Serialization.XmlAttributeAttribute("challenge_points")]
        public float ChallengePoints;

        /// <summary>
        /// A null string is left out of the XML and comes back as null after deserializing.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("challenge_points_definition")]
        public string ChallengePointsDefinition;

        [System.Xml.Serialization.XmlAttributeAttribute("total_points")]
        public int TotalPoints;

        [System.Xml.Serialization.XmlAttributeAttribute("average_old")]
        public float AverageOld;

        [System.Xml.Serialization.XmlAttributeAttribute("average_new")]
        public float AverageNew;

        [System.Xml.Serialization.XmlAttributeAttribute("gold")]
        public int Gold;

        [System.Xml.Serialization.XmlAttributeAttribute("slot_can_id")]
        public string SlotCanId;

        [System.Xml.Serialization.XmlAttributeAttribute("slot_time")]
        public int SlotTime;

        [System.Xml.Serialization.XmlAttributeAttribute("elo")]
        public double Elo;

        [System.Xml.Serialization.XmlAttributeAttribute("nb_race")]
        public int NbRace;

        [System.Xml.Serialization.XmlAttributeAttribute("newXP_points")]
        public float NewXPPoints;

        [System.Xml.Serialization.XmlAttributeAttribute("newXP_level")]
        public int NewXPLevel;

        /// <summary>
        /// Defaults to -1, so a summary whose XML has no slot_id attribute still holds -1 after
        /// deserializing, because XmlSerializer only assigns attributes that are present.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("slot_id")]
        public int SlotId = -1;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances when
        /// reading.
        /// </summary>
        public PersonalSummary() { }
    }
}
