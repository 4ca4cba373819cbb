/*
 * Packs three angles into one 32-bit int and unpacks them. x goes in bits 0–9 scaled by 2.5, y in
 * bits 10–21 scaled by 11, and z in bits 22–31 scaled by 2.5. Each is rounded to an integer and
 * masked to its width.
 */
using System;

namespace AlvaRen.Common.Serialization
{
	public class EulerAnglesIntegerEncoder
	{
		public static int Encode(double x, double y, double z)
		{
			int encoded = TruncateSingle(x, 10, 2.5);
			int encoded2 = TruncateSingle(y, 12, 11.0);
			int encoded3 = TruncateSingle(z, 10, 2.5);

			encoded |= encoded2 << 10;
			encoded |= encoded3 << 22;

			return encoded;
		}

		public static void Decode(int encoded, out double x, out double y, out double z)
		{
			x = RecoverSingle(encoded, 10, 0, 2.5);
			y = RecoverSingle(encoded, 12, 10, 11.0);
			z = RecoverSingle(encoded, 10, 22, 2.5);
		}

		private static int TruncateSingle(double angle, int bitCount, double multiplier)
		{
			// For example, x = 10 gives round(25) = 25, which fits in 10 bits and decodes as 25 /
			// 2.5 = 10. Values above 1023 / 2.5 = 409.2 lose their high bits.
			int intBits = (int)Math.Round(angle * multiplier);
			int mask = CreateMask(bitCount);
			return intBits & mask;
		}

		private static double RecoverSingle(int encoded, int bitCount, int offset, double multiplier)
		{
			// The mask is shifted to the field's offset, and the math is done in uint so the top
			// field at bit 22 shifts down without sign extension.
			uint mask = (uint)(CreateMask(bitCount) << offset);
			uint x = (uint)encoded;
			uint bits = x & mask;
			return (bits >> offset) / multiplier;
		}

		private static int CreateMask(int bitCount)
		{
			// 32 is special-cased because C# masks the shift count to five bits, so 1 << 32 would
			// be 1 and the mask would become 0.
			return bitCount == 32 ? -1 : (1 << bitCount) - 1;
		}
	}
}
