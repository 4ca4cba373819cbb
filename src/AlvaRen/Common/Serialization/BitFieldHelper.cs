/*
 * Stores flags in a byte array: bit i lives in byte i / 8, at position i % 8 counted from the
 * least significant bit.
 */
namespace AlvaRen.Common.Serialization
{
    public class BitFieldHelper
    {
        public static byte[] Create(int bitsLength)
        {
            // Rounds up to whole bytes: 9 bits need 8 / 8 + 1 = 2 bytes, and 8 bits need 7 / 8 + 1
            // = 1.
            int arrayLength = (bitsLength - 1) / 8 + 1;
            return new byte[arrayLength];
        }

        public static void SetBit(int index, byte[] bitField, bool value)
        {
            int arrayIndex = index / 8;
            int arrayBitIndex = index % 8;
            if (value)
            {
                byte mask = (byte)(1 << arrayBitIndex);
                bitField[arrayIndex] |= mask;
            }
            else
            {
                // The complemented mask clears only the chosen bit and leaves the other seven
                // untouched.
                byte mask = unchecked((byte)~(1 << arrayBitIndex));
                bitField[arrayIndex] &= mask;
            }
        }

        public static bool GetBit(int index, byte[] bitField)
        {
            int arrayIndex = index / 8;
            int arrayBitIndex = index % 8;
            byte mask = (byte)(1 << arrayBitIndex);

            return (bitField[arrayIndex] & mask) != 0;
        }
    }
}
