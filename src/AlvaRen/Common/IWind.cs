/*
 * Wind model contract: Run gives WindData for a position and time, and CalculateWindShadows fills
 * the given per-boat shadow dictionary from boat states.
 */
using AlvaRen.Common.Maths;
using System.Collections.Generic;
using AlvaRen.Common.Config;


namespace AlvaRen.Common
{
    public interface IWind
    {
        WindData Run(Vector3D position, float time);
        void CalculateWindShadows(IDictionary<int, BoatState> states, Dictionary<int, WindShadow> windShadows, float maxDistance, BoatConfig boatConfig);
    }

}
