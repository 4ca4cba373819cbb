// Stand-in for UnityEngine (engine, not rebuilt): LayerMask and the layer name table.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers; a project layer (from its TagManager, not shipped) takes the next free
		// user layer (8..31) the first time its name is asked for, so names and numbers stay consistent.
		static readonly string[] s_Names = BuiltIn();
		static string[] BuiltIn()
		{
			string[] n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			return n;
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= 32) return "";
			return s_Names[layer] ?? "";
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (s_Names)
			{
				for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
				for (int i = 8; i < 32; i++)
				{
					if (s_Names[i] == null)
					{
						s_Names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}
	}
}
