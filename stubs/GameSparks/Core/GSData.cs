// Stand-in for the GameSparks SDK (not served here): GSData, a typed view over a JSON object
// (Dictionary<string, object> as GSJson reads it), and GSRequestData, its writable form for requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GameSparks.Core
{
	[Serializable]
	public class GSData
	{
		protected IDictionary<string, object> m_data;

		public GSData() : this(new Dictionary<string, object>())
		{
		}

		public GSData(IDictionary<string, object> data)
		{
			m_data = data ?? new Dictionary<string, object>();
		}

		public GSData(GSData data) : this(data != null ? data.BaseData : null)
		{
		}

		public IDictionary<string, object> BaseData { get { return m_data; } }

		public string JSON { get { return GSJson.To(m_data); } }

		public bool ContainsKey(string key)
		{
			return key != null && m_data.ContainsKey(key);
		}

		object _Get(string key)
		{
			object value;
			return key != null && m_data.TryGetValue(key, out value) ? value : null;
		}

		static bool _IsNumber(object value)
		{
			return value is long || value is int || value is double || value is float || value is decimal
				|| value is short || value is byte || value is uint || value is ulong || value is sbyte || value is ushort;
		}

		public string GetString(string key)
		{
			object value = _Get(key);
			if (value == null || value is string) return (string)value;
			if (_IsNumber(value) || value is bool) return Convert.ToString(value, CultureInfo.InvariantCulture);
			return null;
		}

		double? _GetDouble(string key)
		{
			object value = _Get(key);
			return _IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
		}

		public float? GetFloat(string key)
		{
			double? d = _GetDouble(key);
			return d.HasValue ? (float)d.Value : (float?)null;
		}

		public long? GetLong(string key)
		{
			object value = _Get(key);
			if (value is long) return (long)value;
			return _IsNumber(value) ? (long)Convert.ToDouble(value, CultureInfo.InvariantCulture) : (long?)null;
		}

		public int? GetInt(string key)
		{
			long? l = GetLong(key);
			return l.HasValue ? (int)l.Value : (int?)null;
		}

		public bool? GetBoolean(string key)
		{
			object value = _Get(key);
			return value is bool ? (bool)value : (bool?)null;
		}

		public GSData GetGSData(string key)
		{
			return _ToGSData(_Get(key));
		}

		public List<GSData> GetGSDataList(string key)
		{
			IList list = _Get(key) as IList;
			if (list == null) return null;
			var result = new List<GSData>();
			foreach (object item in list)
			{
				GSData data = _ToGSData(item);
				if (data != null) result.Add(data);
			}
			return result;
		}

		public List<string> GetStringList(string key)
		{
			IList list = _Get(key) as IList;
			if (list == null) return null;
			var result = new List<string>();
			foreach (object item in list)
			{
				if (item is string) result.Add((string)item);
			}
			return result;
		}

		static GSData _ToGSData(object value)
		{
			if (value is GSData) return (GSData)value;
			IDictionary<string, object> dict = value as IDictionary<string, object>;
			return dict != null ? new GSData(dict) : null;
		}

		public override string ToString()
		{
			return JSON;
		}
	}

	[Serializable]
	public class GSRequestData : GSData
	{
		public GSRequestData()
		{
		}

		public GSRequestData(GSData data) : base(data)
		{
		}

		public GSRequestData AddString(string key, string value)
		{
			m_data[key] = value;
			return this;
		}

		public GSRequestData AddNumber(string key, long value)
		{
			m_data[key] = value;
			return this;
		}
	}
}
