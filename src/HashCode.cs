using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashes that stay the same from one run to the next, unlike string.GetHashCode, so they can
/// name files.
/// </summary>
public static class HashCode
{
	/// <summary>
	/// The first 8 bytes of the SHA-256 of the UTF-8 text, read little-endian. Null counts as "".
	/// </summary>
	public static long GetInt64HashCode(string text)
	{
		using (SHA256 sha = SHA256.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			long value = 0;
			for (int i = 7; i >= 0; i--)
			{
				value = (value << 8) | hash[i];
			}
			return value;
		}
	}
}
