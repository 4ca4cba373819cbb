/*
 * Defines a wind leg kind, with None as the zero default, and a four-field set of sine parameters.
 */
using AlvaRen.Common.Maths;




namespace AlvaRen.Common
{
    public enum WindLegType {
        None = 0,
        Downwind = 1,
        Upwind = 2,
        Reaching = 3
    }

    public struct WindSine
    {
        public float Period;
        public float Amplitude;
        public float Phase;
        public float WaveLength;
    }

}
