/*
 * Holds eight local corner points of a box and a second array with those corners rotated by a
 * quaternion and moved to a world position. Callers pass a new pose to Update and then read
 * RotatedPoints.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class BoxCollider3D
    {
        public const int PointsCount = 8;

        private readonly Vector3[] points = new Vector3[PointsCount];

        /// <summary>
        /// Copies the given corners, so later changes to the caller's array do not move the box. A
        /// null array, or one without exactly eight points, logs a warning and leaves every corner
        /// at zero.
        /// </summary>
        public BoxCollider3D(Vector3[] points)
        {
            this.RotatedPoints = new Vector3[PointsCount];

            if (points == null || points.Length != PointsCount)
            {
                Debug.LogWarning("Wrong points for 3d box collider!");
                return;
            }

            System.Array.Copy(points, this.points, PointsCount);
            System.Array.Copy(points, this.RotatedPoints, PointsCount);

            this.Update(Vector3.zero, Quaternion.identity);
        }

        public Vector3 Position { get; private set; }

        public Vector3[] RotatedPoints { get; private set; }

        /// <summary>
        /// Each corner is rotated about the local origin first and then offset. For example, corner
        /// (1,0,0) with a 90° yaw and position (5,0,0) gives (5,0,-1).
        /// </summary>
        public void Update(Vector3 position, Quaternion quaternion)
        {
            this.Position = position;

            for (int i = 0; i < PointsCount; ++i)
            {
                this.RotatedPoints[i] = position + quaternion * this.points[i];
            }
        }
    }
}
