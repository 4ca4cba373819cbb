/*
 * Maps accepted app version strings to asset bundle versions. FromJsonDict builds the map from a
 * parsed JSON list, and the properties look up Unity's Application.version in it.
 * InsertAssetBundleVersion reads the map without a null check, so FromJsonDict must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LinqKeyValuePairType = System.Collections.Generic.KeyValuePair<string, string>;

/// <summary>
/// Esta struct contiene todas las versiones de la aplicación que son aceptadas y a que asset bundle hacen referencia.
/// </summary>
[Serializable]
public struct PlatformVersion
{
    Dictionary<string, string> versionsAccepted;

    public string currentAssetBundleVersion
    {
        get
        {
            if (versionsAccepted != null && versionsAccepted.ContainsKey(Application.version))
            {
                return versionsAccepted[Application.version];
            }
            else
            {
                return null;
            }
        }
    }
    /// <summary>
    /// Returns the first entry in the dictionary's enumeration order. Nothing here sorts the keys,
    /// so "oldest" depends on the order of the JSON list.
    /// </summary>
    public LinqKeyValuePairType? OlderVersionAccepted
    {
        get
        {
            if (versionsAccepted != null && versionsAccepted.Count > 0)
            {
                return versionsAccepted.First();
            }
            else { return null; }
        }
    }
    public LinqKeyValuePairType? MostRecentVersionAccepted
    {
        get
        {
            if (versionsAccepted != null && versionsAccepted.Count > 0)
            {
                return versionsAccepted.Last();
            }
            else { return null; }
        }
    }
    /// <summary>
    /// A map that was never loaded counts as not obsolete. A loaded map that lacks the running
    /// version counts as obsolete.
    /// </summary>
    public bool IsObsolete
    {
        get
        {
            if (versionsAccepted != null)
            {
                return !versionsAccepted.ContainsKey(Application.version);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Inserta definidamente un nuevo asset bundle a la hash
    /// </summary>
    public bool InsertAssetBundleVersion(string abVersion, bool canOverride = false)
    {
        if (string.IsNullOrEmpty(abVersion))
        {
            return false;
        }

        // With canOverride false, an existing entry is kept, and the false result tells the caller
        // nothing was written.
        if (versionsAccepted.ContainsKey(Application.version))
        {
            if (canOverride)
            {
                versionsAccepted[Application.version] = abVersion;
                return true; // Se sobreescribió el contenido
            }

            return false; // Si no se sobreescribió.
        }

        versionsAccepted.Add(Application.version, abVersion);
        return true; // Se inserto exitosamente.
    }

    public void FromJsonDict(List<object> dict)
    {
        versionsAccepted = new Dictionary<string, string>();
        if (dict != null && dict.Count > 0)
        {
            // Each list element is cast to Dictionary<string, object>, and any other element type
            // throws. A missing "v" or "assets" key becomes an empty string, so {"assets":"ab2"}
            // maps "" to "ab2".
            foreach (Dictionary<string, object> entry in dict)
            {
                object version;
                if (!entry.TryGetValue("v", out version))
                {
                    version = string.Empty;
                }
                object assets;
                if (!entry.TryGetValue("assets", out assets))
                {
                    assets = string.Empty;
                }
                // When a version appears twice, the first occurrence wins and later ones are
                // skipped.
                if (!versionsAccepted.ContainsKey(version.ToString()))
                {
                    versionsAccepted.Add(version.ToString(), assets.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Método meramente de debug
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // For example, {"1.0"->"a","1.1"->"b"} yields "2 Versions: {1.0 -> a}{1.1 -> b}". An
        // unloaded or empty map yields "0 Versions".
        string _platformVersionInfo = "0 Versions";
        if (versionsAccepted != null && versionsAccepted.Count > 0)
        {
            _platformVersionInfo = versionsAccepted.Count + " Versions: ";
            foreach (LinqKeyValuePairType pair in versionsAccepted)
            {
                _platformVersionInfo += "{" + pair.Key + " -> " + pair.Value + "}";
            }
        }

        return _platformVersionInfo;
    }
}
