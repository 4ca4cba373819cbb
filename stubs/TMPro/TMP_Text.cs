// Stand-in for TextMeshPro (TMPro, not rebuilt): TMP_Text and TextMeshProUGUI with their text info. Nothing
// is drawn. The text info is built from the text: its characters (rich-text tags left out), one quad of
// vertex colours per visible character, and the <link> tags. Glyphs are laid out on a plain grid (each
// character 0.5 x fontSize wide, lines 1.2 x fontSize high, wrapped at the rect's width) so that
// renderedHeight and link hit tests have a size to work with.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

	[System.Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

	[System.Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0, All = 255 }

	public struct TMP_CharacterInfo
	{
		public char character;
		public bool isVisible;
		public int materialReferenceIndex;
		public int vertexIndex;
		public Vector3 bottomLeft;
		public Vector3 topRight;
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	public struct TMP_LinkInfo
	{
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		internal string linkId;

		public string GetLinkID() { return linkId ?? string.Empty; }
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int linkCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] [TextArea(5, 10)] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
		[SerializeField] protected bool m_isRichText = true;

		TMP_TextInfo m_textInfo;
		bool m_dirty = true;

		public virtual string text { get { return m_text; } set { if (m_text == value) return; m_text = value ?? string.Empty; m_dirty = true; } }
		public override Color color { get { return base.color; } set { base.color = value; m_dirty = true; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; m_dirty = true; } }
		public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
		public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
		public bool richText { get { return m_isRichText; } set { m_isRichText = value; m_dirty = true; } }

		/// <summary>
		/// Reading textInfo rebuilds it whenever text, color, fontSize or richText changed since
		/// the last build, whereas TMP itself refreshes it only on a mesh update such as
		/// ForceMeshUpdate.
		/// </summary>
		public TMP_TextInfo textInfo { get { if (m_dirty || m_textInfo == null) ForceMeshUpdate(); return m_textInfo; } }

		public float renderedHeight
		{
			get { var info = textInfo; return info.characterCount == 0 ? 0f : info.lineCount * LineHeight; }
		}

		float CharWidth { get { return 0.5f * m_fontSize; } }
		float LineHeight { get { return 1.2f * m_fontSize; } }

		/// <summary>
		/// Does nothing here, so colours written into meshInfo stay in the array and are not drawn,
		/// whereas TMP pushes the vertex data to the mesh.
		/// </summary>
		public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

		/// <summary>Rebuilds the text info from the current text.</summary>
		public virtual void ForceMeshUpdate()
		{
			m_dirty = false;
			var info = new TMP_TextInfo();
			var chars = new List<TMP_CharacterInfo>();
			var links = new List<TMP_LinkInfo>();
			string s = m_text ?? string.Empty;
			Rect r = rectTransform != null ? rectTransform.rect : new Rect();
			float cw = CharWidth, lh = LineHeight, x = 0f;
			int line = 0, visible = 0, openLink = -1;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '<' && m_isRichText)
				{
					int end = s.IndexOf('>', i + 1);
					// Any tag starting with a letter, '/' or '#' is left out of the characters,
					// known to TMP or not, so "<foo>" vanishes here while TMP shows unknown tags
					// as text; "a < b > c" stays as characters because a space follows '<'.
					if (end > i + 1 && s.IndexOf('<', i + 1, end - i - 1) < 0 && (char.IsLetter(s[i + 1]) || s[i + 1] == '/' || s[i + 1] == '#'))
					{
						string tag = s.Substring(i + 1, end - i - 1);
						if (tag.StartsWith("link"))
						{
							int eq = tag.IndexOf('=');
							string id = eq < 0 ? string.Empty : tag.Substring(eq + 1).Trim().Trim('"', '\'');
							links.Add(new TMP_LinkInfo { linkId = id, linkTextfirstCharacterIndex = chars.Count });
							openLink = links.Count - 1;
						}
						else if (tag == "/link" && openLink >= 0)
						{
							var l = links[openLink];
							l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
							links[openLink] = l;
							openLink = -1;
						}
						i = end;
						continue;
					}
				}
				var ci = new TMP_CharacterInfo { character = c, isVisible = !char.IsWhiteSpace(c) };
				if (c == '\n') { chars.Add(ci); line++; x = 0f; continue; }
				// This wraps at any character rather than at word breaks as TMP does: with
				// fontSize 20 (char width 10) and a rect 35 wide, x is 30 after three characters,
				// 30 + 10 > 35, so the fourth starts the next line.
				if (x > 0f && r.width > 0f && x + cw > r.width) { line++; x = 0f; }
				ci.bottomLeft = new Vector3(r.xMin + x, r.yMax - (line + 1) * lh);
				ci.topRight = new Vector3(r.xMin + x + cw, r.yMax - line * lh);
				if (ci.isVisible) { ci.vertexIndex = visible * 4; visible++; }
				x += cw;
				chars.Add(ci);
			}
			if (openLink >= 0)
			{
				var l = links[openLink];
				l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
				links[openLink] = l;
			}
			var colors = new Color32[visible * 4];
			Color32 c32 = color;
			for (int i = 0; i < colors.Length; i++) colors[i] = c32;
			info.characterInfo = chars.ToArray();
			info.characterCount = chars.Count;
			info.linkInfo = links.ToArray();
			info.linkCount = links.Count;
			info.lineCount = chars.Count == 0 ? 0 : line + 1;
			info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
			m_textInfo = info;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
		protected TextMeshProUGUI() { }
	}

	public static class TMP_TextUtilities
	{
		/// <summary>The index of the link whose characters contain the screen position, or -1.</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			Vector2 local;
			if (text == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out local)) return -1;
			TMP_TextInfo info = text.textInfo;
			for (int i = 0; i < info.linkCount; i++)
			{
				TMP_LinkInfo link = info.linkInfo[i];
				for (int j = 0; j < link.linkTextLength; j++)
				{
					TMP_CharacterInfo ci = info.characterInfo[link.linkTextfirstCharacterIndex + j];
					if (local.x >= ci.bottomLeft.x && local.x <= ci.topRight.x && local.y >= ci.bottomLeft.y && local.y <= ci.topRight.y) return i;
				}
			}
			return -1;
		}
	}
}
