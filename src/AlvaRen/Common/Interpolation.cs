using System;

namespace AlvaRen.Common
{
    /// <summary>
    /// Piecewise-linear lookup through (xs[i], ys[i]) points sorted by ascending x. Outside the
    /// first and last x the end values are held.
    /// </summary>
    public class Interpolation
    {
        private readonly float[] xs;
        private readonly float[] ys;

        public Interpolation(float[] xs, float[] ys)
        {
            if (xs == null || ys == null || xs.Length != ys.Length || xs.Length == 0)
            {
                throw new ArgumentException("Interpolation needs as many x as y values, at least one");
            }
            this.xs = xs;
            this.ys = ys;
        }

        /// <summary>
        /// With points (0, 0) and (10, 5), 4 gives 2, -3 gives 0 and 12 gives 5.
        /// </summary>
        public float Get(float x)
        {
            int last = this.xs.Length - 1;
            if (x <= this.xs[0])
            {
                return this.ys[0];
            }
            if (x >= this.xs[last])
            {
                return this.ys[last];
            }

            // Binary search for the segment xs[low] <= x < xs[low + 1].
            int low = 0;
            int high = last;
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                if (this.xs[middle] <= x)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            float width = this.xs[high] - this.xs[low];
            if (width <= 0f)
            {
                return this.ys[high];
            }
            return this.ys[low] + (this.ys[high] - this.ys[low]) * (x - this.xs[low]) / width;
        }
    }
}
