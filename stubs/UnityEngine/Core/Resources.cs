// Stand-in for UnityEngine (engine, not rebuilt): Resources. There are no asset files here: an asset that
// a test or the start registered is returned, missing art (textures, sprites, materials, clips) is a blank
// placeholder, anything else is missing (null), as Unity answers for a path it doesn't hold.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		/// <summary>Makes an asset loadable under a path (stand-in only).</summary>
		public static void Register(string path, Object asset) { s_assets[path] = asset; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (s_assets.TryGetValue(path, out var asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			if (IsArt(systemTypeInstance))
			{
				var blank = (Object)Activator.CreateInstance(systemTypeInstance, true);
				blank.name = System.IO.Path.GetFileName(path);
				return blank;
			}
			return null;
		}

		static bool IsArt(Type t)
		{
			return t == typeof(Texture2D) || t == typeof(Sprite) || t == typeof(Material) || t == typeof(AudioClip);
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
		public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindAll(type, true); }

		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
	}
}

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string m_text;
		public TextAsset() : this(string.Empty) { }
		public TextAsset(string text) { m_text = text ?? string.Empty; }
		public string text { get { return m_text; } }
	}
}
