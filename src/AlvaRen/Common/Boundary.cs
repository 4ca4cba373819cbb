/*
 * Keeps boats inside an axis-aligned rectangle on the X/Z plane. When a boat's position is outside
 * it, ContainBoat forces the speed to 5 knots and stops rotation. If the heading still points
 * further out, it mirrors the heading across the crossed side so the boat faces back in. The
 * heading is read as an angle from +X toward +Z, with its cosine as the X part and its sine as the
 * Z part.
 */
using System;
using UnityEngine;

namespace AlvaRen.Common
{
    public class Boundary
    {
        readonly float minPositionX, minPositionZ, maxPositionX, maxPositionZ;

        public Boundary(float minPositionX, float minPositionZ, float maxPositionX, float maxPositionZ)
        {
            this.minPositionX = minPositionX;
            this.minPositionZ = minPositionZ;
            this.maxPositionX = maxPositionX;
            this.maxPositionZ = maxPositionZ;
        }

        /// <summary>
        /// Runs every call while the boat is outside, so the speed is pinned to 5 knots until the
        /// position is back in range.
        /// </summary>
        public void ContainBoat(ref BoatState state)
        {
            float angle = state.Rotation.HeadingDegrees;
            float cos = (float)Math.Cos(angle * Mathf.Deg2Rad);
            float sin = (float)Math.Sin(angle * Mathf.Deg2Rad);

            float posX = state.Advance.Position.x;
            float posZ = state.Advance.Position.z;

            // Out of map bondaries ?
            if (posX < minPositionX || posX > maxPositionX || posZ < minPositionZ || posZ > maxPositionZ)
            {
                // Slow the boat
                state.Advance.SpeedKnots = 5f;

                // Stop turning
                state.Rotation.Speed = 0f;

                // Check if the boat not already looking back to the map
                float outputX = cos, outputZ = sin;
                // Only the first matching side is handled per call, so at a corner only one axis
                // is mirrored at a time. Strict sign checks mean a heading already parallel to or
                // pointing into the map is left as is.
                if (state.Advance.Position.x > maxPositionX && cos > 0)
                {
                    outputX *= -1;
                }
                else if (state.Advance.Position.x < minPositionX && cos < 0)
                {
                    outputX *= -1;
                }
                else if (state.Advance.Position.z > maxPositionZ && sin > 0)
                {
                    outputZ *= -1;
                }
                else if (state.Advance.Position.z < minPositionZ && sin < 0)
                {
                    outputZ *= -1;
                }

                // Reverse the boat
                if (cos != outputX || sin != outputZ)
                {
                    float outputAngle = (float)Math.Atan2(outputZ, outputX) * Mathf.Rad2Deg;
                    // Keeps the new heading in (-180, 180], the same range BoatState uses for its
                    // angles.
                    while (outputAngle > 180)
                    {
                        outputAngle -= 360;
                    }
                    while (outputAngle <= -180)
                    {
                        outputAngle += 360;
                    }
                    state.Rotation.HeadingDegrees = outputAngle;
                }
            }
        }
    }
}
