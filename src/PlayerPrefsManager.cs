using UnityEngine;

/// <summary>
/// Singleton whose settings live in PlayerPrefs. OnLoad reads them once, at the end of OnAwake;
/// OnSave writes them back on ForceSave and when the application is paused or quits.
/// </summary>
public abstract class PlayerPrefsManager<T> : Singleton<T> where T : PlayerPrefsManager<T>
{
	protected abstract void OnLoad();

	protected abstract void OnSave();

	/// <summary>
	/// Subclasses set their defaults first, then call this, so stored values win over defaults.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		OnLoad();
	}

	public void ForceSave()
	{
		OnSave();
		Save();
	}

	protected void Save()
	{
		PlayerPrefs.Save();
	}

	protected int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	protected void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	protected string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	protected void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			ForceSave();
		}
	}

	private void OnApplicationQuit()
	{
		ForceSave();
	}
}
