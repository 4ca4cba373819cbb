/*
 * Models true wind over the course as a mean plus oscillations. A main WindHelper adds course-wide
 * sine oscillations to the mean. One WindHelper per random source then adds a travelling wave that
 * depends on time and the local Y position, and places that source at a cross-course position
 * XSecondI. Run sorts the sources by that position and interpolates speed and direction linearly
 * between the two neighbours around the query x. Outside the span it uses the nearest end source.
 * CalculateWindShadows picks, for each boat, the strongest shadow cast by nearby boats.
 */
using System;
using System.Collections.Generic;
using AlvaRen.Common.Config;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace AlvaRen.Common {

    /// <summary>
    /// The constructor replaces NaN inputs with 0, so a bad sample yields zero rather than
    /// propagating NaN.
    /// </summary>
    public struct WindData {

        public float Speed;
        public float Direction;

        public WindData(float speed, float direction) {
            Speed = float.IsNaN(speed) ? 0 : speed;
            Direction = float.IsNaN(direction) ? 0 : direction;
        }

        public override string ToString() {
            return "Wind data, Speed: " + Speed + ", Direction: " + Direction;
        }
    }

    /// <summary>
    /// Holds the per-sinusoid values a source supplies. The period fields scale between a
    /// sinusoid's PeriodMin and PeriodMax, the phase fields are in cycles, and WindLCorr scales the
    /// wavelength.
    /// </summary>
    public struct WindSourceSinusoid {

        public float PeriodWindSpeed;
        public float PhaseWindSpeed;
        public float PeriodWindDirection;
        public float PhaseWindDirection;
        public float WindLCorr;

        public override string ToString() {
            return "PeriodWindSpeed : " + PeriodWindSpeed
                + ", PhaseWindSpeed : " + PhaseWindSpeed
                + ", PeriodWindDirection : " + PeriodWindDirection
                + ", PhaseWindDirection : " + PhaseWindDirection
                + ", WindLCorr : " + WindLCorr;
        }
    }

    public class Wind : IWind {

        public int currentSeed;

        WindData overallWind;
        WindInputs inputs;

        /// <summary>
        /// Helpers are added only when the pool is shorter than the source count and are reused
        /// otherwise.
        /// </summary>
        List<WindHelper> windHelpersPool;
        WindHelper mainWindHelper;
        WindHelper tmpLocalSource;
        WindHelper tmpLastLocalSource;

        /// <summary>
        /// Set by the first non-negative call to Run. It is never cleared inside this class, so
        /// both the main helper and nbWindHelpers are fixed after that call.
        /// </summary>
        bool isInit;
        int nbWindHelpers;
        
        public Wind(WindConfig config) {
            inputs = new WindInputs(config);
            overallWind = new WindData() { Direction = config.WindDirectionMean, Speed = config.WindSpeedMean};

            windHelpersPool = new List<WindHelper>();
            mainWindHelper = new WindHelper();

            isInit = false;
        }

        public WindData GetOverallWind() {
            return overallWind;
        }

        public WindInputs Inputs {
            get { return inputs; }
        }

        /// <summary>
        /// Unity 2D vectors are read with y as the course z coordinate.
        /// </summary>
        public WindData Run(Vector2 unityPosition, float time) {
            return Run(new Vector3D(unityPosition.x, 0, unityPosition.y), time);
        }

        public WindData Run(Vector3 unityPosition, float time) {
            return Run(new Vector3D(unityPosition.x, 0, unityPosition.z), time);
        }

        /// <summary>
        /// Only x and z are used, and height is ignored.
        /// </summary>
        public WindData Run(Vector3D position, float time) {
            return Run(position.x, position.z, time);
        }

        WindData Run(float x, float y, float time) {

            // A negative time returns zero speed and direction without updating inputs or helpers.
            if (time < 0) return new WindData(0, 0);

            // Must run first, because the time and local coordinates it updates feed every helper
            // computation below.
            inputs.Update(time, x, y);

            // The main helper must be initialised before the sources, because InitAsSpecificSource
            // reads its RWindSpeed. The main helper's oscillations are evaluated only here, at
            // this first call's time, and later calls build on those stored values.
            if (!isInit) {
                mainWindHelper.InitAsMain(inputs);
                nbWindHelpers = inputs.RandomSources.Count;
                for (int i = 0; i < nbWindHelpers; i++) {
                    if (windHelpersPool.Count <= i)
                        windHelpersPool.Add(new WindHelper());
                    windHelpersPool[i].InitAsSpecificSource(inputs, mainWindHelper, i);
                }
                isInit = true;
            }
            for (int i = 0; i < nbWindHelpers; i++) {
                windHelpersPool[i].UpdateAsSpecificSource(inputs, mainWindHelper, i);
            }

            // Sorts the sources by XSecondI ascending. After a swap, i -= 2 plus the loop increment
            // rechecks the previous pair. Each source's R values move with its XSecondI.
            for (int i = 0; i < nbWindHelpers; i++) {
                if (i > 0) {
                    var windHelper2 = windHelpersPool[i];
                    var windHelper1 = windHelpersPool[i - 1];

                    if (windHelper2.XSecondI < windHelper1.XSecondI) {

                        var swap = windHelper1.XSecondI;
                        windHelpersPool[i - 1].XSecondI = windHelper2.XSecondI;
                        windHelpersPool[i].XSecondI = swap;
                        (windHelper1.RWindSpeed, windHelper2.RWindSpeed) = (windHelper2.RWindSpeed, windHelper1.RWindSpeed);
                        (windHelper1.RWindDirection, windHelper2.RWindDirection) = (windHelper2.RWindDirection, windHelper1.RWindDirection);

                        i -= 2;
                    }
                }
            }
            // Direction accumulates source offsets on top of the mean, while speed is taken whole
            // from the sources.
            float returnedWindSpeed = 0;
            var returnedWindDirection = inputs.WindDirectionMean;

            int i2 = 0;
            int i3;
            bool isSet = false;
            for (int i = 0; i < nbWindHelpers; i++) {
                tmpLocalSource = windHelpersPool[i];
                // A source's position relative to the course centre, rounded down to whole units
                // so neighbouring positions compare as integers.
                i3 = (int)Math.Floor(tmpLocalSource.XSecondI - inputs.CenterX);
                // Interpolates linearly between the previous source at i2 and this one at i3. For
                // example, i2 = 100, i3 = 300 and x = 150 give a weight of 0.25 for this source
                // and 0.75 for the previous one. The weight divides an integer gap by a float x,
                // so the division is in floating point.
                if (isSet && x > i2 && x <= i3) {
                    var correc = (x - i2) / (i3 - i2);
                    var correc2 = (i3 - x) / (i3 - i2);
                    returnedWindSpeed = correc * tmpLocalSource.RWindSpeed + correc2 * tmpLastLocalSource.RWindSpeed;
                    returnedWindDirection += correc * tmpLocalSource.RWindDirection + correc2 * tmpLastLocalSource.RWindDirection;
                    break;
                }
                tmpLastLocalSource = tmpLocalSource;
                i2 = i3;
                isSet = true;
            }
            // No bracketing pair was found, or the blend produced NaN, or an interpolated speed of
            // exactly zero occurred. The nearest end source is then used: the last one when x lies
            // beyond it, otherwise the first. With no sources, isSet stays false and the result is
            // zero speed at the mean direction.
            if (returnedWindSpeed == 0 && isSet || float.IsNaN(returnedWindSpeed)) {
                var edgeSource = x > i2 && isSet ? tmpLastLocalSource : windHelpersPool[0];
                returnedWindSpeed = edgeSource.RWindSpeed;
                returnedWindDirection += edgeSource.RWindDirection;
            }

            // A negative direction is shifted up by 360 once, then the configured direction offset
            // is added.
            return new WindData(returnedWindSpeed, (returnedWindDirection < 0 ? returnedWindDirection + 360 : returnedWindDirection) + inputs.WindDirectionOffset);
        }
        
        /// <summary>
        /// For every boat, every other boat within maxDistance is checked for shadowing. A boat on
        /// an earlier leg is skipped while both boats share the same upwind state. Only the shadow
        /// with the largest absolute DeltaTws is kept.
        /// </summary>
        public void CalculateWindShadows(IDictionary<int, BoatState> states, Dictionary<int, WindShadow> windShadows, float maxDistance, BoatConfig boatConfig) {
            windShadows.Clear();

            BoatState state, otherState;
            WindShadow calculatedWindShadow, newWindShadow;
            int nbActiveBoats = states.Count;

            // Index i of the key list is paired with index i of the value list to recover each
            // boat's key.
            var tmpKeys = new List<int>(states.Keys);
            var tmpValues = new List<BoatState>(states.Values);

            for (int i = 0; i < nbActiveBoats; i++) {
                bool hasWindShadow = false;
                var key = tmpKeys[i];
                state = tmpValues[i];

                // Starts from zero, and the comparison below is strict. A boat whose candidate
                // shadows all have a DeltaTws of 0 gets no dictionary entry.
                calculatedWindShadow = new WindShadow() { DeltaTws = 0 };
                for (int j = 0; j < nbActiveBoats; j++) {
                    if (i == j) continue;
                    otherState = tmpValues[j];

                    var distance = Vector3D.Distance(state.Advance.Position, otherState.Advance.Position);
                    if (distance > maxDistance) continue;
                    if (otherState.LegIndex < state.LegIndex && otherState.Wind.IsUpwind == state.Wind.IsUpwind) continue;

                    newWindShadow = WindShadowManager.Compute(state.Advance.Position, otherState, boatConfig, inputs);
                    if (Math.Abs(newWindShadow.DeltaTws) > Math.Abs(calculatedWindShadow.DeltaTws)) {
                        calculatedWindShadow = newWindShadow;
                        hasWindShadow = true;
                    }
                }
                if (hasWindShadow) windShadows[key] = calculatedWindShadow;
            }
        }
    }

    /// <summary>
    /// Accumulates one wind component. As the main helper, it holds the mean wind plus course-wide
    /// oscillations. As a source, it holds the main values plus a travelling wave, along with that
    /// source's cross-course position.
    /// </summary>
    public class WindHelper {

        /// <summary>
        /// XPrimeI is the source's configured x offset. XSecondI is that offset shifted by the
        /// source's direction at the current local Y, and Wind.Run sorts on XSecondI.
        /// </summary>
        public float XPrimeI;
        public float XSecondI;

        public float RWindSpeed;
        public float RWindDirection;

        public List<WindSine> WindSpeeds;
        int WindSpeedsCount;

        public List<WindSine> WindDirections;
        int WinDirectionsCount;

        int sinusoidsCount;
        List<WindConfig.Sinusoid> sinuoids;
        
        public WindHelper() {
        }

        /// <summary>
        /// Builds one speed sine and one direction sine per mean oscillation, reusing existing list
        /// entries by index. It then sets RWindSpeed to the mean plus oscillations and
        /// RWindDirection to an offset from the mean.
        /// </summary>
        public void InitAsMain(WindInputs inputs) {
            if (WindSpeeds == null) WindSpeeds = new List<WindSine>();
            if (WindDirections == null) WindDirections = new List<WindSine>();

            XPrimeI = 0;
            XSecondI = 0;

            sinuoids = inputs.MeanWindOscillations;
            var sinSource = inputs.RandomSourceMeanOcsillations;

            WindSine windSine;
            WindSine windSine2;
            var nbSinusoids = sinuoids.Count;
            var countWindSpeeds = WindSpeeds.Count;
            var countWindDirections = WindDirections.Count;
            var windSpeedMeanMeterPerSecond = inputs.WindSpeedMean * Constants.KnotsMs;

            for (int i = 0; i < nbSinusoids; i++) {

                if (i >= countWindSpeeds) {
                    windSine = new WindSine();
                    WindSpeeds.Add(windSine);
                } else {
                    windSine = WindSpeeds[i];
                }
                var sinuoid = sinuoids[i];
                // The period is placed between the sinusoid's bounds by the source's fraction. For
                // example, bounds 60 and 180 with a fraction of 0.5 give 120.
                windSine.Period = sinuoid.PeriodMin + (sinuoid.PeriodMax - sinuoid.PeriodMin) * sinSource.Get(i).PeriodWindSpeed;
                windSine.Amplitude = inputs.InterpolatedDeltaWindSpeed * sinuoid.WindSpeedCorr;
                windSine.Phase = sinSource.Get(i).PhaseWindSpeed;

                // The wavelength is the period times the mean wind in m/s. That wind is reduced by
                // the product of the sinusoid's and the source's WindLCorr.
                var lWindMeanMeter = windSpeedMeanMeterPerSecond * (1 - sinuoid.WindLCorr * sinSource.Get(i).WindLCorr);
                windSine.WaveLength = windSine.Period * lWindMeanMeter;
                WindSpeeds[i] = windSine;

                if (i >= countWindDirections) {
                    windSine2 = new WindSine();
                    WindDirections.Add(windSine2);
                } else {
                    windSine2 = WindDirections[i];
                }
                windSine2.Period = sinuoid.PeriodMin + (sinuoid.PeriodMax - sinuoid.PeriodMin) * sinSource.Get(i).PeriodWindDirection;
                windSine2.Amplitude = inputs.InterpolatedDeltaWindDirection * sinuoid.WindDirectionCorr;
                windSine2.Phase = sinSource.Get(i).PhaseWindDirection;
                windSine2.WaveLength = windSine2.Period * lWindMeanMeter;
                WindDirections[i] = windSine2;
            }
            // Without mean oscillation, speed stays at the mean and the direction offset stays 0.
            RWindSpeed = inputs.WindSpeedMean;
            RWindDirection = 0;

            if (inputs.HasMeanOscillation) {
                for (int i = 0; i < nbSinusoids; i++) {
                    // Each term is amplitude times sin(2π(t/period + phase)), with the phase
                    // measured in whole cycles.
                    RWindSpeed += WindSpeeds[i].Amplitude * (float)Math.Sin((inputs.TimeSeconds / WindSpeeds[i].Period + WindSpeeds[i].Phase) * 2 * Math.PI);
                    RWindDirection += WindDirections[i].Amplitude * (float)Math.Sin((inputs.TimeSeconds / WindDirections[i].Period + WindDirections[i].Phase) * 2 * Math.PI);
                }
            }
            while (countWindSpeeds > nbSinusoids) {
                WindSpeeds.RemoveAt(countWindDirections - 1);
            }
            while (countWindDirections > nbSinusoids) {
                WindDirections.RemoveAt(countWindDirections - 1);
            }
        }

        /// <summary>
        /// Prepares this source's sines from the local oscillation settings. The counts are stored
        /// in fields because UpdateAsSpecificSource loops over sinusoidsCount entries of both
        /// lists, so this must run first.
        /// </summary>
        public void InitAsSpecificSource(WindInputs inputs, WindHelper mainWindHelper, int sourceIndex) {
            if (WindSpeeds == null) WindSpeeds = new List<WindSine>();
            if (WindDirections == null) WindDirections = new List<WindSine>();

            XPrimeI = 0;
            XSecondI = 0;

            sinuoids = inputs.LocalSourcesWindOscillations;
            var sinSource = inputs.RandomSources[sourceIndex];

            WindSine windSine;
            WindSine windSine2;
            sinusoidsCount = sinuoids.Count;
            WindSpeedsCount = WindSpeeds.Count;
            WinDirectionsCount = WindDirections.Count;
            // Wavelengths here scale with the main helper's speed, converted from knots to m/s,
            // rather than with the configured mean.
            var windSpeedMeterPerSecond = mainWindHelper.RWindSpeed * Constants.KnotsMs;

            for (int i = 0; i < sinusoidsCount; i++) {

                if (i >= WindSpeedsCount) {
                    windSine = new WindSine();
                    WindSpeeds.Add(windSine);
                } else {
                    windSine = WindSpeeds[i];
                }

                var sinSourceValue = sinSource.Get(i);
                var sinuoid = sinuoids[i];
                windSine.Period = sinuoid.PeriodMin + (sinuoid.PeriodMax - sinuoid.PeriodMin) * sinSourceValue.PeriodWindSpeed;
                windSine.Amplitude = inputs.InterpolatedDeltaWindSpeed * sinuoid.WindSpeedCorr;
                windSine.Phase = sinSourceValue.PhaseWindSpeed;
                var lWindMeanMeter = windSpeedMeterPerSecond * (1 - sinuoid.WindLCorr * sinSourceValue.WindLCorr);
                windSine.WaveLength = windSine.Period * lWindMeanMeter;
                WindSpeeds[i] = windSine;

                if (i >= WinDirectionsCount) {
                    windSine2 = new WindSine();
                    WindDirections.Add(windSine2);
                } else {
                    windSine2 = WindDirections[i];
                }
                windSine2.Period = sinuoid.PeriodMin + (sinuoid.PeriodMax - sinuoid.PeriodMin) * sinSourceValue.PeriodWindDirection;
                windSine2.Amplitude = inputs.InterpolatedDeltaWindDirection * sinuoid.WindDirectionCorr;
                windSine2.Phase = sinSourceValue.PhaseWindDirection;
                windSine2.WaveLength = windSine2.Period * lWindMeanMeter;
                WindDirections[i] = windSine2;
            }
        }

        /// <summary>
        /// Recomputed on every Wind.Run call. It starts from the main helper's values and adds
        /// waves whose phase also falls with local Y, so a pattern travels along that axis over
        /// time.
        /// </summary>
        public void UpdateAsSpecificSource(WindInputs inputs, WindHelper mainWindHelper, int sourceIndex) {
            RWindSpeed = mainWindHelper.RWindSpeed;
            RWindDirection = mainWindHelper.RWindDirection;

            WindSource sinSource = inputs.RandomSources[sourceIndex];
            WindSine windSine, windSine2;
            for (int i = 0; i < sinusoidsCount; i++) {
                windSine = WindSpeeds[i];
                windSine2 = WindDirections[i];
                RWindSpeed = RWindSpeed + windSine.Amplitude * (float)Math.Sin((inputs.TimeSeconds / windSine.Period - inputs.BoatY0Local / windSine.WaveLength + windSine.Phase) * 2 * Math.PI);
                RWindDirection = RWindDirection + windSine2.Amplitude * (float)Math.Sin((inputs.TimeSeconds / windSine2.Period - inputs.BoatY0Local / windSine2.WaveLength + windSine2.Phase) * 2 * Math.PI);
            }
            while (WindSpeedsCount > sinusoidsCount) {
                WindSpeeds.RemoveAt(WinDirectionsCount - 1);
            }
            while (WinDirectionsCount > sinusoidsCount) {
                WindDirections.RemoveAt(WinDirectionsCount - 1);
            }

            // Looked up by the source's Id, not by its pool index.
            XPrimeI = inputs.OffsetsX[sinSource.Id];
            // A direction offset moves the source sideways in proportion to Y. For example,
            // BoatY0Local = 100 and 10° give tan ≈ 0.176, which shifts the source by about 17.6.
            XSecondI = XPrimeI + inputs.BoatY0Local * (float)System.Math.Tan(RWindDirection * Math.PI / 180f);
        }
    }
}
