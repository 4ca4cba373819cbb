/*
 * Keeps two lists of collision points, downwind and upwind, as child GameObjects under a shared
 * parent transform, in the editor as well as at runtime. Each pass resizes the object array to
 * match its list, then copies positions one way or the other. Positions flow from the objects into
 * the list while edit is on, and from the list into the objects while it is off. RecalculatePoints
 * must run before UpdatePoints, which does nothing until the sizes match. Selected objects draw
 * the points as gizmo spheres joined into a closed loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draw points for water collisions
/// </summary>
[System.Serializable]
[ExecuteInEditMode]
public class DrawCollisions : MonoBehaviour
{
    [Tooltip("The collision points list DownWind")]
    public List<Vector3> PointsDownWind;
    [Tooltip("The collision points list UpWind")]
    public List<Vector3> PointsUpWind;

    public enum PointsType
    {
        upWind = 0,
        downWind = 1
    }

    public PointsType pointsType = PointsType.downWind;         //to distinguish between upWind and downWind collisionPoints (same script).

    [Range(0f, 1f)]
    public float vertexSize = 0.5f;

    public GameObject[] collisionPointsDownWind;
    public GameObject[] collisionPointsUpWind;
    /// <summary>
    /// On, dragged point objects write their rounded local positions into the list; off, the list
    /// positions the objects, and the shaping options below are switched off.
    /// </summary>
    public bool edit;
    public bool xSymmetry;
    public bool setYValue;
    [Range(0f, 1f)]
    public float yValue;
    public bool inversePointsZ;
    public bool reverseYZAxis;
    public Transform parent;
    public bool showAtOrigin;
    /// <summary>
    /// One-shot flag, cleared after every UpdatePoints pass that reaches its loop.
    /// </summary>
    public bool resetAllPoints;

    //root Name for the newly instanciate collision Points
    private string m_colPointName = "m_cp";
    /// <summary>
    /// Name of the child of transform.root that UpdatePoints looks up, or creates, when parent is
    /// null.
    /// </summary>
    [HideInInspector]
    public string colPointParentName = "collisionPoints";

    public Transform GetParent()
    {
        return parent;
    }

    public void SetParent(Transform parent)
    {
        this.parent = parent;
    }
    /// <summary>
    /// pointsType picks the single list processed each frame; UpdateAll processes both.
    /// </summary>
    public void Update()
    {
        switch (pointsType)
        {
            case PointsType.downWind:
                collisionPointsDownWind = RecalculatePoints(collisionPointsDownWind, PointsDownWind);
                UpdatePoints(collisionPointsDownWind, PointsDownWind);
                break;
            case PointsType.upWind:
                collisionPointsUpWind = RecalculatePoints(collisionPointsUpWind, PointsUpWind);
                UpdatePoints(collisionPointsUpWind, PointsUpWind);
                break;
        }
    }

    public void UpdateAll()
    {
        collisionPointsDownWind = RecalculatePoints(collisionPointsDownWind, PointsDownWind);
        UpdatePoints(collisionPointsDownWind, PointsDownWind);
        collisionPointsUpWind = RecalculatePoints(collisionPointsUpWind, PointsUpWind);
        UpdatePoints(collisionPointsUpWind, PointsUpWind);
    }

    /// <summary>
    /// Needs parent set, since it is read without a check. The array still holds the destroyed
    /// entries, but Unity's destroyed objects compare equal to null, so UpdatePoints recreates them
    /// at the list positions.
    /// </summary>
    public void RefreshPoints()
    {
        // Children are walked from the last one back, so destroying them skips none; UpdateAll
        // then runs once after the loop.
        for (int c = parent.childCount - 1; c >= 0; c--)
        {
            Transform trans = parent.GetChild(c);
            if (trans.name.Contains(m_colPointName))
            {
                DestroyImmediate(trans.gameObject);
            }
        }

        UpdateAll();
    }

    /// <summary>
    /// We draw gizmos (Red for DownWind and Blue for Upwind)
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        switch (pointsType)
        {
            case PointsType.downWind:
                // Drawing indexes the array and the list by the same i, so it waits until their
                // sizes match.
                if (collisionPointsDownWind == null || collisionPointsDownWind.Length != PointsDownWind.Count || GetParent() == null)
                {
                    return;
                }

                DrawCollisionPoints(collisionPointsDownWind, PointsDownWind, Color.red);
                break;
            case PointsType.upWind:
                if (collisionPointsUpWind == null || collisionPointsUpWind.Length != PointsUpWind.Count || GetParent() == null)
                {
                    return;
                }

                DrawCollisionPoints(collisionPointsUpWind, PointsUpWind, Color.blue);
                break;
        }
    }

    /// <summary>
    /// Function for drawingsphere and line for the points
    /// </summary>
    private void DrawCollisionPoints(GameObject[] collisionPoints, List<Vector3> Points, Color colorPoints)
    {
        for (int i = 0; i < collisionPoints.Length; i++)
        {
            //sphere for points
            Gizmos.color = colorPoints;
            if (collisionPoints[i] != null)
            {
                Gizmos.DrawSphere(collisionPoints[i].transform.position, vertexSize);
            }

            //line from points
            if (i < collisionPoints.Length - 1)
            {
                if (showAtOrigin)
                {
                    Gizmos.color = colorPoints;
                    Gizmos.DrawLine(Points[i], Points[i + 1]);
                }

                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(collisionPoints[i].transform.position, collisionPoints[i + 1].transform.position);
            }
            else
            {
                if (showAtOrigin)
                {
                    Gizmos.color = colorPoints;
                    Gizmos.DrawLine(Points[i], Points[0]);
                }

                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(collisionPoints[i].transform.position, collisionPoints[0].transform.position);
            }
        }
    }

    /// <summary>
    /// We check if the array have the same size that the array Points (IF not we create a new array) 
    /// </summary>
    /// <returns>The collision points.</returns>
    private GameObject[] RecalculatePoints(GameObject[] collisionPoints, List<Vector3> Points)
    {
        // On a size mismatch the old objects are destroyed. When the list has at least two
        // entries, a fresh all-null array of the list's size is returned for UpdatePoints to fill.
        // Example: 3 objects and a list grown to 4 gives a new GameObject[4]. Otherwise the old
        // array is returned.
        if (collisionPoints == null || collisionPoints.Length != Points.Count)
        {
            if (collisionPoints != null && collisionPoints.Length != Points.Count)
            {
                foreach (var point in collisionPoints)
                {
                    DestroyImmediate(point);
                }
            }

            if (Points != null && Points.Count >= 2)
            {
                return new GameObject[Points.Count];
            }
        }

        return collisionPoints;
    }

    /// <summary>
    /// If we want to edit (evrytime we change the index) we update the position with points in the inspector
    /// If we don't want to edit : when we change the index we update the position of the points to the previous value (because we don't save it)
    /// </summary>
    private void UpdatePoints(GameObject[] collisionPoints, List<Vector3> Points)
    {
        if (collisionPoints == null || collisionPoints.Length != Points.Count)
        {
            return;
        }

        // At least two points are needed for a loop.
        if (Points.Count < 2 || collisionPoints.Length < 2)
        {
            return;
        }

        //if no parent we instanciate it
        if (parent == null)
        {
            // Transform.Find with a plain name searches only the root's direct children.
            parent = transform.root.Find(colPointParentName);

            if (parent == null)
            {
                GameObject parentObj = new GameObject();
                parentObj.transform.parent = transform.root;
                parentObj.name = colPointParentName;
                parent = parentObj.transform;
            }
        }

        for (int i = 0; i < collisionPoints.Length; i++)
        {
            if (collisionPoints[i] == null)
            {
                collisionPoints[i] = new GameObject();
                collisionPoints[i].name = m_colPointName + i;
                collisionPoints[i].transform.parent = (parent != null) ? parent : transform;
                // New objects start at their list value in the parent's local space.
                collisionPoints[i].transform.localPosition = Points[i];
            }

            // Every pass copies the parent's world rotation and local scale onto the point.
            collisionPoints[i].transform.rotation = parent.rotation;
            collisionPoints[i].transform.localScale = parent.localScale;

            //reset all points to zero
            if (resetAllPoints)
            {
                Points[i] = Vector3.zero;
            }

            //set Y for all points
            if (setYValue)
            {
                // Sets world y, not local y, before the list reads the local position.
                collisionPoints[i].transform.position = new Vector3(collisionPoints[i].transform.position.x, yValue, collisionPoints[i].transform.position.z);
            }

            if (edit)
            {
                // Rounded to two decimals, so a local x of 1.23456 is stored as 1.23.
                Points[i] = new Vector3((float)Math.Round(collisionPoints[i].transform.localPosition.x, 2), (float)Math.Round(collisionPoints[i].transform.localPosition.y, 2), (float)Math.Round(collisionPoints[i].transform.localPosition.z, 2));
            }
            else
            {
                xSymmetry = false;
                inversePointsZ = false;
                setYValue = false;
                reverseYZAxis = false;
                collisionPoints[i].transform.localPosition = new Vector3((float)Math.Round(Points[i].x, 2), (float)Math.Round(Points[i].y, 2), (float)Math.Round(Points[i].z, 2));
            }

            // These changes move the object after the list was read from it, so the list picks
            // them up next pass. They repeat every pass while the flag stays on: z flips sign each
            // frame.
            if (inversePointsZ && edit)
            {
                InversePointsZ(collisionPoints, i);
            }

            if (reverseYZAxis && edit)
            {
                ReverseYZAxis(collisionPoints, i);
            }

            if (xSymmetry && edit)
            {
                // Zeroing the parent's rotation keeps the world-x mirror in line with the parent's
                // own x axis.
                parent.transform.rotation = Quaternion.identity;
                DrawXSymmetryInArray(collisionPoints, i);
            }
        }

        resetAllPoints = false;
    }

    private void InversePointsZ(GameObject[] collisionPoints, int index)
    {
        // Negates local z, so (1, 2, 3) becomes (1, 2, -3).
        float z = collisionPoints[index].transform.localPosition.z;

        z = z * -1;
        collisionPoints[index].transform.localPosition = new Vector3(collisionPoints[index].transform.localPosition.x, collisionPoints[index].transform.localPosition.y, z);
    }

    private void ReverseYZAxis(GameObject[] collisionPoints, int index)
    {
        // Swaps local y and z, so (1, 2, 3) becomes (1, 3, 2).
        float z = collisionPoints[index].transform.localPosition.z;
        float y = collisionPoints[index].transform.localPosition.y;

        collisionPoints[index].transform.localPosition = new Vector3(collisionPoints[index].transform.localPosition.x, z, y);
    }

    private void DrawXSymmetryInArray(GameObject[] collisionPoints, int index)
    {
        // Only first-half indices act, each mirroring onto index Length-1-index. With 5 points, 0
        // maps to 4 and 1 to 3, and 2 stays put. With a parent at x 0, a point at x -2 puts its
        // mirror at x 2 with the same y and z.
        if (index < collisionPoints.Length / 2)
        {
            int indexInverse = collisionPoints.Length - index - 1;

            //Also needed for the gameObject(indexInverse) to not be null
            if (collisionPoints[indexInverse] == null)
            {
                return;
            }

            float distanceFromParent = parent.transform.position.x - collisionPoints[index].transform.position.x;
            collisionPoints[indexInverse].transform.position = new Vector3(parent.transform.position.x + distanceFromParent, collisionPoints[index].transform.position.y, collisionPoints[index].transform.position.z);
        }
    }
}
