// Stand-in for UnityEngine (engine, not rebuilt): textures and sprites. Pixels set are kept and read back;
// nothing is drawn. LoadImage reads only the image size from the header (no pixels are decoded).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D makes its pixel array lazily and clones it before the first write when another
	/// texture owns it. GetPixel applies the wrap mode, while the block getters and setters check
	/// bounds instead. LoadImage sets only size and format from a PNG or JPEG header, so the pixels
	/// read back as default colours afterwards, unlike Unity, which decodes them.
	/// </summary>
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		protected int m_Width, m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
	}

	public sealed class Texture2D : Texture
	{
		Color[] m_Pixels;
		Texture2D m_PixelsOwner;

		// blank placeholder (missing art)
		Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Width = width;
			m_Height = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }
		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width can't be set"); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height can't be set"); } }

		// copy-on-write, so a clone made by Instantiate doesn't share its pixels with the original
		Color[] Writable()
		{
			if (m_Pixels == null) m_Pixels = new Color[m_Width * m_Height];
			else if (!ReferenceEquals(m_PixelsOwner, this)) m_Pixels = (Color[])m_Pixels.Clone();
			m_PixelsOwner = this;
			return m_Pixels;
		}

		int Wrap(int v, int size)
		{
			if (size <= 0) return 0;
			switch (wrapMode)
			{
				case TextureWrapMode.Repeat: return ((v % size) + size) % size;
				case TextureWrapMode.Mirror:
					int period = size * 2, m = ((v % period) + period) % period;
					return m < size ? m : period - 1 - m;
				default: return v < 0 ? 0 : v >= size ? size - 1 : v;
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Pixels == null || m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Writable()[y * m_Width + x] = color;
		}

		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
				throw new ArgumentException("Texture rectangle is out of bounds");
			var result = new Color[blockWidth * blockHeight];
			if (m_Pixels != null)
				for (int j = 0; j < blockHeight; j++)
					Array.Copy(m_Pixels, (y + j) * m_Width + x, result, j * blockWidth, blockWidth);
			return result;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null) throw new ArgumentNullException("colors");
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: size of data to be filled was larger than the size of data provided");
			if (x < 0 || y < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height) throw new ArgumentException("Texture rectangle is out of bounds");
			var pixels = Writable();
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, pixels, (y + j) * m_Width + x, blockWidth);
		}

		public void Apply() { }

		/// <summary>Takes the size from a PNG or JPEG header; pixels are not decoded.</summary>
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		/// <summary>
		/// markNonReadable is ignored here, unlike Unity, where true drops the CPU copy so the
		/// pixels can no longer be read back.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			m_Pixels = null;
			if (!ReadSize(data, out w, out h, out bool png))
			{
				// as Unity: an unreadable image becomes an 8x8 placeholder and the call fails
				m_Width = m_Height = 8;
				return false;
			}
			m_Width = w;
			m_Height = h;
			format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			return true;
		}

		static bool ReadSize(byte[] d, out int w, out int h, out bool png)
		{
			w = h = 0;
			png = false;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				png = true;
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					if (marker == 0xFF) { i++; continue; }
					int len = (d[i + 2] << 8) | d[i + 3];
					bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (sof)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
		}

		public int depth { get; set; }
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;

		// blank placeholder (missing art)
		Sprite()
		{
			m_Texture = new Texture2D(2, 2);
			m_Rect = new Rect(0f, 0f, 2f, 2f);
			m_Pivot = new Vector2(1f, 1f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) throw new ArgumentNullException("texture");
			var s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Rect textureRect { get { return m_Rect; } }
		/// <summary>In pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get { return m_Pivot; } }
		public Bounds bounds
		{
			get
			{
				Vector2 size = new Vector2(m_Rect.width, m_Rect.height) / m_PixelsPerUnit;
				Vector2 center = (new Vector2(m_Rect.width, m_Rect.height) * 0.5f - m_Pivot) / m_PixelsPerUnit;
				return new Bounds(center, new Vector3(size.x, size.y, 0f));
			}
		}
	}
}
