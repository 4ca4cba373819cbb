/*
 * Describes one challenge from a challenge-list payload. FromJsonDict reads the scalar fields and
 * type flags directly and hands each sub-object to the FromJsonDict of its
 * ResponseGetListChallenges or AmbiancePreset part, passing null when the key is missing or not a
 * dictionary. A null dictionary leads to FromDefault, which resets the id, every sub-part and the
 * flags. Because Challenge is a struct, callers must keep the returned value or call these methods
 * on the variable itself. IsValid only checks that the parsed _id is positive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    [Serializable]
    public struct Challenge
    {
        public int _id;
        public string title;
        public string type;
        public int talririxLevel;
        public ResponseGetListChallenges.Config config;
        public ResponseGetListChallenges.Date date;
        public ResponseGetListChallenges.Boat boat;
        public ResponseGetListChallenges.Course course;
        public ResponseGetListChallenges.Wind wind;
        public ResponseGetListChallenges.Matchmaking matchmaking;
        public ResponseGetListChallenges.Pricing pricing;
        public ResponseGetListChallenges.Description description;
        public ResponseGetListChallenges.Ranking ranking;
        public ResponseGetListChallenges.Location location;
        public AmbiancePreset ambiance;
        public bool IsCompetition;
        /// <summary>
        /// isArena comes from the organizers list, not from type; the other flags follow type or
        /// playOff.
        /// </summary>
        public bool isTALRIRIX, isMatch, isArena, isTraining, isPlayOff;
        public int nbPlayers;
        public int nextRacePrice;
        public bool ticketBought;

        public string[] mastersId;

        public int timeIdx;

        public bool IsValid { get { return _id > 0; } }


        public Challenge FromDefault()
        {
            // FromDefault leaves title, type, talririxLevel, mastersId and timeIdx unchanged.
            _id = 0;
            config.FromJsonDict(null);
            date.FromJsonDict(null);
            boat.FromJsonDict(null);
            course.FromJsonDict(null);
            wind.FromJsonDict(null);
            matchmaking.FromJsonDict(null);
            pricing.FromJsonDict(null);
            description.FromJsonDict(null);
            ranking.FromJsonDict(null);
            location.FromJsonDict(null);
            ambiance.FromJsonDict(null);

            IsCompetition = false;

            isTALRIRIX = isMatch = isTraining = isArena = isPlayOff =  false;
            nbPlayers = 0;
            // -1 marks that no next race price was supplied, the same fallback FromJsonDict uses.
            nextRacePrice = -1;
            ticketBought = false;
            return this;
        }

        public Challenge FromJsonDict(Dictionary<string, object> dict)
        {
            if (dict == null) return FromDefault();

            object obj;
            title = dict.TryGetValue("title", out obj) && obj != null ? obj.ToString() : null;
            type = dict.TryGetValue("type", out obj) && obj != null ? obj.ToString() : null;
            // Type matching is exact and case-sensitive, so any other type string leaves all three
            // flags false.
            isTALRIRIX = !string.IsNullOrEmpty(type) && type == "talririx";
            isMatch = !string.IsNullOrEmpty(type) && type == "match";
            isTraining = !string.IsNullOrEmpty(type) && type == "training";

            // bool.TryParse accepts true or false in any letter case, so a boolean whose ToString
            // gives True parses; anything else leaves isPlayOff false.
            if (!dict.TryGetValue("playOff", out obj) || obj == null || !bool.TryParse(obj.ToString(), out isPlayOff)) isPlayOff = false;

            // A missing or non-integer _id becomes 0, which makes IsValid false.
            if (!dict.TryGetValue("_id", out obj) || obj == null || !int.TryParse(obj.ToString(), out _id)) _id = 0;
            if (!dict.TryGetValue("talririxLevel", out obj) || obj == null || !int.TryParse(obj.ToString(), out talririxLevel)) talririxLevel = 0;
            if (!dict.TryGetValue("nbPlayers", out obj) || obj == null || !int.TryParse( obj.ToString(), out nbPlayers)) nbPlayers = 0;

            // An absent or unparsable price falls back to -1, matching FromDefault.
            if (!dict.TryGetValue("nextRacePrice", out obj) || obj == null || !int.TryParse(obj.ToString(), out nextRacePrice)) nextRacePrice = -1;

            if (!dict.TryGetValue("ticketBought", out obj) || obj == null || !bool.TryParse(obj.ToString(), out ticketBought)) ticketBought = false;

            // The as cast turns a value of any other shape into null, so that sub-part gets the
            // same null input it receives from FromDefault.
            config.FromJsonDict(dict.TryGetValue("config", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            date.FromJsonDict(dict.TryGetValue("date", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            boat.FromJsonDict(dict.TryGetValue("boat", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            course.FromJsonDict(dict.TryGetValue("course", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            wind.FromJsonDict(dict.TryGetValue("wind", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            matchmaking.FromJsonDict(dict.TryGetValue("matchmaking", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            pricing.FromJsonDict(dict.TryGetValue("pricing", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            description.FromJsonDict(dict.TryGetValue("description", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            ranking.FromJsonDict(dict.TryGetValue("ranking", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            location.FromJsonDict(dict.TryGetValue("location", out obj) && obj != null ? obj as Dictionary<string, object> : null);
            ambiance.FromJsonDict(dict.TryGetValue("ambiance", out obj) && obj != null ? obj as Dictionary<string, object> : null);

            mastersId = null;
            // Each organizer entry is stored as its ToString text. An empty list gives an empty
            // array, and isArena is then false.
            if (dict.TryGetValue("organizers", out obj) && obj != null && obj is List<object>)
            {
                List<object> orgList = obj as List<object>;
                mastersId = new string[orgList.Count];
                int i = -1;
                while (++i < orgList.Count)
                {
                    mastersId[i] = orgList[i].ToString();
                }
            }

            isArena = (mastersId != null && mastersId.Length > 0);
            // IsCompetition is only ever raised here, and it comes from the player's current
            // matchmaking info rather than the payload. When that info is not a competition, the
            // field keeps its earlier value.
            if (PlayerManager.Instance != null && PlayerManager.Instance.CurrentMatchMakingInfos.IsCompetition) IsCompetition = true;

            obj = null;
            return this;
        }

        public override string ToString()
        {
            // Debug dump with one field per line; the type flags, IsCompetition, mastersId and
            // timeIdx are not included.
            return "{\n\t_id : " + _id + "\n\ttitle : " + title + "\n\ttype : " + type + "\n\ttalririxLevel : " + talririxLevel + "\n\tconfig : " + config + "\n\tdate : " + date + "\n\tboat : " + boat + "\n\tcourse : " + course + "\n\twind : " + wind + "\n\tmatchmaking : " + matchmaking + "\n\tpricing : " + pricing + "\n\tdescription : " + description + "\n\tranking : " + ranking + "\n\tnbPlayers : " + nbPlayers + "\n\tnextRacePrice : " + nextRacePrice + "\n\tticketBought : " + ticketBought + "\n\tlocation : " + location + "\n\tambiance : " + ambiance + "\n}";
        }
    }
}
