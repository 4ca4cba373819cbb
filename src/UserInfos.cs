/*
 * Holds a user's profile and account fields and converts them to and from the server's forms.
 * FromJsonDict fills the struct from a parsed dictionary, ToGSData builds outgoing GSData from
 * only the fields that are set, and MergeWith overlays the non-null fields of another instance.
 * FromDefault resets fields to their empty values, and IsTALRIRIXCompliant reports whether eight
 * identity and contact fields are all present. Because this is a struct, the mutating methods
 * change the variable they are called on and return a copy of it.
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Api.Messages;
using GameSparks.Core;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The mutating methods change this value in place. Calling them through a readonly field or a
/// property getter works on a temporary copy and leaves the stored value unchanged.
/// </summary>
public struct UserInfos
{
    public string country;
    public string sex;
    public bool isCertified;
    public string changeNameTo;
    public string oldDisplayName;
    /// <summary>
    /// null means unset. FromJsonDict fills it only when the value parses as a bool, and ToGSData
    /// sends it whenever it is non-null.
    /// </summary>
    public bool? talririx;
    /// <summary>
    /// -1 marks a missing or unparsable level in both FromDefault and FromJsonDict.
    /// </summary>
    public int schoolLevel;
    public string email;
    /// <summary>
    /// Never read from the dictionary: FromJsonDict always clears it, and ToString masks it.
    /// </summary>
    public string password;
    /// <summary>
    /// Read from and written to the server data under the key surname.
    /// </summary>
    public string lastName;
    public string firstName;
    public string zipCode;
    public string city;
    public string cellphoneCode;
    public string cellphoneNumber;
    /// <summary>
    /// Parsed as a long in FromJsonDict and sent as a long in ToGSData; no unit conversion is
    /// applied here.
    /// </summary>
    public long? birthDate;    
    public string sailorID;
    public string nickname;

    /// <summary>
    /// In this struct only FromDefault sets this field and IsRegisteredNullable; FromJsonDict and
    /// MergeWith leave both alone.
    /// </summary>
    public bool HasTempCredentials;

    public bool? IsRegisteredNullable;
    public bool IsTALRIRIXCompliant
    {
        get
        {
            // Only null fails the test, so an empty string still counts as present. country, sex
            // and talririx play no part in it.
            return email != null
                && lastName != null
                && firstName != null
                && zipCode != null
                && city != null
                && cellphoneCode != null
                && cellphoneNumber != null
                && birthDate != null
                ;
        }
    }

    /// <summary>
    /// Sets the strings and nullables to null, isCertified and HasTempCredentials to false and
    /// schoolLevel to -1, then returns the reset copy. oldDisplayName is not among the fields
    /// reset.
    /// </summary>
    public UserInfos FromDefault()
    {
        country = null;
        sex = null;
        isCertified = false;
        changeNameTo = null;
        talririx = null;
        schoolLevel = -1;
        email = null;
        nickname = null;
        password = null;
        lastName = null;
        firstName = null;
        zipCode = null;
        city = null;
        cellphoneCode = null;
        cellphoneNumber = null;
        birthDate = null;
        sailorID = null;

        HasTempCredentials = false;

        IsRegisteredNullable = null;

        return this;
    }

    /// <summary>
    /// Copies each listed field from userInfos only when it is non-null, so an empty string still
    /// overwrites: merging email "" over email "a" leaves "". isCertified, schoolLevel,
    /// changeNameTo, oldDisplayName, password and the two registration flags are not merged.
    /// </summary>
    public UserInfos MergeWith(UserInfos userInfos)
    {
        if (userInfos.country != null)
        {
            country = userInfos.country;
        }

        if (userInfos.sex != null)
        {
            sex = userInfos.sex;
        }

        if (userInfos.talririx != null)
        {
            talririx = userInfos.talririx;
        }

        if (userInfos.email != null)
        {
            email = userInfos.email;
        }
        
        if (userInfos.nickname != null)
        {
            nickname = userInfos.nickname;
        }

        if (userInfos.lastName != null)
        {
            lastName = userInfos.lastName;
        }

        if (userInfos.firstName != null)
        {
            firstName = userInfos.firstName;
        }

        if (userInfos.zipCode != null)
        {
            zipCode = userInfos.zipCode;
        }

        if (userInfos.city != null)
        {
            city = userInfos.city;
        }

        if (userInfos.cellphoneCode != null)
        {
            cellphoneCode = userInfos.cellphoneCode;
        }

        if (userInfos.cellphoneNumber != null)
        {
            cellphoneNumber = userInfos.cellphoneNumber;
        }

        if (userInfos.birthDate != null)
        {
            birthDate = userInfos.birthDate;
        }

        if (userInfos.sailorID != null)
        {
            sailorID = userInfos.sailorID;
        }

        return this;
    }  

    /// <summary>
    /// A null or empty dictionary resets the struct to defaults and returns false. Otherwise every
    /// field read here is overwritten, so a missing or null key clears the field rather than
    /// keeping its old value.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null || dictRoot.Count == 0) { FromDefault(); return false; }

        object tempObject;
        bool tempBool = false;
        int tempInt = 0;

        long tempLong = 0;

        country = dictRoot.TryGetValue("country", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        oldDisplayName = dictRoot.TryGetValue("oldDisplayName", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        // Values pass through ToString before parsing, so a boxed true becomes "True", which
        // bool.TryParse accepts. A string such as "yes" fails and leaves talririx null.
        talririx = dictRoot.TryGetValue("talririx", out tempObject) && tempObject != null && bool.TryParse(tempObject.ToString(), out tempBool) ? tempBool : (bool?)null;
        // A value of "3" gives 3, while "abc" or a missing key gives -1.
        schoolLevel = dictRoot.TryGetValue("schoolLevel", out tempObject) && tempObject != null && int.TryParse(tempObject.ToString(), out tempInt) ? tempInt : -1;
        email = dictRoot.TryGetValue("email", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        nickname = dictRoot.TryGetValue("nickname", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        sex = dictRoot.TryGetValue("sex", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        isCertified = dictRoot.TryGetValue("isCertified", out tempObject) && tempObject != null && bool.TryParse(tempObject.ToString(), out tempBool) ? tempBool : false;
        // The password is never taken from the dictionary.
        password = null;
        // lastName comes from the key surname.
        lastName = dictRoot.TryGetValue("surname", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        firstName = dictRoot.TryGetValue("firstName", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        zipCode = dictRoot.TryGetValue("zipCode", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        city = dictRoot.TryGetValue("city", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        cellphoneCode = dictRoot.TryGetValue("cellphoneCode", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        cellphoneNumber = dictRoot.TryGetValue("cellphoneNumber", out tempObject) && tempObject != null ? tempObject.ToString() : null;
        // birthDate is kept only when its text parses as a long; otherwise it is null.
        birthDate = dictRoot.TryGetValue("birthDate", out tempObject) && tempObject != null && long.TryParse(tempObject.ToString(), out tempLong) ? tempLong : (long?)null;
        sailorID = dictRoot.TryGetValue("sailorID", out tempObject) && tempObject != null ? tempObject.ToString() : null;

        // changeNameTo, HasTempCredentials and IsRegisteredNullable are not assigned in this
        // method and keep their previous values.
        tempObject = null;
        return true;      
    }
    
    /// <summary>
    /// Adds only fields that are set: strings must be non-empty and nullables non-null.
    /// isCertified, schoolLevel and oldDisplayName are never sent.
    /// </summary>
    public GSData ToGSData()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        if (!string.IsNullOrEmpty(country))
        {
            dict.Add("country", country);
        }

        if (!string.IsNullOrEmpty(sex))
        {
            dict.Add("sex", sex);
        }

        if (!string.IsNullOrEmpty(changeNameTo))
        {
            dict.Add("dispName", changeNameTo);
        }

        // talririx is sent when it is non-null, even if its value is false.
        if (talririx != null)
        {
            dict.Add("talririx", talririx.Value);
        }

        if (!string.IsNullOrEmpty(email))
        {
            dict.Add("email", email);
        }

        if (!string.IsNullOrEmpty(password))
        {
            dict.Add("password", password);
        }

        if (!string.IsNullOrEmpty(nickname))
        {
            // nickname shares the dispName key with changeNameTo. Dictionary.Add throws
            // ArgumentException when the key is already present, so this succeeds only if at most
            // one of the two is non-empty.
            dict.Add("dispName", nickname);
        }

        if (!string.IsNullOrEmpty(lastName))
        {
            dict.Add("surname", lastName);
        }

        if (!string.IsNullOrEmpty(firstName))
        {
            dict.Add("firstName", firstName);
        }

        if (!string.IsNullOrEmpty(zipCode))
        {
            dict.Add("zipCode", zipCode);
        }

        if (!string.IsNullOrEmpty(city))
        {
            dict.Add("city", city);
        }

        if (!string.IsNullOrEmpty(cellphoneCode))
        {
            dict.Add("cellphoneCode", cellphoneCode);
        }

        if (!string.IsNullOrEmpty(cellphoneNumber))
        {
            dict.Add("cellphoneNumber", cellphoneNumber);
        }

        if (birthDate != null)
        {
            // Sent as the raw long value.
            dict.Add("birthDate", birthDate.Value);
        }

        if (!string.IsNullOrEmpty(sailorID))
        {
            dict.Add("sailorID", sailorID);
        }        

        // Returns null rather than an empty GSData when nothing is set, for example right after
        // FromDefault, so callers must handle null.
        if (dict.Count == 0)
        {
            return null;
        }

        return new GSData(dict);
    }

    /// <summary>
    /// Builds JSON-like text for logs. Values are not escaped, and the password is masked when
    /// one is set.
    /// </summary>
    public override string ToString()
    {
        // talririx and birthDate use their own ToString, so a bool prints as True or False rather
        // than JSON's lowercase form. Empty strings print as null, just like missing ones.
        // isCertified, schoolLevel, changeNameTo and the two flags are left out.
        return new StringBuilder("{")
            .AppendFormat("\"country\" : {0}", !string.IsNullOrEmpty(country) ? string.Format("\"{0}\"", country) : "null")
            .AppendFormat(", \"oldDisplayName\" : {0}", !string.IsNullOrEmpty(oldDisplayName) ? string.Format("\"{0}\"", oldDisplayName) : "null")
            .AppendFormat(", \"talririx\" : {0}", talririx != null ? talririx.ToString() : "null")
            
            .AppendFormat(", \"email\" : {0}", !string.IsNullOrEmpty(email) ? string.Format("\"{0}\"", email) : "null")
            .AppendFormat(", \"sex\" : {0}", !string.IsNullOrEmpty(sex) ? string.Format("\"{0}\"", sex) : "null")
            .AppendFormat(", \"nickname\" : {0}", !string.IsNullOrEmpty(nickname) ? string.Format("\"{0}\"", nickname) : "null")
            .AppendFormat(", \"password\" : {0}", !string.IsNullOrEmpty(password) ? "\"***\"" : "null")
            .AppendFormat(", \"surname\" : {0}", !string.IsNullOrEmpty(lastName) ? string.Format("\"{0}\"", lastName) : "null")
            .AppendFormat(", \"firstName\" : {0}", !string.IsNullOrEmpty(firstName) ? string.Format("\"{0}\"", firstName) : "null")
            .AppendFormat(", \"zipCode\" : {0}", !string.IsNullOrEmpty(zipCode) ? string.Format("\"{0}\"", zipCode) : "null")
            .AppendFormat(", \"city\" : {0}", !string.IsNullOrEmpty(city) ? string.Format("\"{0}\"", city) : "null")
            .AppendFormat(", \"cellphoneCode\" : {0}", !string.IsNullOrEmpty(cellphoneCode) ? string.Format("\"{0}\"", cellphoneCode) : "null")
            .AppendFormat(", \"cellphoneNumber\" : {0}", !string.IsNullOrEmpty(cellphoneNumber) ? string.Format("\"{0}\"", cellphoneNumber) : "null")
            .AppendFormat(", \"birthDate\" : {0}", birthDate != null ? birthDate.ToString() : "null")
            .AppendFormat(", \"sailorID\" : {0}", !string.IsNullOrEmpty(sailorID) ? string.Format("\"{0}\"", sailorID) : "null")
            .Append("}")
            .ToString();
    }
}
