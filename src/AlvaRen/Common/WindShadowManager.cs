/*
 * Estimates how one boat disturbs the wind at a given point. Compute turns the caster's true wind
 * and speed into an apparent wind direction and measures the angle and distance from the test
 * point to the caster. It looks up the upwind and downwind delta tables in WindInputs, blends and
 * scales them by cone and distance factors, and returns the resulting speed and direction as a
 * WindShadow. Each call also overwrites the static HullLengthMeters from the boat config.
 */
using System;
using System.Text;
using UnityEngine;
using AlvaRen.Common.Config;

namespace AlvaRen.Common
{
    public struct WindShadow{
        public float Tws;
        public float Twd;
        public float DeltaTws;
        public float DeltaTwd;
        public float DeltaTwdPercent;
        public float DeltaTwsPercent;
        public override String ToString(){
            String deltaTxt = String.Format("Wind : {0:0.0}, {1:0.0} // Delta : {2:0.0}, {3:0.0} // Delta% : {4:0.0}, {5:0.0}"
                                            , this.Tws, this.Twd, this.DeltaTws, this.DeltaTwd
                                            , this.DeltaTwsPercent, this.DeltaTwdPercent);
            return deltaTxt;
        }
    }

    public class WindShadowManager{
        
        public static StringBuilder DebugSb = null;
        
        public static double HullLengthMeters; // device setup on bassin
        
        public WindShadowManager()
        {
        }

        public static WindShadow Compute(Vector3D testPosition, BoatState shadowCaster, BoatConfig boatConfig, WindInputs inputs){
            WindShadowManager.HullLengthMeters = boatConfig.General.VisualHullLengthMeters;
            WindShadow shadow = new WindShadow();            

            //////////////////////////////////////bateauSource//////////////////////////////////////////////////////

            float twaDegrees = shadowCaster.Wind.TwaDegrees;
            float TwaRad = shadowCaster.Wind.TwaDegrees * Mathf.Deg2Rad;
            double absTwaDegrees = twaDegrees >= 0 ? twaDegrees : -twaDegrees;
            float sign = twaDegrees >= 0 ? 1 : -1;

            // Apparent wind
            float deltaWindAngle;
            // The along-track component is boat speed plus the true wind projected on the track.
            // Atan2 with the cross-track part gives the apparent angle in radians, and the
            // division by Deg2Rad turns it into degrees.
            float alongTrackWindKnots = shadowCaster.Advance.SpeedKnots + shadowCaster.Wind.TwsKnots * (float)Math.Cos(TwaRad);
            float absAlongTrackWindKnots = (alongTrackWindKnots >= 0 ? alongTrackWindKnots : -alongTrackWindKnots);
            if (absAlongTrackWindKnots < 0.0001f)
            {
                deltaWindAngle = 90 * sign;
            }
            else
            {
                deltaWindAngle = Mathf.Atan2(shadowCaster.Wind.TwsKnots * Mathf.Sin(TwaRad), alongTrackWindKnots);
            }
            deltaWindAngle /= Mathf.Deg2Rad;

            // The world apparent wind direction is TwdDegrees minus TwaDegrees plus that angle,
            // wrapped into 0..360.
            float apparentWindAngle = shadowCaster.Wind.TwdDegrees - twaDegrees + deltaWindAngle;

            while (apparentWindAngle > 360)
            {
                apparentWindAngle -= 360;
            }
            while (apparentWindAngle < 0)
            {
                apparentWindAngle += 360;
            }

            // Delta AWA
            float distanceToBoat = Vector3D.Distance(testPosition, shadowCaster.Advance.Position);
            // This is the angle toward the caster, from Atan2 of the z and x differences. When
            // both points round to the same hundredth in x and in z, it is fixed at 180 instead.
            float angleShadowSourcePoint = (float)(Math.Round(-testPosition.x * 100.0) == Math.Round(-shadowCaster.Advance.Position.x * 100.0)
                                        && Math.Round(testPosition.z * 100.0) == Math.Round(shadowCaster.Advance.Position.z * 100.0) ? 180.0 : 57.29577951308232 * Math.Atan2((double)shadowCaster.Advance.Position.z - testPosition.z, -(-(double)shadowCaster.Advance.Position.x) + -testPosition.x));
            float deltaAWA = apparentWindAngle - angleShadowSourcePoint;
            while (deltaAWA < -180) deltaAWA += 360;
            while (deltaAWA > 180) deltaAWA -= 360;
            // Mirroring lets port and starboard share one side of the tables: with TWA 30 a delta
            // of 20 becomes -20, with TWA -30 it stays 20, and with TWA 0 it is unchanged.
            deltaAWA = deltaAWA * (twaDegrees != 0 ? -sign : 1);

            // Shadow calculation
            float lengthBoat = (float)WindShadowManager.HullLengthMeters * inputs.WindShadowScaleFactor;
            // The full effect applies within the scaled hull length, then 1 - exp(-rate / excess
            // distance). For a length of 10, a drop-off of 5 and a distance of 15 this is 1 -
            // e^-1, about 0.63, and it falls toward 0 farther out.
            float distanceCoeff = distanceToBoat <= lengthBoat ? 1 : (float)(1.0 - Math.Exp(-inputs.WindShadowDropOffRate / (distanceToBoat - lengthBoat)));

            // linear interpo
            float deltaTwsUp  = inputs.UpwindDeltaAwaForWindSpeed.Get(deltaAWA);
            float deltaTwsDown = inputs.DownwindDeltaAwaForWindSpeed.Get(deltaAWA);
            float deltaTwdDown = inputs.DownwindDeltaAwaForWindDirection.Get(deltaAWA);
            float deltaTwdUp = inputs.UpwindDeltaAwaForWindDirection.Get(deltaAWA);

            // wind standardized
            float angleNormalized = (float)(0.5 * (1 + Math.Tanh((absTwaDegrees - inputs.WindShadowAngleCutOff) / inputs.WindShadowAngleSpread)));
            
            float deltaTws = deltaTwsDown * angleNormalized + (1 - angleNormalized) * deltaTwsUp;

            // latCone is the squared apparent angle over ConeSize, and angCone is half the angle
            // from 180 over ConeSize; each is capped at 1.
            float latCone = deltaWindAngle / inputs.WindShadowConeSize;
            latCone *= latCone;
            float angCone = (float)(0.5 * (180.0 - absTwaDegrees) / inputs.WindShadowConeSize);
            latCone = latCone > 1 ? 1 : latCone;
            angCone = angCone > 1 ? 1 : angCone;

            float totalCone = distanceCoeff * latCone;

            shadow.DeltaTwsPercent = deltaTws * totalCone;
            shadow.DeltaTws = deltaTws * shadowCaster.Wind.TwsKnots * totalCone;
            shadow.DeltaTwd = deltaTwdDown * angleNormalized + (1 - angleNormalized) * deltaTwdUp;
            // Below 145 degrees of |TWA| the direction delta uses the lateral cone, otherwise
            // distanceCoeff times angCone; sign restores the caster's side.
            shadow.DeltaTwd = absTwaDegrees < 145 ? shadow.DeltaTwd * totalCone * sign : shadow.DeltaTwd * distanceCoeff * angCone * sign;

            // if delta is too small don't apply it
            if (Math.Abs(shadow.DeltaTwsPercent) < 0.03f)
                shadow.DeltaTwsPercent = 0;
            if (Math.Abs(shadow.DeltaTwd) < 0.15f)
                shadow.DeltaTwd = 0;

            shadow.Tws = shadowCaster.Wind.TwsKnots + shadow.DeltaTws;
            shadow.Twd = shadowCaster.Wind.TwdDegrees + shadow.DeltaTwd;
            
            while (shadow.Twd < 0)
            {
                shadow.Twd += 360;
            }
            while (shadow.Twd > 360)
            {
                shadow.Twd -= 360;
            }
            return shadow;
        }

        
    }
}
