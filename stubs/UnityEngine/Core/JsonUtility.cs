// Stand-in for UnityEngine (engine, not rebuilt): JsonUtility, with Unity's rules (public and
// [SerializeField] fields of serializable types, no properties, no dictionaries), handed on to Newtonsoft.Json.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class FieldsOnly : DefaultContractResolver
		{
			protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (objectType.IsPrimitive || objectType == typeof(string)) return base.GetSerializableMembers(objectType);
				return FieldCopier.SerializedFields(objectType).Reverse().Cast<MemberInfo>().ToList();
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsOnly(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return string.Empty;
			// prettyPrint indents by two spaces here, which is the Newtonsoft default; Unity
			// indents pretty-printed JSON by four spaces.
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type.IsArray || typeof(System.Collections.IList).IsAssignableFrom(type)) throw new ArgumentException("JSON must represent an object type.");
			return JsonConvert.DeserializeObject(json, type, s_settings);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
		}
	}
}
