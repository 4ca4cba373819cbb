/*
 * Supplies a wind that is the same everywhere and at every time, with speed 25 and direction 0 in
 * WindData's (speed, direction) order. Every shadow method either does nothing or returns a new
 * WindShadow.
 */
using System.Collections.Generic;

namespace AlvaRen.Common {
    public class StaticWind : IWind {

        public StaticWind() {
        }

        /// <summary>
        /// Leaves the dictionary untouched. With this wind, Simulation.Run applies no new shadows.
        /// </summary>
        public void CalculateWindShadows(IDictionary<int, BoatState> states, Dictionary<int, WindShadow> windShadows, float maxDistance, Config.BoatConfig boatConfig) {
        }

        public WindShadow CalculateVirtualWindShadows(BoatState virtualEmitter, BoatState virtualRecepter, Config.BoatConfig boatConfig) {
            return new WindShadow();
        }

        public WindShadow CalculateSingleWindShadows(IDictionary<int, BoatState> states, BoatState virtualRecepter, float maxDistance, Config.BoatConfig boatConfig) {
            return new WindShadow();
        }

        public WindData Run(Vector3D position, float time) {
            return new WindData(25, 0);
        }
    }
}
