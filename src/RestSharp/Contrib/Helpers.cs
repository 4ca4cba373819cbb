/*
 * Holds the invariant culture in one static field for culture-neutral formatting.
 */
using System.Globalization;

namespace RestSharp.Contrib
{
    internal class Helpers
    {
        public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
    }
}
