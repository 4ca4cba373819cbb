/*
 * Runs the boat-race physics for one room tick and for two local-player forecasts. The shared wind
 * model is sampled once per boat, shadows between boats are computed into the windShadows
 * dictionary, and then each boat is stepped through one BoatEngine and kept inside the course
 * boundary. The two RunPrediction methods step a copy of the local boat's displayed state with the
 * wind held fixed. RunPredictionWindShadowEffect refills the same windShadows dictionary that Run
 * fills and GetWindShadow reads, so calling it replaces the shadows from the last tick.
 */
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common.Config;

namespace AlvaRen.Common {
    public class Simulation {

        /// <summary>
        /// One engine instance serves the live step, both predictions and GetPolar.
        /// </summary>
        private readonly BoatEngine m_boatEngine = new BoatEngine();
        private readonly IWind wind;
        private readonly Boundary m_boundary;
        private readonly Dictionary<int, WindShadow> windShadows;
        private readonly GameConfig m_gameConfig;
        /// <summary>
        /// Boats farther apart than this are never checked for shadowing. For example, a 10 m
        /// visual hull and a multiplier of 3 give 30 m.
        /// </summary>
        private readonly double m_maxDistanceToApplyWindShadow;
        
        public Simulation(IWind wind, GameConfig gameConfig) {
            // Built once from the configured course size. Every boat stepped in Run is passed
            // through it afterwards.
            m_boundary = new Boundary(0, 0, gameConfig.Course.Size, gameConfig.Course.Size);
            this.wind = wind;
            this.windShadows = new Dictionary<int, WindShadow>();
            this.m_gameConfig = gameConfig;
            this.m_maxDistanceToApplyWindShadow = gameConfig.Boat.General.VisualHullLengthMeters * gameConfig.Wind.WindShadow.HullLengthMultiplier;
        }

        public double MaxDistanceToApplyWindShadow {
            get { return m_maxDistanceToApplyWindShadow; }
        }

        /// <summary>
        /// Returns the shadow stored for the player by the last Run or
        /// RunPredictionWindShadowEffect. When the player has no entry, TryGetValue leaves the
        /// default value, which is returned.
        /// </summary>
        public WindShadow GetWindShadow(int playerID) {
            WindShadow windShadow;
            this.windShadows.TryGetValue(playerID, out windShadow);
            return windShadow;
        }

        /// <summary>
        /// Works in two passes over the same boats. The first pass gives every boat its wind, and
        /// only then can the shadow pass compare boats with fresh values. The second pass applies
        /// shadows and advances physics. Times arrive in milliseconds, so a roomTimeMs of 90500 is
        /// sampled at 90.5 s.
        /// </summary>
        public void Run(IDictionary<int, BoatState> activeBoats, long roomTimeMs, long intervalMs) {
            // -----------------------------------------------------------------------------
            // Run wind
            // -----------------------------------------------------------------------------
            float usefulTimeS = roomTimeMs / 1000f;
            float intervalS = intervalMs / 1000f;
            BoatState state;
            foreach (var tmp in activeBoats) {
                state = tmp.Value;
                // The wind model's x axis receives the boat's z coordinate and its z axis receives
                // the boat's x coordinate.
                var position = new Vector3D(state.Advance.Position.z, 0, state.Advance.Position.x);
                var windData = wind.Run(position, usefulTimeS);

                state.Wind.TwdDegrees = windData.Direction;
                state.Wind.TwsKnots = windData.Speed;

                // Both wind fields get the same unshadowed reading before any shadow is applied in
                // the second pass.
                state.WindWithoutWindShadow.TwdDegrees = windData.Direction;
                state.WindWithoutWindShadow.TwsKnots = windData.Speed;

                state.RecalculateTwa();
            }

            // Clears and refills windShadows for this tick. A boat with no entry afterwards is
            // stepped with its unshadowed wind.
            wind.CalculateWindShadows(activeBoats, windShadows, (float)m_maxDistanceToApplyWindShadow, m_gameConfig.Boat);
            WindShadow windShadow;
            foreach (var tmp in activeBoats) {
                state = tmp.Value;
                if (windShadows.TryGetValue(tmp.Key, out windShadow))
                    state.ApplyWindShadow(windShadow);

                // Boat key 1 switches to the tutorial's AI boat configuration, but only while a
                // tutorial with that configuration is running and more than one user is present.
                // Every other boat uses the game's boat configuration.
                bool useIAConfig = false;
                if (TutorialManager.Instance != null &&
                    TutorialManager.Instance.BoatConfig_IA != null &&
                    TutorialManager.Instance.IsRunning &&
                    Singleton<UsersManager>.Instance.UsersCount > 1 &&
                    tmp.Key == 1
                    ) {

                    useIAConfig = true;
                }

                m_boatEngine.Run(intervalS, ref state, useIAConfig == true ? TutorialManager.Instance.BoatConfig_IA : m_gameConfig.Boat);
                // Containment runs after the physics step, so a step that leaves the course is
                // corrected in the same tick.
                m_boundary.ContainBoat(ref state);
            }
        }

        /// <summary>
        /// Estimates how many seconds the local boat needs to reach the start line. A copy of its
        /// displayed state is advanced with a neutral default action, trim off, and the wind
        /// sampled once at the start time. It returns the simulated time elapsed when the line is
        /// no longer ahead, capped at maxPredictionTimeMs.
        /// </summary>
        public float RunPredictionTimeToLine(long roomTimeInitialMs, long intervalMs = 33, long maxPredictionTimeMs = 30 * 1000) {

            // Params
            User localUser = Singleton<UsersManager>.Instance.LocalUser;
            Boat boat = localUser.BoatData.BoatObject;
            Plane plane = Singleton<GameplayManager>.Instance.StartPlane.Value;

            // Vars
            Vector3 start = Vector3.zero;
            Vector3 fStart = Vector3.zero;
            Ray ray = new Ray();
            float raycastDist = 0;
            float outValue;
            long iniMaxPredictionTimeMs = maxPredictionTimeMs;
            BoatState state = new BoatState(localUser.BoatData.DisplayedState);

            var windData = wind.Run(new Vector3D(state.Advance.Position.z, 0, state.Advance.Position.x), roomTimeInitialMs / 1000f);
            state.Wind.TwdDegrees = windData.Direction;
            state.Wind.TwsKnots = windData.Speed;
            state.WindWithoutWindShadow.TwdDegrees = windData.Direction;
            state.WindWithoutWindShadow.TwsKnots = windData.Speed;
            state.Action.CopyFrom(new BoatAction());
            state.RecalculateTwa();
            state.Action.Trim = false;
            state.IsSimulatedBoat = true;

            bool outOfBounds = false;
            int counter = 0;
            // The probe point sits 5% beyond the boat's most forward point, so the line test is
            // made just ahead of the bow.
            Vector3 boatToFront = boat.BoatMostForwardPoint * 1.05f;
            // The condition is checked before each step. With a positive limit at least one step
            // always runs, and with a limit of zero or less the result is 0.
            while (maxPredictionTimeMs > 0 && !outOfBounds) {

                counter++;
                m_boatEngine.Run(intervalMs / 1000f, ref state, m_gameConfig.Boat);

                fStart.x = state.Advance.Position.z;
                fStart.z = state.Advance.Position.x;
                start = fStart + boatToFront;

                // The ray uses the live boat's forward direction, not a direction taken from the
                // simulated state.
                ray = new Ray(start, boat.BoatForward);
                // Unity's Plane.Raycast returns false when the ray is parallel to the plane or the
                // plane lies behind the ray start. Either case ends the loop as reaching the line.
                if (plane.Raycast(ray, out raycastDist) == false) {
                    outOfBounds = true;
                }

                // Continue loop!
                maxPredictionTimeMs -= intervalMs;
            }

            // The step that reaches the line is counted. For example, stopping after 40 steps of
            // 33 ms gives 1320 ms, which returns 1.32 s.
            outValue = (float)((iniMaxPredictionTimeMs - maxPredictionTimeMs) / 1000d);
            return outValue;
        }


        /// <summary>
        /// Estimates how much the current wind shadow changes the local boat's speed. Two copies of
        /// the displayed state, one with the shadow and one without, are advanced the same steps
        /// under the same fixed wind sample. Their speed difference in knots is returned, so a
        /// negative value means the shadowed copy is slower.
        /// </summary>
        public float RunPredictionWindShadowEffect(long roomTimeInitialMs, long intervalMs = 33, long maxPredictionTimeMs = 5 * 1000) {
            // Params
            User localUser = Singleton<UsersManager>.Instance.LocalUser;

            // Vars
            BoatState state = new BoatState(localUser.BoatData.DisplayedState);
            BoatState stateWithoutWindShadow = new BoatState(localUser.BoatData.DisplayedState);

            var windData = wind.Run(new Vector3D(state.Advance.Position.z, 0, state.Advance.Position.x), roomTimeInitialMs / 1000f);
            // Uses every active boat from BoatStatesManager and overwrites the dictionary shared
            // with Run.
            wind.CalculateWindShadows(Singleton<BoatStatesManager>.Instance.ActiveBoatStates, windShadows, (float)m_maxDistanceToApplyWindShadow, m_gameConfig.Boat);
            WindShadow windShadow = GetWindShadow(Singleton<UsersManager>.Instance.LocalUser.Id);
            state.Action.Trim = false;
            state.IsSimulatedBoat = true;
            state.Wind.TwdDegrees = windData.Direction;
            state.Wind.TwsKnots = windData.Speed;
            state.ApplyWindShadow(windShadow);

            if (state.Wind.TwsKnots != state.WindWithoutWindShadow.TwsKnots)
                Debug.Log("difference is " + (state.Wind.TwsKnots - state.WindWithoutWindShadow.TwsKnots));

            stateWithoutWindShadow.Wind.TwdDegrees = windData.Direction;
            stateWithoutWindShadow.Wind.TwsKnots = windData.Speed;
            stateWithoutWindShadow.WindWithoutWindShadow.TwdDegrees = windData.Direction;
            stateWithoutWindShadow.WindWithoutWindShadow.TwsKnots = windData.Speed;
            stateWithoutWindShadow.Action.Trim = false;
            stateWithoutWindShadow.IsSimulatedBoat = true;

            int counter = 0;
            float intervalSeconds = intervalMs / 1000f;

            while (maxPredictionTimeMs > 0) {
                counter++;
                m_boatEngine.Run(intervalSeconds, ref state, m_gameConfig.Boat);
                m_boatEngine.Run(intervalSeconds, ref stateWithoutWindShadow, m_gameConfig.Boat);

                // Continue loop!
                maxPredictionTimeMs -= intervalMs;
                roomTimeInitialMs += intervalMs;
            }

            // The difference is read only after the last step, not averaged over the run.
            return state.Advance.SpeedKnots - stateWithoutWindShadow.Advance.SpeedKnots;
        }

        /// <summary>
        /// Samples target speed for each whole true wind angle from 0 to 180 degrees inclusive,
        /// which gives 181 entries, at one integer wind speed.
        /// </summary>
        public float[] GetPolar(BoatConfig boatConfig, int windSpeed, bool isGennaker) {
            float[] result = new float[181];
            for (int i = 0; i < 181; i++) {
                result[i] = m_boatEngine.Sails.GetTargetSpeed(boatConfig, i, windSpeed, isGennaker);
            }
            return result;
        }
    }
}
