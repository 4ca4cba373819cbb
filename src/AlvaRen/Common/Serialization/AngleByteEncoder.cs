/*
 * Packs a float into one byte as angle × 100 / multiplier + 100 and reverses it, so 0.5 → 150 →
 * 0.5.
 */
namespace AlvaRen.Common.Serialization
{
	public class AngleByteEncoder
	{
		private const float OFFSET = 100;

		public static byte Encode(float angle, float multiplier = 1f)
		{
			return (byte)(angle * OFFSET / multiplier + OFFSET);
		}

		public static float Decode(byte encodedAngle, float multiplier = 1f)
		{
			return (encodedAngle - OFFSET) * multiplier / OFFSET;
		}
	}
}
