/*
 * Performs one HTTP request to a service endpoint and turns the reply into a typed T. Callers add
 * query variables with AddVar and checksum-only values with AddKey, may set a body with
 * SetContent, then call Load, which builds CurrentURL and starts a WWW request. Update is polled
 * until the request is done. It then reads response headers into flags, undoes Base64, decryption
 * and gzip as flagged, and releases the request and parameters through Clear. Finally it passes
 * the text to _ProcessResponse, which deserializes JSON or XML into ServiceResponse and fires
 * SignalOnServiceResponse once.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class ServiceCaller<T> : IServiceCaller where T:ServiceResponseBase, new()
{
    public delegate void SignalOnServiceResponseHandler(T response);
    /// <summary>
    /// Subscribers receive the parsed response, or null on most failures. After one delivery every
    /// subscriber present at firing time is removed.
    /// </summary>
    public event SignalOnServiceResponseHandler SignalOnServiceResponse;

    /// <summary>
    /// Bit flags combined into CurrentResponseFlags by _GetContentTypeFlags. Values start at bit 1,
    /// so bit 0 is never used and NONE is simply zero.
    /// </summary>
    public enum ResponseTypes : byte {
        NONE            = 0,
        XML             = 1 <<  1,
        JSON            = 1 <<  2,
        TEXT            = 1 <<  3,
        ENCRYPTED       = 1 <<  4,
        COMPRESSED      = 1 <<  5
    }

    public T ServiceResponse {
        get; private set;
    }

    private WWW m_www;
    private string m_baseURL;
    private string m_serviceName;
    /// <summary>
    /// Query parameters by name. Each entry's Id records its insertion position so CurrentURL can
    /// emit the parameters in the order they were added.
    /// </summary>
    private Dictionary<string, ServiceProperties> m_vars;
    /// <summary>
    /// Values that feed only the checksum, concatenated in insertion order by Id. AddVar also
    /// registers its values here unless told not to.
    /// </summary>
    private Dictionary<string, ServiceProperties> m_keys;
    private string m_content;
    private string m_contentChecksumStr;
    private string m_contentType = "application/xml";
    private bool m_shouldLogErrors;
    private bool m_isLoaded;
    /// <summary>
    /// Set by Update from the response headers before parsing. _ProcessResponse reads it to choose
    /// between JSON and XML handling.
    /// </summary>
    public byte CurrentResponseFlags;

    public bool IsLoaded { get { return m_isLoaded; } }
    /// <summary>
    /// True from Load until Clear disposes the request, which Update does as soon as the request is
    /// done.
    /// </summary>
    public bool IsLoading { get { return m_www != null; } }
    /// <summary>
    /// Unix seconds captured at Load. ServiceManager measures its cache window from this value.
    /// </summary>
    public long LastCallTimeStampS { get; private set; }

    /// <summary>
    /// Builds base + "?service=name&amp;v1=x&amp;v2=y&amp;checksum=H", where H is the hash of all
    /// key values concatenated in Id order. For example, vars a=1 and b="x y", both in the
    /// checksum, give "&amp;a=1&amp;b=x%20y" and H hashes "1x y". Key values keep their raw spaces,
    /// so the hash input and the query text differ.
    /// </summary>
    public string CurrentURL {
        get {
            string varsStr = string.Empty;
            string keysStr = string.Empty;
            int count;
            int i;
            ServiceProperties sProperties;
            count = m_vars.Keys.Count;
            for(i=0; i<count; i++) {
                sProperties = _GetPropertiesByIndex(m_vars, i);
                if(sProperties == null) {
                    continue;
                }
                // Writes the %20 form back into the stored entry, so the replacement persists, and
                // spaces are gone before Regex.Escape runs.
                sProperties.Value = sProperties.Value.Replace(" ", "%20");
                // Regex.Escape adds backslashes before metacharacters, and the pattern then strips
                // them all, plus one leading and one trailing double quote. For example, "a.b"
                // becomes "a\.b" and then "a.b" again, while a newline character escapes to "\n"
                // and is removed entirely.
                varsStr += "&" + sProperties.Name + "=" + System.Text.RegularExpressions.Regex.Replace( System.Text.RegularExpressions.Regex.Escape(sProperties.Value), "^\"|\"$|\\\\n?", System.String.Empty );
            }
            count = m_keys.Keys.Count;
            for(i=0; i<count; i++) {
                sProperties = _GetPropertiesByIndex(m_keys, i);
                if(sProperties == null) {
                    continue;
                }
                keysStr += sProperties.Value;
            }
            string str = "?service=" + m_serviceName;
            str += varsStr;
            // The content checksum counts only when a body is set as well, and it is appended
            // after every key value.
            if(m_content != null && m_contentChecksumStr != null) {
                keysStr += m_contentChecksumStr;
            }
            if(keysStr.Length > 0) {
                // With no keys and no content checksum, the checksum parameter is left out
                // entirely.
                str += "&checksum=" + SHA1.Hash(keysStr, true);
            }
            return m_baseURL + str;
        }
    }

    public ServiceCaller(string baseURL, string serviceName, bool shouldLogErrors=false) {
        m_serviceName = serviceName;
        m_baseURL = baseURL;
        m_shouldLogErrors = shouldLogErrors;
        m_vars = new Dictionary<string, ServiceProperties>();
        m_keys = new Dictionary<string, ServiceProperties>();
    }

    /// <summary>
    /// Null names or values are ignored. Re-adding a name keeps its original position and
    /// overwrites the value. Strings are stored as is, or URL-escaped when shouldEscape is true,
    /// and other objects go through ToString. Unless shouldIncludeInChecksum is false, the
    /// unescaped value is also registered as a key under the same name.
    /// </summary>
    public void AddVar(string name, object value, bool shouldIncludeInChecksum=true, bool shouldEscape=false) {
        if(name == null || value == null) {
            return;
        }
        ServiceProperties p = (m_vars.ContainsKey(name)) ? m_vars[name] : null;
        if(p != null) {
            p.Name = name;
            string valueStr = value as string;
            p.Value = (valueStr != null) ? (shouldEscape ? WWW.EscapeURL(valueStr) : valueStr) : value.ToString();
        } else {
            // A new Id equals the current entry count, so Ids run 0, 1, 2 without gaps. That is
            // what lets _GetPropertiesByIndex find every entry by position.
            int id = m_vars.Keys.Count;
            string valueStr = value as string;
            m_vars[name] = new ServiceProperties(name, id, (valueStr != null) ? (shouldEscape ? WWW.EscapeURL(valueStr) : valueStr) : value.ToString());
        }
        if(shouldIncludeInChecksum) {
            AddKey(name, value);
        }
    }

    /// <summary>
    /// Uses the same insert-or-overwrite rule as AddVar and stores value.ToString() without
    /// escaping. Keys affect only the checksum, never the query string.
    /// </summary>
    public void AddKey(string name, object value) {
        if(name == null || value == null) {
            return;
        }
        ServiceProperties p = (m_keys.ContainsKey(name)) ? m_keys[name] : null;
        if(p != null) {
            p.Name = name;
            p.Value = value.ToString();
        } else {
            int id = m_keys.Keys.Count;
            m_keys[name] = new ServiceProperties(name, id, value.ToString());
        }
    }

    /// <summary>
    /// A null content makes Load issue a GET and makes CurrentURL ignore the content checksum.
    /// contentType resets to application/xml unless it is passed again.
    /// </summary>
    public void SetContent(string content, string contentChecksumStr = null, string contentType = "application/xml") {
        m_content = content;
        m_contentChecksumStr = contentChecksumStr;
        m_contentType = contentType;
    }

    /// <summary>
    /// Does nothing while a request is in flight. With content it posts the UTF-8 bytes along with
    /// the headers below; otherwise it issues a GET. The timestamp is taken before the URL is
    /// built.
    /// </summary>
    public void Load() {
        if(m_www != null) {
            return;
        }
        LastCallTimeStampS = TimeUtils.UnixTimeStampNowByTicks;
        string urlStr = CurrentURL;
        if(m_content != null) {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = m_contentType;
            headers["Access-Control-Allow-Credentials"] = "true";
            headers["Access-Control-Allow-Headers"] = "Accept, X-Access-Token, X-Application-Name, X-Request-Sent-Time";
            headers["Access-Control-Allow-Methods"] = "GET, POST";
            headers["Access-Control-Allow-Origin"] = "*";
            byte[] postData = new System.Text.UTF8Encoding().GetBytes(m_content);
            m_www = new WWW(urlStr, postData, headers);
        } else {
            m_www = new WWW(urlStr);
        }
    }

    /// <summary>
    /// Returns early until the request finishes. After one full pass m_isLoaded stays true, so
    /// later calls do nothing.
    /// </summary>
    public void Update() {
        if(m_isLoaded || m_www == null || !m_www.isDone) {
            return;
        }
        if(m_shouldLogErrors && m_www.error != null && m_www.error.Length > 0) {
            Debug.LogError("error loading url " + m_www.url + " : " + m_www.error);
        }
        // Must run before Clear disposes the request, because the flags come from its response
        // headers.
        CurrentResponseFlags = _GetContentTypeFlags(m_www.responseHeaders);
        bool encryptionNeeded = (CurrentResponseFlags & (byte)ResponseTypes.ENCRYPTED) != 0;
        bool compressionNeeded = (CurrentResponseFlags & (byte)ResponseTypes.COMPRESSED) != 0;
        byte[] bytes = null;
        string response = m_www.text;
        try {
            if(!string.IsNullOrEmpty(response)) {
                // Bodies without these flags are used as plain text; only flagged bodies are
                // decoded from Base64.
                if(encryptionNeeded || compressionNeeded) {
                    bytes = Convert.FromBase64String(response);
                    if(encryptionNeeded) {
                        // When both flags are set, the bytes are decrypted first and then
                        // decompressed.
                        if(compressionNeeded) {
                            bytes = Constants.DecryptResponseToByteArray(bytes, Constants.IMG_STR(3), Constants.IMG_STR(4));
                            response = Constants.DecompressResponseToString(bytes);
                        } else {
                            response = _DecryptResponseToString(bytes, Constants.IMG_STR(3), Constants.IMG_STR(4));
                        }
                    } else {
                        response = Constants.DecompressResponseToString(bytes);
                    }
                }
            }
        } catch {
            // Any failure in Base64 decoding, decryption or decompression turns the response into
            // null, which _ProcessResponse reports as no response.
            response = null;
        }
        // Clearing before processing means the request and parameters are already gone when
        // callbacks run. CurrentURL at that point holds only the base URL and the service name.
        Clear();
        _ProcessResponse(response);
        // Set after the callbacks have fired, so a handler still sees IsLoaded as false.
        m_isLoaded = true;
    }

    /// <summary>
    /// Disposes and drops the request, which also makes IsLoading false, and empties vars and keys.
    /// ServiceResponse, the content and m_isLoaded are kept.
    /// </summary>
    public void Clear() {
        if(m_www != null) {
            m_www.Dispose();
            m_www = null;
        }
        m_vars.Clear();
        m_keys.Clear();
    }

    /// <summary>
    /// Scans the whole dictionary for the entry with the given Id and returns null when none
    /// matches, which CurrentURL skips. Building a URL therefore costs a scan per parameter.
    /// </summary>
    private ServiceProperties _GetPropertiesByIndex(Dictionary<string, ServiceProperties> dict, int index) {
        foreach(KeyValuePair<string, ServiceProperties> s in dict) {
            ServiceProperties p = s.Value;
            if(p != null && p.Id == index) {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Null or empty text, an unknown content type, and XML or text parse errors all leave
    /// ServiceResponse null. A JSON exception instead leaves ServiceResponse at its previous value.
    /// </summary>
    private void _ProcessResponse(string response) {
        if(response != null && response.Length > 0) {
            // At most one of these flags is set, because _GetContentTypeFlags picks a single
            // content type.
            bool isJson = (CurrentResponseFlags & (byte)ResponseTypes.JSON) != 0;
            bool isXml = (CurrentResponseFlags & (byte)ResponseTypes.XML) != 0;
            bool isTxt = (CurrentResponseFlags & (byte)ResponseTypes.TEXT) != 0;
            if(isJson) {
                try {
                    ServiceResponse = JsonUtility.FromJson<T>(response);
                } catch(Exception e) {
                    if(m_shouldLogErrors) {
                        Debug.LogError("Exception on JSON object deserialization: " + e.Message);
                    }
                }
            } else if(isTxt || isXml) {
                try {
                    if(isTxt) {
                        string responseUnescaped = System.Uri.UnescapeDataString(response);
                        // A text/plain body that starts with "result=" after URL-decoding is
                        // treated as form pairs. Its plus signs become spaces, and it is rewritten
                        // into XML. Any other text is parsed as XML directly.
                        if(responseUnescaped != null && responseUnescaped.IndexOf("result=") == 0) {
                            response = _ConvertResponseToXmlText(responseUnescaped.Replace("+", " "));
                        }
                    }
                    using(System.IO.StringReader textReader = new System.IO.StringReader(response)) {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.ProhibitDtd = false;
                        settings.XmlResolver = null;
                        settings.ValidationType = ValidationType.None;
                        using(XmlReader reader = XmlReader.Create(textReader, settings)) {
                            // The root element must match what XmlSerializer expects for T, which
                            // by default is the class name. Otherwise Deserialize throws and the
                            // catch sets ServiceResponse to null.
                            XmlSerializer deserializer = new XmlSerializer(typeof(T));
                            ServiceResponse = deserializer.Deserialize(reader) as T;
                        }
                    }
                } catch(Exception e) {
                    if(m_shouldLogErrors) {
                        if(e != null && e.Message != null && e.Message.Length > 0) {
                            Debug.Log("Error on response deserialization : " + e.Message);
                        } else {
                            Debug.Log("Error on response deserialization");
                        }
                    }
                    ServiceResponse = null;
                }
            } else {
                if(m_shouldLogErrors) {
                    Debug.LogError("No proper response content type found");
                }
                ServiceResponse = null;
            }
        } else {
            if(m_shouldLogErrors) {
                Debug.LogError("No proper response found");
            }
            ServiceResponse = null;
        }
        if(SignalOnServiceResponse != null) {
            // The list is captured before firing, so only handlers attached at that moment are
            // detached. A handler added during a callback stays attached.
            Delegate[] callbackList = SignalOnServiceResponse.GetInvocationList();
            SignalOnServiceResponse(ServiceResponse);
            foreach (Delegate callback in callbackList) {
                SignalOnServiceResponse -= (SignalOnServiceResponseHandler) callback;
            }
        }
    }

    /// <summary>
    /// Recursively splits the text at the first '&amp;', emits &lt;key&gt;value&lt;/key&gt; for the
    /// head and recurses on the rest. For example, "result=ok&amp;a=1&amp;b=2&amp;" gives
    /// "&lt;result&gt;\n\t&lt;a&gt;1&lt;/a&gt;\n\t&lt;b&gt;2&lt;/b&gt;\n&lt;/result&gt;", and the
    /// result value itself is dropped. Only pairs followed by '&amp;' are emitted, because a
    /// segment without one returns empty.
    /// </summary>
    private string _ConvertResponseToXmlText(string txt, bool isBeginning = true) {
        if(txt == null || txt.Length == 0) {
            return string.Empty;
        }
        int firstIndex = txt.IndexOf("&");
        if(firstIndex < 0) {
            return string.Empty;
        }
        string head = txt.Substring(0, firstIndex);
        string end = txt.Substring(firstIndex+1);
        firstIndex = head.IndexOf("=");
        // A head with no '=', or with '=' first, becomes the key in full, with an empty value.
        string key = (firstIndex > 0) ? head.Substring(0, firstIndex) : head;
        string value = (firstIndex > 0) ? head.Substring(firstIndex+1) : string.Empty;
        end = _ConvertResponseToXmlText(end, false);
        if(key == "result" && isBeginning) {
            return "<result>\n\t" + end + "\n</result>";
        }
        return "<" + key + ">" + value + "</" + key + ">" + (end.Length > 0 ? "\n\t" + end : string.Empty);
    }

    /// <summary>
    /// Returns null when decryption yields no bytes, which then counts as no response.
    /// </summary>
    private string _DecryptResponseToString(byte[] cipherBytes, string keyStr, string IVStr) {
        byte[] textBytes = Constants.DecryptResponseToByteArray(cipherBytes, keyStr, IVStr);
        if(textBytes == null || textBytes.Length == 0) {
            return null;
        }
        return System.Text.Encoding.UTF8.GetString(textBytes);
    }

    /// <summary>
    /// Looks up each header under its upper-case spelling first and then its lower-case one. The
    /// three headers set independent bits.
    /// </summary>
    private byte _GetContentTypeFlags(Dictionary<string, string> headers) {
        byte flags = 0;
        string contentStr;
        string responseTypesKey = "X-COMPRESSION-TYPE";
        string responseTypesKeyLower = responseTypesKey.ToLower();
        if(headers.TryGetValue(responseTypesKey, out contentStr) || headers.TryGetValue(responseTypesKeyLower, out contentStr) ) {
            // This is a substring test, so any value that contains "gzip" sets the compressed bit.
            if(contentStr.Contains("gzip")) {
                flags |= (byte)ResponseTypes.COMPRESSED;
            }
        }
        responseTypesKey = "X-ENCRYPTION";
        responseTypesKeyLower = responseTypesKey.ToLower();
        if(headers.TryGetValue(responseTypesKey, out contentStr) || headers.TryGetValue(responseTypesKeyLower, out contentStr) ) {
            if(contentStr.Contains("encryption1")) {
                flags |= (byte)ResponseTypes.ENCRYPTED;
            }
        }
        responseTypesKey = "CONTENT-TYPE";
        responseTypesKeyLower = responseTypesKey.ToLower();
        if(headers.TryGetValue(responseTypesKey, out contentStr) || headers.TryGetValue(responseTypesKeyLower, out contentStr) ) {
            // Tested in the order JSON, XML, text, so a value that mentions both application/json
            // and application/xml counts as JSON only.
            if(contentStr.Contains("application/json")) {
                flags |= (byte)ResponseTypes.JSON;
            } else if(contentStr.Contains("application/xml")) {
                flags |= (byte)ResponseTypes.XML;
            } else if(contentStr.Contains("text/plain")) {
                flags |= (byte)ResponseTypes.TEXT;
            }
        }
        return flags;
    }
}
