/*
 * Root object for XmlSerializer: each challenge child of the challenges element is deserialized
 * into a ChallengeConfig, in document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Services.GameSparks;

namespace AlvaRen.Common.Config
{
    public sealed class ChallengesConfig
    {
        [XmlArray("challenges")]
        [XmlArrayItem("challenge", typeof(ChallengeConfig))]
        public List<ChallengeConfig> Challenges;
    }
}
