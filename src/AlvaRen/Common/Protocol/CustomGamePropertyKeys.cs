namespace AlvaRen.Common.Protocol
{
    public static class CustomGamePropertyKeys
    {


        public const int GlobalGroupIDValue = 0;

        /// <summary>
        /// 88 is the reserved group id for invisible players; GlobalGroupIDValue 0 is the shared
        /// group.
        /// </summary>
        public const int InvisibleGroupIDValue = 88;

        /// <summary>
        /// Key for challenge identification in the custom properties.
        /// </summary>
        public const string  ChallengeID = "C";
        
        /// <summary>
        /// Key for race state identification in the custom properties.
        /// </summary>
        public const string RaceStateID = "R";
        
        /// <summary>
        /// Key for group identification in the custom properties.
        /// </summary>
        public const string  GroupID = "G";


        /// <summary>
        /// Key for start time identification in the custom properties.
        /// </summary>    
        public const string  StartTimeID = "T";


        /// <summary>
        /// Serialized State of Rule tester boat one
        /// </summary>
        public const byte RuleTesterBoat1State = 150;

        /// <summary>
        /// Serialized State of Rule tester boat two
        /// </summary>
        public const byte RuleTesterBoat2State = 151;

        /// <summary>
        /// Serialized State of Rule tester race
        /// </summary>
        public const byte RuleTesterRaceState = 152;

        /// <summary>
        /// Serialized State of Rule tester boat three
        /// </summary>
        public const byte RuleTesterBoat3State = 153;

        /// <summary>
        /// Rule tester course identifier
        /// </summary>
        public const byte RuleTesterCourseID = 154;
    }

}
