/*
 * Rebuilds a UTF-8 string from the pixel data of one configured UI image's texture.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Img : MonoBehaviour
{
	public string Get(int i)
	{
		Image image = (i < this.m_ims.Length) ? this.m_ims[i] : null;
		if (image == null)
		{
			return null;
		}
		Texture2D texture2D = image.mainTexture as Texture2D;
		if (texture2D == null)
		{
			return null;
		}
		int width = texture2D.width;
		int height = texture2D.height;
		Color32 color;
		List<byte> sequence = new List<byte>();
		bool finished = false;
		// Pixels are read column by column (x outer, y inner) until the first pixel with alpha 0.
		// Red is always taken, green when alpha is odd, and blue when alpha is 254 or 255; so
		// alpha 255 gives r, g, b, 254 gives r, b, and 2 gives r only.
		for (int i2 = 0; i2 < width && !finished; i2++)
		{
			for (int j = 0; j < height; j++)
			{
				// GetPixel needs the texture to be readable from script.
				color = texture2D.GetPixel(i2, j);
				if (color.a == 0)
				{
					finished = true;
					break;
				}
				sequence.Add(color.r);
				if (color.a % 2 != 0)
				{
					sequence.Add(color.g);
				}
				if (color.a > 253)
				{
					sequence.Add(color.b);
				}
			}
		}
		byte[] bytes = sequence.ToArray();
		return Encoding.UTF8.GetString(bytes);
	}

	[SerializeField]
	private Image[] m_ims;
}
