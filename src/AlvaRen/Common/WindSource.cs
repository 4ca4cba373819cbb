/*
 * Holds random sinusoid parameters for one wind source, identified by Id, which is -1 when the
 * source is built without one. Generate fills the list from a generator seeded with the given
 * value, so the same seed and count reproduce the same parameters.
 */
using System;
using System.Collections.Generic;

namespace AlvaRen.Common
{
    public class WindSource
    {
        public List<WindSourceSinusoid> WindSourceSinusoids = new List<WindSourceSinusoid>();
        public int Id = -1;

        public WindSource()
        {
            this.Id = -1;
        }

        public WindSource(int id)
        {
            this.Id = id;
        }

        public void Generate(int numSinusoids, int seed)
        {
            // Zero or negative counts still yield one sinusoid.
            if (numSinusoids < 1)
            {
                numSinusoids = 1;
            }
            RandomGenerator randomGenerator = new RandomGenerator(seed);
            // Generate appends without clearing the list. Each sinusoid draws four values in a
            // fixed order, so reordering the draws changes every value for a given seed.
            for (int iSinusoid = 0; iSinusoid < numSinusoids; iSinusoid++)
            {
                WindSourceSinusoid sinusoid = new WindSourceSinusoid();
                sinusoid.PeriodWindSpeed = randomGenerator.NextUniformFloat();
                sinusoid.PhaseWindSpeed = randomGenerator.NextUniformFloat();
                sinusoid.PeriodWindDirection = randomGenerator.NextUniformFloat();
                sinusoid.PhaseWindDirection = randomGenerator.NextUniformFloat();
                WindSourceSinusoids.Add(sinusoid);
            }
        }

        public WindSourceSinusoid Get(int index)
        {
            return this.WindSourceSinusoids[index];
        }

        public override String ToString()
        {
            String serialized = String.Empty;
            int numSinusoids = this.WindSourceSinusoids.Count;
            for (int iSinusoid = 0; iSinusoid < numSinusoids; iSinusoid++)
            {
                WindSourceSinusoid sinusoid = this.WindSourceSinusoids[iSinusoid];
                // Each entry is followed by " | ", including the last one.
                serialized += sinusoid.ToString() + " | ";
            }
            return serialized;
        }
    }
}
