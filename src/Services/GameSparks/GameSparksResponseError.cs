/*
 * Turns GameSparks event responses or raw JSON into typed results through ResponseBase<T>, with a
 * few response types built on it. CheckResponse first catches transport errors, stored in
 * GSErrors. The node named by m_JSONDictRoot is then taken from the JSON and dispatched to
 * FromJsonDict or FromJsonList by its type. Subclasses override these and call CheckRC, which
 * treats any "rc" other than "ok" as an error stored in RCError. IsValid stays false until a parse
 * step succeeds, and HasError and ErrorMessage report both error kinds, showing GS errors first.
 */
using System.Collections.Generic;



namespace Services.GameSparks
{
    #region Class definition <ResponseAdminLogForUser>
    [System.Serializable]
    public class ResponseAdminLogForUser : ResponseBase<ResponseAdminLogForUser>
    {
        public ResponseAdminLogForUser() : base("scriptData", true)
        {

        }
        /// <summary>
        /// Ignores the response's content: it only clears the RC error flag and marks the result
        /// valid.
        /// </summary>
        public override ResponseAdminLogForUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            RCError.HasError = false;
            IsValid = true;
            return this;
        }
    }
    #endregion

    #region Class definition <ResponseAuthenticateUser>
    [System.Serializable]
    public class ResponseAuthenticateUser : ResponseBase<ResponseAuthenticateUser>
    {
        public enum ResultStatus
        {
            SignedIn,
            Authenticate,
            SwitchToNickname
        }

        public ResultStatus result;

        

        public ResponseAuthenticateUser() : base("scriptData", true)
        {

        }

        public override ResponseAuthenticateUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            return FromEventResponse(eventResponse, true);
        }

        /// <summary>
        /// Reads "result" as a ResultStatus name, and Enum.Parse here is case-sensitive. A missing
        /// key leaves resObj null, which throws inside the try just as an unknown name does, so
        /// both end with IsValid false. A failed RC check returns early with IsValid unchanged.
        /// </summary>
        ResponseAuthenticateUser FromJsonDict(Dictionary<string, object> dictionary, bool shouldCheckRC)
        {
            if (shouldCheckRC && !CheckRC(dictionary))
                return FromDefault();
            try
            {
                object resObj;
                dictionary.TryGetValue("result", out resObj);
                result = (ResultStatus)System.Enum.Parse(typeof(ResultStatus), resObj.ToString());
                IsValid = true;
            }
            catch
            {
                IsValid = false;
            }
            
            return this;
        }
        
        public ResponseAuthenticateUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse, bool shouldCheckRC)
        {
            if (!CheckResponse(eventResponse)) { return this; }

            // A root that isn't a JSON object arrives as null; with the RC check on, that reads as
            // rc "ko" and fails.
            return FromJsonDict(_GetRootFromEventResponse(eventResponse) as Dictionary<string, object>, shouldCheckRC);
        }
    }
    #endregion

    #region Class definition <ResponseAuthenticateUserBasic>
    [System.Serializable]
    public class ResponseAuthenticateUserBasic : ResponseBase<ResponseAuthenticateUserBasic>
    {
        public global::GameSparks.Api.Responses.AuthenticationResponse authResponse;

        public ResponseAuthenticateUserBasic() : base("scriptData", true)
        {

        }

        /// <summary>
        /// No RC check is made: any response without GS errors is valid, and its full base data is
        /// wrapped as an AuthenticationResponse.
        /// </summary>
        public override ResponseAuthenticateUserBasic FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            RCError.HasError = false;

            if (!CheckResponse(eventResponse)) { return this; }

            IsValid = true;

            authResponse = new global::GameSparks.Api.Responses.AuthenticationResponse(eventResponse.BaseData);
            return this;
        }
    }
    #endregion

    #region Class definition <PropertyID>
    [System.Serializable]
    public struct PropertyID
    {
        public string oid;

        public override string ToString()
        {
            // Doubled braces are literal, so an oid of "abc" prints as { oid : abc }.
            return System.String.Format("{{ oid : {0} }}", oid);
        }
    }
    #endregion

    #region Class definition <ResponseBase>
    ///
    /// Base class for responses
    /// 
    [System.Serializable]
    public class ResponseBase<T> where T : class
    {
        public GameSparksResponseError RCError;
        public global::GameSparks.Core.GSData GSErrors;

        public bool IsValid = false;

        /// <summary>
        /// Key of the node taken from the top-level JSON object; null or empty means the whole
        /// object is used.
        /// </summary>
        protected string m_JSONDictRoot = "scriptData";

        /// <summary>
        /// When false, CheckRC only checks for non-null input and ignores "rc".
        /// </summary>
        protected bool m_shouldCheckRCErrors = true;

        /// <summary>
        /// The base constructor
        /// </summary>
        /// <param name="JSONDictRoot">When a json response is parsed (via FromJson), if not empty and not null, m_JSONDictRoot is the key to the parent json node. This is by default equal to "scriptData".</param>
        public ResponseBase(string JSONDictRoot = "scriptData", bool shouldCheckRCErrors = true)
        {
            m_JSONDictRoot = JSONDictRoot;
            m_shouldCheckRCErrors = true;
            RCError.HasError = false;
        }

        public bool HasRCError
        {
            get { return (RCError.HasError); }
        }
        public bool HasGSErrors
        {
            get { return (GSErrors != null); }
        }
        public bool HasError
        {
            get { return HasRCError || HasGSErrors; }
        }

        /// <summary>
        /// Both setters return the base type, not T, so chained calls need a cast to reach subclass
        /// members.
        /// </summary>
        public ResponseBase<T> WithJSONDictRoot(string JSONDictRoot)
        {
            m_JSONDictRoot = JSONDictRoot;
            return this;
        }

        public ResponseBase<T> WithRCErrorsCheck(bool shouldCheckRCErrors)
        {
            m_shouldCheckRCErrors = shouldCheckRCErrors;
            return this;
        }
        /// <summary>
        /// GS errors take precedence over RC errors, and the result is an empty string when neither
        /// exists.
        /// </summary>
        public string ErrorMessage
        {
            get {
                string res = string.Empty;
                if (HasGSErrors)
                {
                    res = "[GS] " + GSErrors.JSON;
                }
                else if (HasRCError)
                {
                    res = "[RC] " + RCError.Message;
                }
                return res;
            }
        }
        

        /// <summary>
        /// this as T is null if the instance isn't a T. The shown subclasses each pass their own
        /// type as T, so this returns the instance.
        /// </summary>
        public virtual T FromDefault()
        {
            return this as T;
        }

        /// <summary>
        /// The RC state is reset to NONE/OK first, so an earlier RC outcome doesn't carry into this
        /// parse.
        /// </summary>
        public virtual T FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            RCError.MainType = GameSparksResponseError.TypeMain.NONE;
            RCError.Type = GameSparksResponseError.TypeSub.OK;

            if (!CheckResponse(eventResponse)) { return FromDefault(); }

            object root = _GetRootFromEventResponse(eventResponse);
            if (root is Dictionary<string, object>)
                return FromJsonDict(root as Dictionary<string, object>);
            else if (root is List<object>)
                return FromJsonList(root as List<object>);
            return FromDefault();
        }

        // JsonStr
        public virtual T FromJSonString(string jsonStr)
        {
            object root = _GetRootFromJSONString(jsonStr);
            if (root is Dictionary<string, object>)
                return FromJsonDict(root as Dictionary<string, object>);
            else if (root is List<object>)
                return FromJsonList(root as List<object>);
            return FromDefault();
        }

        /// <summary>
        /// IsValid is set only when the RC check passes, but the instance is returned either way.
        /// </summary>
        public virtual T FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (CheckRC(dictRoot))
                IsValid = true;
            return FromDefault();
        }

        /// <summary>
        /// Lists skip the RC check and are always marked valid.
        /// </summary>
        public virtual T FromJsonList(List<object> listRoot)
        {
            IsValid = true;
            return FromDefault();
        }

        /// <summary>
        /// A null response and one with errors both return false, but only the latter records and
        /// logs GSErrors.
        /// </summary>
        public virtual bool CheckResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            bool hasErrors = false;
            if (eventResponse == null || (hasErrors = eventResponse.HasErrors))
            {
                if (hasErrors)
                {
                    GSErrors = eventResponse.Errors;
                    UnityEngine.Debug.LogError("[" + typeof(T).ToString() + " GS Error]\n" + GSErrors.JSON);
                }
                else
                {
                    GSErrors = null;
                }
                return false;
            }
            GSErrors = null;
            return true;
        }

        public virtual bool CheckRC(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (eventResponse == null)
            {
                RCError.MainType = GameSparksResponseError.TypeMain.RC;
                RCError.Type = GameSparksResponseError.TypeSub.KO;
                return false;
            }

            if (!m_shouldCheckRCErrors)
            {
                RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                RCError.Type = GameSparksResponseError.TypeSub.OK;
                return true;
            }

            global::GameSparks.Core.GSData scriptData = eventResponse.ScriptData;
            return _CheckRC(scriptData.GetString("rc"), scriptData.GetString("msg"));
        }

        /// <summary>
        /// With the check on, {"rc":"ok"} passes, while {"msg":"x"} is treated as rc "ko" and fails
        /// with message x.
        /// </summary>
        public virtual bool CheckRC(Dictionary<string, object> dictRoot)
        {
            if (!m_shouldCheckRCErrors)
            {
                if (dictRoot == null)
                {
                    RCError.MainType = GameSparksResponseError.TypeMain.RC;
                    RCError.Type = GameSparksResponseError.TypeSub.KO;
                    return false;
                }
                else
                {
                    RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                    RCError.Type = GameSparksResponseError.TypeSub.OK;
                    return true;
                }
            }

            return _CheckRC(
                    (dictRoot == null || !dictRoot.ContainsKey("rc") || dictRoot["rc"] == null) ? "ko" : dictRoot["rc"].ToString(),
                    (dictRoot != null && dictRoot.ContainsKey("msg") && dictRoot["msg"] != null) ? dictRoot["msg"].ToString() : null
                );
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "OK" counts as an error. On failure,
        /// RCError is replaced by a new error holding rc and msg and logged in red rich text.
        /// </summary>
        protected virtual bool _CheckRC(string rc, string msg)
        {
            if (rc != "ok")
            {
                RCError = new GameSparksResponseError(GameSparksResponseError.TypeMain.RC, rc, msg);
                UnityEngine.Debug.LogError("<color=#ff0000ff>[" + typeof(T).ToString() + " RC Error]\n" + rc + (msg != null ? " : " + msg : string.Empty) + "</color>");
                return false;

            }
            else
            {
                RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                RCError.Type = GameSparksResponseError.TypeSub.OK;
            }
            return true;
        }

        protected object _GetRootFromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return null;
            return _GetRootFromJSONString(eventResponse.JSONString);
        }

        /// <summary>
        /// JSON whose top level isn't an object yields null. With root "scriptData",
        /// {"scriptData":{"rc":"ok"}} returns the inner object, and a missing key returns null.
        /// </summary>
        protected object _GetRootFromJSONString(string jsonStr)
        {
            Dictionary<string, object> topLevelDict = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;
            if (string.IsNullOrEmpty(m_JSONDictRoot))
            {
                return topLevelDict;
            }
            if (topLevelDict == null || !topLevelDict.ContainsKey(m_JSONDictRoot))
                return null;
            return topLevelDict[m_JSONDictRoot];
        }
    }
    #endregion
}
