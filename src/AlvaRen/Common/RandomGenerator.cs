namespace AlvaRen.Common
{
    /// <summary>
    /// Deterministic linear congruential generator, so the same seed always gives the same sequence
    /// on every machine.
    /// </summary>
    public class RandomGenerator
    {
        // Constants (based on glibc)
        private const int Multiplier = 1103515245;
        private const int Increment = 12345;
        private const int Modulus = 2147483647; // 2^31 - 1

        // Current seed
        private int seed;

        // Constructor with seed initialization
        public RandomGenerator(int seed)
        {
            this.seed = seed;
        }

        // Generate next random number (integer)
        public int NextLCG()
        {
            // The multiplication wraps in unchecked int arithmetic, and % can then yield a
            // negative value.
            seed = (Multiplier * seed + Increment) % Modulus;
            // Masking with 2^31 - 1 clears the sign bit, so the result is in [0, 2^31 - 1].
            return seed & Modulus;
        }

        // Generate a random double between 0 and 1
        public double NextUniformDouble()
        {
            return (double)NextLCG() / Modulus;
        }

        // Generate a random float between 0 and 1
        public float NextUniformFloat()
        {
            return (float)NextLCG() / Modulus;
        }
    }

}
