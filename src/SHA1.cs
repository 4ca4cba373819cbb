using System.Text;

/// <summary>
/// SHA-1 digest of a text (UTF-8 bytes) as hexadecimal, used for the web-service checksums.
/// </summary>
public static class SHA1
{
	public static string Hash(string input, bool isLowerCase)
	{
		byte[] digest = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));

		string format = isLowerCase ? "x2" : "X2";
		StringBuilder builder = new StringBuilder(digest.Length * 2);
		for (int i = 0; i < digest.Length; ++i)
		{
			builder.Append(digest[i].ToString(format));
		}
		return builder.ToString();
	}
}
