// Stand-in for UnityEngine (engine, not rebuilt): PlayerPrefs kept in memory and saved to a file under
// Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string File { get { return Path.Combine(EngineSettings.DataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, object>();
					if (System.IO.File.Exists(File))
						foreach (var e in JsonConvert.DeserializeObject<Dictionary<string, object[]>>(System.IO.File.ReadAllText(File)))
							s_values[e.Key] = (string)e.Value[0] == "i" ? System.Convert.ToInt32(e.Value[1]) : (string)e.Value[0] == "f" ? (object)System.Convert.ToSingle(e.Value[1]) : (string)e.Value[1];
				}
				return s_values;
			}
		}

		/// <summary>Forgets the values in memory; the next read loads the file of the current data folder.</summary>
		public static void Reload() { s_values = null; }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			var data = new Dictionary<string, object[]>();
			foreach (var e in Values)
				data[e.Key] = new[] { e.Value is int ? "i" : e.Value is float ? "f" : "s", e.Value };
			System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(data, Formatting.Indented));
		}
	}
}
