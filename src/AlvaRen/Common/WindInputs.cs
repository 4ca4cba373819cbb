/*
 * Holds the wind model's parameters and precomputed data, built once from a WindConfig. The
 * constructor copies the mean wind, then Init copies counts, ratios, sinusoid lists and shadow
 * settings and builds the shadow interpolation tables. CalculateInterpolatedValues derives the
 * speed and direction deltas for the mean wind speed, and InitRandomSources generates seeded
 * sinusoids for each source. Update stores the simulation time and rewrites the boat position into
 * a frame centered on CenterX, CenterY and rotated by WindDirectionMean. WindShadowManager.Compute
 * reads the shadow fields directly.
 */
using System;
using System.Collections.Generic;
using AlvaRen.Common.Config;

namespace AlvaRen.Common
{
    public class WindInputs
    {
        // Config
        public float WindSpeedMean; // meters per second
        public float WindDirectionMean; // world degree, north == 0
        public float TimeSeconds; // time of the simulation
        public float CenterX, CenterY; // bounding box center
        public int NumWindSources; // number of wind source
        public int NumSinusoidsMean; // number of sinusoid for the mean wind (global noise)
        public int NumSinusoidsLocal; // number of sinusoid per wind source (spatial noise)
        public bool HasMeanOscillation; // if the wind global have a non 0 mean oscillation
        public float WindSpeedRatio; // world_wind_speed relative to mesh_wind_speed
        public float WindDirectionRatio; // world_wind_speed relative to mesh_wind_speed
        public float PeriodRatio; // period_spatial relative to period_temporal
        public float WindDirectionOffset; // angle between world north and mesh north

        // Sources
        public float[] OffsetsX; // only x offsets
        /// <summary>
        /// This is the same list object as config.WindOscillations.Local, and Init scales its
        /// periods in place.
        /// </summary>
        public List<WindConfig.Sinusoid> LocalSourcesWindOscillations;
        public List<WindConfig.Sinusoid> MeanWindOscillations;

        // Bassin test
        public float BoatX0Local;
        public float BoatY0Local;

        // Boat test
        public float InterpolatedDeltaWindSpeed; // for NewBoatTest
        public float InterpolatedDeltaWindDirection; // for NewBoatTest

        // Precomputed data
        public List<WindSource> RandomSources;
        public WindSource RandomSourceMeanOcsillations;

        // Wind shadow
        public float[] DeltaApparentWindAngles;
        public float WindShadowScaleFactor;
        public float WindShadowDropOffRate;
        public float WindShadowAngleCutOff;
        public float WindShadowAngleSpread;
        public float WindShadowConeSize;
        public float[] UpwindSpeedRatios;
        public float[] UpwindDirections;
        /// <summary>
        /// The four Interpolation fields share DeltaApparentWindAngles as their argument table;
        /// WindShadowManager.Compute queries them with the mirrored delta apparent wind angle.
        /// </summary>
        public Interpolation UpwindDeltaAwaForWindSpeed;
        public Interpolation UpwindDeltaAwaForWindDirection;
        public float[] DownwindSpeedRatios;
        public float[] DownwindDirections;
        public Interpolation DownwindDeltaAwaForWindSpeed;
        public Interpolation DownwindDeltaAwaForWindDirection;

        /// <summary>
        /// Order matters: InitRandomSources reads NumWindSources, NumSinusoidsLocal and
        /// NumSinusoidsMean, which Init sets, while CalculateInterpolatedValues needs only
        /// WindSpeedMean, which is assigned first.
        /// </summary>
        public WindInputs(WindConfig config)
        {
            // Config
            this.WindSpeedMean = config.WindSpeedMean;
            this.WindDirectionMean = config.WindDirectionMean;

            // config
            Init(config);
            CalculateInterpolatedValues(config);

            // Additional initialization
            InitRandomSources(config.Seed);
        }

        public void Update(float timeSeconds, float boatX0, float boatY0)
        {
            this.TimeSeconds = timeSeconds;

            // Boat
            double radX = WindDirectionMean * Math.PI / 180;
            float cos = (float)Math.Cos(radX);
            float sin = (float)Math.Sin(radX);

            float dx = boatX0 - CenterX;
            float dy = CenterY - boatY0;

            BoatX0Local = dx * cos + dy * sin;
            BoatY0Local = -dx * sin + dy * cos;
        }

        private void Init(WindConfig config)
        {
            // There is one wind source per x offset.
            this.NumWindSources = config.OffsetsX.Count;
            this.NumSinusoidsMean = config.WindOscillations.Mean.Count;
            this.NumSinusoidsLocal = config.WindOscillations.Local.Count;

            this.HasMeanOscillation = config.HasMeanOscillation;

            this.WindSpeedRatio = config.WindSpeedRatio;
            this.WindDirectionRatio = config.WindDirectionRatio;
            this.PeriodRatio = config.PeriodRatio;
            this.WindDirectionOffset = config.WindDirectionOffset;

            this.OffsetsX = config.OffsetsX.ToArray();
            this.LocalSourcesWindOscillations = config.WindOscillations.Local;
            // Sinusoid must be a reference type for these assignments through the foreach variable
            // to compile, so the scaled periods are written back into the config's own objects.
            // Building again from the same config multiplies them by PeriodRatio once more.
            foreach (WindConfig.Sinusoid sinusoid in this.LocalSourcesWindOscillations)
            {
                sinusoid.PeriodMax *= this.PeriodRatio;
                sinusoid.PeriodMin *= this.PeriodRatio;

            }
            this.MeanWindOscillations = config.WindOscillations.Mean;

            this.WindShadowScaleFactor = config.WindShadow.ScaleFactor;
            this.WindShadowDropOffRate = config.WindShadow.DropOffRate;
            this.WindShadowAngleCutOff = config.WindShadow.AngleCutOff;
            this.WindShadowAngleSpread = config.WindShadow.AngleSpread;
            this.WindShadowConeSize = config.WindShadow.ConeSize;
            // This is the angle axis for the shadow tables, ascending from -180 to 180 in steps of
            // 2 near 0 and up to 30 far from it. Each of the four value arrays below has the same
            // 31 entries.
            this.DeltaApparentWindAngles = new float[] { -180, -150, -130, -110, -90, -70, -50, -40, -30, -20, -15, -10, -6, -4, -2, 0, 2, 4, 6, 10, 15, 20, 30, 40, 50, 70, 90, 110, 130, 150, 180 };
            this.UpwindSpeedRatios = new float[] { 0.000f, -0.005343914f, -0.009266217f, -0.011791229f, -0.020f, -0.040f, -0.075f, -0.100f, -0.140f, -0.190f, -0.220f, -0.255f, -0.290f, -0.315f, -0.330f, -0.3355f, -0.335f, -0.324f, -0.3005f, -0.22418155f, -0.1555f, -0.1245f, -0.0845f, -0.057f, -0.035f, -0.005f, 0.010672119f, 0.021f, 0.026f, 0.019f, 0.000f };
            this.UpwindDirections = new float[] { 2.5f, 2.5f, 1.7f, 0, -5, -6.2f, -6.6f, -6.7f, -6.7f, -6.71f, -6.71f, -6.71f, -6.7230096f, -6.7140117f, -6.7f, -6.65f, -6.5f, -6.3f, -6, -5.5f, -4.5f, -3.5f, -2.25f, -1.5f, -1.0359008f, -0.69734305f, -0.4484819f, -0.23962122f, 0, 0.8f, 2.5f };
            this.DownwindSpeedRatios = new float[] { 0.0f, 0.0f, 0.0f, 0.0f, -0.001856477f, -0.012067103f, -0.039914265f, -0.069f, -0.118f, -0.177f, -0.21823533f, -0.262f, -0.31100348f, -0.325f, -0.345f, -0.3717463f, -0.39389935f, -0.4f, -0.38322797f, -0.31100348f, -0.25248092f, -0.21823533f, -0.16605346f, -0.12720427f, -0.09375211f, -0.039914265f, -0.012067103f, -0.001856477f, 0.0f, 0.0f, 0.0f };
            this.DownwindDirections = new float[] { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, -0.01f, -0.2f, -1.66666675f, -2.25f, -2.66666675f, -2.88f, -2.94666672f, -2.98666668f, -3.0f, -2.98666668f, -2.94666672f, -2.88f, -2.66666675f, -2.25f, -1.66666675f, -0.2f, -0.01f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f };

            // shadow customization: linear interpolations
            this.UpwindDeltaAwaForWindSpeed = new Interpolation(this.DeltaApparentWindAngles, this.UpwindSpeedRatios);
            this.UpwindDeltaAwaForWindDirection = new Interpolation(this.DeltaApparentWindAngles, this.UpwindDirections);
            this.DownwindDeltaAwaForWindSpeed = new Interpolation(this.DeltaApparentWindAngles, this.DownwindSpeedRatios);
            this.DownwindDeltaAwaForWindDirection = new Interpolation(this.DeltaApparentWindAngles, this.DownwindDirections);
            
        }

        private void InitRandomSources(int seed)
        {
            // Sources get consecutive seeds. With seed 7 and three sources they use 7, 8 and 9,
            // and the mean-oscillation source takes 10, so the values repeat for a given seed and
            // source count.
            this.RandomSources = new List<WindSource>();
            int randomSeed = seed;
            int numWindSources = this.NumWindSources;
            int numSinusoidsLocal = this.NumSinusoidsLocal;
            for (int iSource = 0; iSource < numWindSources; iSource++)
            {
                WindSource windSource = new WindSource(iSource);
                windSource.Generate(numSinusoidsLocal, randomSeed);
                this.RandomSources.Add(windSource);
                randomSeed += 1;
            }

            // This source is built with the parameterless constructor, so its Id is -1, while each
            // local source carries its index.
            WindSource windSourceMeanOscillations = new WindSource();
            windSourceMeanOscillations.Generate(this.NumSinusoidsMean, randomSeed);
            this.RandomSourceMeanOcsillations = windSourceMeanOscillations;
        }

        private void CalculateInterpolatedValues(WindConfig config)
        {
            // Sorts config.Amplitudes in place by ascending WindSpeed, then scans for the first
            // entry at or above WindSpeedMean.
            List<WindConfig.Amplitude> amplitudes = config.Amplitudes;
            amplitudes.Sort((WindConfig.Amplitude a1, WindConfig.Amplitude a2) =>
            {
                if (a1.WindSpeed < a2.WindSpeed) { return -1; }
                else if (a1.WindSpeed > a2.WindSpeed) { return 1; }
                return 0;
            });
           
            int numAmplitudes = amplitudes.Count;
            float lerp;
            for(int i=0; i < numAmplitudes; i++)
            {
                if (amplitudes[i].WindSpeed >= this.WindSpeedMean)
                {
                    // When the mean is at or below the lowest tabulated speed, the result is
                    // clamped to the first entry.
                    if (i == 0)
                    {
                        this.InterpolatedDeltaWindSpeed = amplitudes[i].DWindSpeed;
                        this.InterpolatedDeltaWindDirection = amplitudes[i].DWindDirection;
                        break;
                    }
                    // The denominator is positive because the previous entry was below the mean.
                    // Example: entries at 10 and 20 with DWindSpeed 2 and 4 and a mean of 15 give
                    // lerp 0.5 and a delta of 3.
                    lerp = (this.WindSpeedMean - amplitudes[i - 1].WindSpeed) / (amplitudes[i].WindSpeed - amplitudes[i - 1].WindSpeed);
                    this.InterpolatedDeltaWindSpeed = amplitudes[i - 1].DWindSpeed + (amplitudes[i].DWindSpeed - amplitudes[i - 1].DWindSpeed) * lerp;
                    this.InterpolatedDeltaWindDirection = amplitudes[i - 1].DWindDirection + (amplitudes[i].DWindDirection - amplitudes[i - 1].DWindDirection) * lerp;
                    break;
                }
                else if (i == numAmplitudes - 1)
                {
                    this.InterpolatedDeltaWindSpeed = amplitudes[i].DWindSpeed;
                    this.InterpolatedDeltaWindDirection = amplitudes[i].DWindDirection;
                    break;
                }
            }
        }

    }
}
