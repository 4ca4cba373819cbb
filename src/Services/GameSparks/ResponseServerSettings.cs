/*
 * Wraps a server-settings reply from the GameSparks backend and turns it into a
 * SerializableServerSettings instance. Replies arrive either as a typed event response or as
 * GSData whose JSON text is parsed with MiniJSON, and both paths end in FromJsonDict. That method
 * can check the response code, unwraps a nested "serverSettings" object if one exists, parses it,
 * and marks the response valid; a null GSData gives default settings instead.
 */
using System.Collections.Generic;
using GameSparks.Core;
using MiniJSON;
using Services;

namespace Services.GameSparks
{
    [System.Serializable]
    public class ResponseServerSettings : ResponseBase<ResponseServerSettings>
    {
        public SerializableServerSettings serverSettings;

        public ResponseServerSettings() : base("scriptData", true)
        {
        }

        /// <summary>
        /// Builds from an event response without the response-code check on the parsed dictionary.
        /// </summary>
        public static ResponseServerSettings MakeFromEventResponse(GSTypedResponse eventResponse)
        {
            return new ResponseServerSettings().FromEventResponse(eventResponse, false);
        }

        public static ResponseServerSettings MakeFromGSData(GSData gsData)
        {
            return new ResponseServerSettings().FromGSData(gsData);
        }

        public ResponseServerSettings FromEventResponse(GSTypedResponse eventResponse, bool shouldCheckRC)
        {
            if (!CheckResponse(eventResponse))
            {
                return this;
            }
            // The root is taken from the response by the base class and cast to a dictionary; a
            // failed cast gives null, which FromJsonDict then handles.
            return FromJsonDict(_GetRootFromEventResponse(eventResponse) as Dictionary<string, object>, shouldCheckRC);
        }


        public override ResponseServerSettings FromEventResponse(GSTypedResponse eventResponse)
        {
            // The base-class entry point always runs the response-code check.
            return FromEventResponse(eventResponse, true);
        }

        public ResponseServerSettings FromGSData(GSData gsData)
        {
            if (gsData == null)
            {
                return FromDefault();
            }

            // The JSON text is parsed again into a dictionary tree; a non-object root gives null
            // here.
            var gsJson = Json.Deserialize(gsData.JSON) as Dictionary<string, object>;
            return FromJsonDict(gsJson, false);
        }

        public override ResponseServerSettings FromDefault()
        {
            serverSettings = new SerializableServerSettings();
            serverSettings = serverSettings.FromDefault();
            return this;
        }

        public ResponseServerSettings FromJsonDict(Dictionary<string, object> dictRoot, bool shouldCheckRC)
        {
            // With the check on, CheckRC decides whether to go on; with it off, only a null
            // dictionary stops parsing. Either way an early return leaves serverSettings and
            // IsValid unchanged.
            if (shouldCheckRC)
            {
                if (!CheckRC(dictRoot))
                {
                    return this;
                }
            }
            else if (dictRoot == null)
            {
                return this;
            }

            // Accepts both a wrapper object holding "serverSettings" and the settings object
            // itself at the root.
            if (dictRoot.ContainsKey("serverSettings") && dictRoot["serverSettings"] is Dictionary<string, object>)
            {
                dictRoot = dictRoot["serverSettings"] as Dictionary<string, object>;
            }

            serverSettings = new SerializableServerSettings();
            serverSettings = serverSettings.FromJsonDict(dictRoot);

            // Set only once parsing has finished; the FromDefault path never sets it.
            IsValid = true;

            return this;
        }

        public override ResponseServerSettings FromJsonDict(Dictionary<string, object> dictRoot)
        {
            return FromJsonDict(dictRoot, true);
        }

        public override string ToString()
        {
            // Prints "null" when neither FromDefault nor a successful FromJsonDict has filled
            // serverSettings.
            return serverSettings == null ? "null" : serverSettings.ToString();
        }
    }
}
