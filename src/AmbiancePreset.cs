using System.Collections.Generic;

/// <summary>
/// The ambiance (sky, light and weather setting) a challenge asks for, by id. A struct, so an
/// unparsed challenge still holds an empty preset.
/// </summary>
[System.Serializable]
public struct AmbiancePreset
{
	public string _id;
	public string name;

	public bool IsSet
	{
		get { return !string.IsNullOrEmpty(_id); }
	}

	/// <summary>
	/// Null, or a dictionary without an id, gives the empty preset. A missing name falls back to
	/// the id.
	/// </summary>
	public void FromJsonDict(Dictionary<string, object> dict)
	{
		_id = null;
		name = null;

		object obj;
		if (dict == null || !dict.TryGetValue("_id", out obj) || obj == null || string.IsNullOrEmpty(_id = obj.ToString()))
		{
			_id = null;
			return;
		}
		name = dict.TryGetValue("name", out obj) && obj != null && obj.ToString().Length > 0 ? obj.ToString() : _id;
	}

	public override string ToString()
	{
		return "{ _id : " + _id + ", name : " + name + " }";
	}
}
