using UnityEngine;

/// <summary>
/// Serializable so JsonUtility can write it in ToString; only public fields of supported types end
/// up in the JSON.
/// </summary>
[System.Serializable]
public struct GameParams
{
	public string passPortal;
	public int id_user;
	public string pass;
	public string md5Pass;
	public int partenaire;
	public int debug;
	public string localisation;
	public string lang;
	public string AssetBundlesPath;
	public string email;
	public string url;
	public string random;
	public string AppReleaseVersion;
	public string AppReleasePath;
	// CUSTOM GAME PARAMS
	public int raceId;
	public string PortalUrl;
	public int branding_id;
	public int mail_valid;
	public string default_redeem_code;

	// CUSTOM:
	// in the case of GameManager_Callback, save is called twice as there's 
	// GameManager_Callback.SaveGameParam and SaveGameParamsValues.
	// so we reset params at each "Forward" or the callbackSave which calls SaveGameParamValue will not work
	public void Null()
	{
		// Resets the portal parameters so that a later save starts from an empty set rather than
		// from the values of the previous pass.
		passPortal = null;
		pass = null;
		md5Pass = null;
		partenaire = 0; 
		debug = 0;
		id_user = 0;
		localisation = null;
		lang = null;
		random = null;
		url = null;
		email = null;
		AssetBundlesPath = null;
		AppReleaseVersion = null;
		PortalUrl = null;
		branding_id = 0;
	}

	/// <summary>
	/// Produces the JSON form of the current field values, which is handy for logging.
	/// </summary>
	public override string ToString()
	{
		return JsonUtility.ToJson(this).ToString();
	}

}
