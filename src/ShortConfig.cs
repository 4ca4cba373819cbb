/*
 * Converts boat sail and trim tables, stored as value arrays indexed by whole degrees of true wind
 * angle from 0 to 180, into editable AnimationCurves and back. SetCurveForValuesOverTwa reduces a
 * table to fewer keys within a tolerance. ApplyValuesOverTwaToBoatSetup samples a curve at each
 * degree into a new 181-entry array. The nested classes apply this to each VPP of the jib and
 * gennaker and to the trim ratio curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShortConfig
{
	[Serializable]
	public class SailsSetup
	{
		[Serializable]
		public class SailSetup
		{
			[Serializable]
			public class VppSetup
			{
				public float SpeedRefKnots = 0;
                public AnimationCurve SpeedKnotsOverTwaDegrees = new AnimationCurve();

				public VppSetup()
				{
				}

				public VppSetup(GSBoatConfig.SailSetup.VppSetup vpp)
				{
					SpeedKnotsOverTwaDegrees = new AnimationCurve();
					// Speed curves are simplified with a 0.05 tolerance, while the trim curve
					// below uses 0.025.
					ShortConfig.SetCurveForValuesOverTwa(ref SpeedKnotsOverTwaDegrees, vpp.SpeedKnotsOverTwaDegrees, 0.05f);

					SpeedRefKnots = vpp.SpeedRefKnots;
				}

				public GSBoatConfig.SailSetup.VppSetup ToGSBoatConfig()
				{
					GSBoatConfig.SailSetup.VppSetup vpp = new GSBoatConfig.SailSetup.VppSetup();
					vpp.SpeedRefKnots = SpeedRefKnots;

					ShortConfig.ApplyValuesOverTwaToBoatSetup(ref vpp.SpeedKnotsOverTwaDegrees, SpeedKnotsOverTwaDegrees);
					return vpp;
				}
			}

            public List<VppSetup> Vpps = new List<VppSetup>();

			public SailSetup()
			{
			}

			public SailSetup(GSBoatConfig.SailSetup sail)
			{
				// A null Vpps list gives an empty list, and null entries are skipped, so the
				// result can hold fewer VPPs than the source.
				int vppsCount = sail.Vpps != null ? sail.Vpps.Count : 0;
                Vpps = new List<VppSetup>();
				for (int i = 0; i < vppsCount; ++i)
				{
					var vpp = sail.Vpps[i];
					if (null != vpp)
					{
						Vpps.Add(new VppSetup(vpp));
					}
				}
			}

			public GSBoatConfig.SailSetup ToGSBoatConfig(GSBoatConfig.SailSetup.Types type)
			{
				GSBoatConfig.SailSetup sail = new GSBoatConfig.SailSetup();
				sail.Type = type;
				sail.Vpps = new List<GSBoatConfig.SailSetup.VppSetup>();

				// Each VPP curve is resampled to 181 values by VppSetup.ToGSBoatConfig.
				int vppsCount = Vpps != null ? Vpps.Count : 0;
				for (int i = 0; i < vppsCount; ++i)
				{
					sail.Vpps.Add(Vpps[i].ToGSBoatConfig());
				}

				return sail;
			}
		}

        public SailSetup Jib = new SailSetup();
        public SailSetup Gennaker = new SailSetup();

		public SailsSetup()
		{
		}

		public SailsSetup(GSBoatConfig.SailsSetup sails)
		{
			Jib = new SailSetup(sails.Jib);
			Gennaker = new SailSetup(sails.Gennaker);
		}
	}

	[Serializable]
	public class TrimSetup
	{
        public AnimationCurve RatioMutiplicatorOverTwa = new AnimationCurve();

		public TrimSetup()
		{
		}

		public TrimSetup(GSBoatConfig.TrimSetup trim)
		{
			// Keys are added to the field's initial empty curve.
			ShortConfig.SetCurveForValuesOverTwa(ref RatioMutiplicatorOverTwa, trim.RatioMutiplicatorOverTwa, 0.025f);
		}

		/// <summary>
		/// Only the curve is kept here, so the caller must supply the damping and speed ratio.
		/// </summary>
		public GSBoatConfig.TrimSetup ToGSBoatConfig(float accelerationDampening, float decelerationDampening, float speedRatio)
		{
            var trim = new GSBoatConfig.TrimSetup(false);
            ShortConfig.ApplyValuesOverTwaToBoatSetup(ref trim.RatioMutiplicatorOverTwa, RatioMutiplicatorOverTwa);
            trim.AccelerationDamping = accelerationDampening;
            trim.SpeedRatio = speedRatio;
			trim.DecelerationDamping = decelerationDampening;

            return trim;
        }
	}

    public SailsSetup Sails = new SailsSetup();
    public TrimSetup Trim = new TrimSetup();

    /// <summary>
    /// valuesOverTwa needs at least 181 entries because indices 0 and 180 are read; keys are added
    /// to the passed curve without clearing it first.
    /// </summary>
    public static void SetCurveForValuesOverTwa(ref AnimationCurve curve, float[] valuesOverTwa, float tolerance = 0)
    {
        var keyFrames = new List<Vector2>();
        // Only the interior angles 1 through 179 go to the simplifier; both ends are added as
        // fixed keys later.
        for (float index = 1; index < 180; ++index)
        {
            keyFrames.Add(new Vector2(index, valuesOverTwa[(int)index]));
        }

        List<int> cleanKeyFramesIndices = new List<int>();
        // Simplify fills the index list with the points kept within the tolerance. Example: for a
        // table that is linear in angle, only the points at 1 and 179 would remain.
        LineUtility.Simplify(keyFrames, tolerance, cleanKeyFramesIndices);
        int pointCount = cleanKeyFramesIndices.Count;

        // Keys are added at 0, then at each kept point, then at 180.
        curve.AddKey(0, valuesOverTwa[0]);
        for (int index = 0; index < pointCount; ++index)
        {
            curve.AddKey(keyFrames[cleanKeyFramesIndices[index]].x, keyFrames[cleanKeyFramesIndices[index]].y);
        }
        curve.AddKey(180, valuesOverTwa[180]);

        // RemoveKey(1) runs first, so pointCount - 1 then points at the last kept point. Example:
        // keys 0, 1, 90, 179, 180 with pointCount 3 lose 1 and then 179, leaving 0, 90 and 180.
        if (curve.length > 3)
        {
            curve.RemoveKey(1);
            curve.RemoveKey(pointCount - 1);
        }
    }

    public static void ApplyValuesOverTwaToBoatSetup(ref float[] valuesOverTwa, AnimationCurve curve)
    {
        // A new 181-entry array replaces the caller's reference; example: entry 45 holds
        // curve.Evaluate(45).
        valuesOverTwa = new float[181];

        for (float index = 0; index <= 180; ++index)
        {
            valuesOverTwa[(int)index] = curve.Evaluate(index);
        }
    }
}
