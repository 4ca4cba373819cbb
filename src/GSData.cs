/*
 * Wraps GameSparks response codes and event data in small value types. GameSparksResponseError
 * takes a result code, either as an enum or as a string matched against the TypeSub names, and
 * exposes it as an error flag and a localized message from the TranslationManager singleton.
 * GameSparksAttribute holds one key/value pair. It reads the value back as a number or a string,
 * returning -1 or null when the type does not fit, and copies the pair onto a LogEventRequest.
 * GSPlayerPrefKeys holds three static key strings.
 */
using GameSparks.Core;

public struct GameSparksResponseError
{
    public enum TypeMain
    {
        NONE,
        RC,
    }
    /// <summary>
    /// Member names are compared by exact text in _GetSubTypeFromString, so renaming one changes
    /// which incoming strings parse to it.
    /// </summary>
    public enum TypeSub
    {
        UNKNOWN,
        OK,
        KO,
        ERR000,
        ERR100,
        ERR101,
        ERR102,
        ERR103,
        ERR104,
        ERR105,
        ERR106,
        ERR107,
        ERR108,
        ERR110,
        ERR111,
        ERR112,
        ERR113,
        ERR114,
        ERR115,
        ERR116,
        ERR117,
        ERR210,
        ERR301,
        ERR302,
        ERR303,
        ERR304,
        ERR305,
        ERR306,
        ERR307,
        ERR308,
        ERR309,
        ERR310,
        ERR312,
        ERR311,
        ERR999,
        PARSE_ERROR
    }

    public TypeMain MainType;
    public TypeSub Type;
    private string m_msg;

    //Constructors
    public GameSparksResponseError(TypeMain mainType, TypeSub subType = TypeSub.UNKNOWN, string msg = null)
    {
        MainType = mainType;
        Type = subType;
        m_msg = msg;
    }

    /// <summary>
    /// An unrecognised, null or empty string becomes UNKNOWN, which HasError reports as an error.
    /// </summary>
    public GameSparksResponseError(TypeMain mainType, string subTypeStr = null, string msg = null)
    {
        MainType = mainType;
        Type = _GetSubTypeFromString(subTypeStr);
        m_msg = msg;
    }
    //End constructors

    private static TypeSub _GetSubTypeFromString(string subTypeStr)
    {
        if (string.IsNullOrEmpty(subTypeStr)) { return TypeSub.UNKNOWN; }
        // Normalising lets loose input match, e.g. " err101 " becomes "ERR101" and parses to
        // ERR101.
        subTypeStr = subTypeStr.ToUpper().Trim();

        // The enum values are copied into a typed array, and each one's name is compared in
        // declaration order until one equals the input.
        System.Array subTypeList = System.Enum.GetValues(typeof(TypeSub));
        int length = subTypeList.Length;
        TypeSub[] sTypeArray = new TypeSub[length];
        System.Array.Copy(subTypeList, sTypeArray, length);

        foreach (TypeSub sType in sTypeArray)
        {
            if (subTypeStr.Equals(sType.ToString()))
            {
                return sType;
            }
        }
        return TypeSub.UNKNOWN;
    }

    public bool HasError
    {
        get
        {
            // Every Type other than OK counts as an error, including UNKNOWN. MainType is not
            // consulted.
            return Type != TypeSub.OK;
        }
        set
        {
            // Acts only when the flag actually changes, so setting true on an existing ERR105
            // keeps that code. Setting false resets to NONE/OK, and setting true replaces an OK
            // with RC/KO.
            if (value != (Type != TypeSub.OK))
            {
                if (!value)
                {
                    MainType = TypeMain.NONE;
                    Type = TypeSub.OK;
                }
                else
                {
                    MainType = TypeMain.RC;
                    Type = TypeSub.KO;
                }
            }
        }
    }

    public string Message
    {
        get
        {
            // A null message is stored back as empty, so later reads and the fallback lookups see
            // "" instead of null.
            if (m_msg == null)
            {
                m_msg = string.Empty;
            }

            // With no TranslationManager instance, the raw server message is returned
            // untranslated.
            if (Singleton<TranslationManager>.Instance == null)
            {
                return m_msg;
            }

            if (MainType == TypeMain.RC)
            {
                // ERR107, ERR108, ERR110, ERR111, ERR112, ERR312, UNKNOWN, KO and PARSE_ERROR have
                // no key here and reach the lookup below with key still null.
                string key = null;
                switch (Type)
                {
                    case TypeSub.ERR000: key = "error_generic"; break;
                    case TypeSub.ERR100: key = "error_unavailable_boat"; break;
                    case TypeSub.ERR101: key = "error_challenge_locked_content_main"; break;
                    case TypeSub.ERR102: key = "error_generic_password"; break;
                    case TypeSub.ERR103: key = "error_generic_email"; break;
                    case TypeSub.ERR104: key = "error_generic_email_domain"; break;
                    case TypeSub.ERR105: key = "error_generic_email_taken"; break;
                    case TypeSub.ERR106: key = "error_generic_credentials"; break;
                    case TypeSub.ERR107: break;
                    case TypeSub.ERR108: break;
                    case TypeSub.ERR113: key = "error_user_not_registered"; break;
                    case TypeSub.ERR114: key = "error_user_deletion_error"; break;
                    case TypeSub.ERR115: key = "error_operation_not_enough_money"; break;
                    case TypeSub.ERR116: key = "error_player_not_qualified_for_playoff"; break;
                    case TypeSub.ERR117: key = "error_wrong_access_code"; break;
                    case TypeSub.ERR210: key = "error_displayname_already_exists"; break;

                    case TypeSub.ERR301: key = "error_operation_not_allowed"; break;
                    case TypeSub.ERR302: key = "error_cant_friend_yourself"; break;
                    case TypeSub.ERR303: key = "error_player_not_found"; break;
                    case TypeSub.ERR304: key = "error_cant_invite_already_friends"; break;
                    case TypeSub.ERR305: key = "error_cant_invite_previous_invitation_rejected"; break;
                    case TypeSub.ERR306: key = "error_cant_invite_previous_invitation_pending"; break;
                    case TypeSub.ERR307: key = "error_cant_invite_you_are_invited_by_this_user"; break;
                    case TypeSub.ERR308: key = "error_operation_cant_accept_invitation"; break;
                    case TypeSub.ERR309: key = "error_operation_cant_reject_invitation"; break;
                    case TypeSub.ERR310: key = "error_operation_cant_stop_friendship"; break;
                    case TypeSub.ERR311: key = "error_not_friend_with_this_user"; break;

                    case TypeSub.ERR999: key = "error_player_is_banned"; break;

                    case TypeSub.OK: return string.Empty;
                }

                // The third argument is itself the error_generic lookup with m_msg passed as its
                // third argument, so that lookup runs first on every call.
                return Singleton<TranslationManager>.Instance.Get(key, string.Empty, Singleton<TranslationManager>.Instance.Get("error_generic", string.Empty, m_msg));
            }

            // Any MainType other than RC takes this error_generic lookup regardless of Type, even
            // when Type is OK.
            return Singleton<TranslationManager>.Instance.Get("error_generic", string.Empty, m_msg);
        }
    }
}

/// <summary>
/// A mutable struct: Set changes only the copy it is called on, not other copies passed around
/// earlier.
/// </summary>
public struct GameSparksAttribute
{
    private string m_key;
    private object m_value;

    public GameSparksAttribute(string key, object value)
    {
        m_key = key;
        m_value = value;
    }

    public string Key
    {
        get { return m_key; }
    }

    public object Value
    {
        get { return m_value; }
    }

    public int ValueInt
    {
        get
        {
            // Accepts int, long, short, float, decimal and double. Any other type, or null, gives
            // -1, which cannot be told apart from a stored -1. Convert rounds fractions to the
            // nearest even number (2.5 gives 2, 3.7 gives 4) and throws OverflowException when the
            // value is out of range, e.g. a long of 3000000000.
            if (m_value is int
                || m_value is long
                || m_value is short
                || m_value is float
                || m_value is decimal
                || m_value is double)
            {
                return System.Convert.ToInt32(m_value);
            }
            else
            {
                return -1;
            }
        }
    }
    public long ValueLong
    {
        get
        {
            // Same type check as ValueInt, but widening to long, so only decimal or double values
            // beyond the long range throw.
            if (m_value is int
                || m_value is long
                || m_value is short
                || m_value is float
                || m_value is decimal
                || m_value is double)
            {
                return System.Convert.ToInt64(m_value);
            }
            else
            {
                return -1;
            }
        }
    }
    public float ValueFloat
    {
        get
        {
            if (m_value is int
                || m_value is long
                || m_value is short
                || m_value is float
                || m_value is decimal
                || m_value is double)
            {
                // Large long or double values lose precision when narrowed to float.
                return System.Convert.ToSingle(m_value);
            }
            else
            {
                return -1;
            }
        }
    }

    public string ValueString
    {
        get
        {
            // Only a stored string is returned. Numbers are not formatted, and every other type
            // gives null.
            if (m_value is string)
            {
                return (string)m_value;
            }
            else
            {
                return null;
            }
        }
    }


    /// <summary>
    /// Returns false when the request, key or value is null, or when the value has a type with no
    /// branch, such as short or bool.
    /// </summary>
    public bool SetEventAttribute(ref GameSparks.Api.Requests.LogEventRequest request)
    {
        if (request == null || m_key == null || m_value == null)
        {
            return false;
        }
        if (m_value is int)
        {
            request.SetEventAttribute(m_key, (int)m_value);
            return true;
        }
        else if (m_value is long)
        {
            request.SetEventAttribute(m_key, (long)m_value);
            return true;
        }
        else if (m_value is float || m_value is double || m_value is decimal || m_value is string)
        {
            // float, double and decimal are sent as text using ToString with the current culture,
            // so the decimal separator may vary between devices.
            request.SetEventAttribute(m_key, m_value.ToString());
            return true;
        }
        else if (m_value is GSData)
        {
            // Nested GSData is wrapped in a GSRequestData before it is attached.
            request.SetEventAttribute(m_key, new GSRequestData(m_value as GSData));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces both key and value together. A later SetEventAttribute uses the new pair.
    /// </summary>
    public void Set(string key, object value)
    {
        m_key = key;
        m_value = value;
    }
}

public struct GSPlayerPrefKeys
{
    public static string GameSparksEmailKey = "obraren.GSEmail";
    public static string GameSparksPasswordKey = "obraren.GSPassword";
    public static string GSLastMailSentTime = "obraren.GSMailTime";
}
