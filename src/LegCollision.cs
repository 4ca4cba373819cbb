/*
 * Builds a trigger box at the end of a race leg from positions given by GameplayManager, and
 * invokes a callback when a boat without a BoatIACollision child enters it. Setup sizes, rotates
 * and places the box either across a two-point gate, or at a corner beside it. For a single-point
 * end, it uses the neighbouring legs' averages instead. Each box is first aimed along a direction,
 * then turned 90° on Y so its local x axis runs along that direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class LegCollision : MonoBehaviour
{
    /// <summary>
    /// Replaced only when Setup gets a non-null callback; cleared on destroy.
    /// </summary>
    public Action OnCollisionWithBoat;

    private BoxCollider m_boxCollider;

    #region ENUM

    public enum Side
    {
        Center,
        Gate,
        Bisection,
        Left,
        Right,
        TutoRight,
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Set only to Gate in the two-point center case, or to Left when a single-point Right is
    /// remapped; otherwise it keeps the default Center.
    /// </summary>
    public Side ColliderSide { get; private set; }

    public float RotationY
    {
        get { return transform.eulerAngles.y; }
    }

    #endregion

    #region UNITY_CALLBACKS

    private void OnDestroy()
    {
        OnCollisionWithBoat = null;
    }

    #endregion

    #region PUBLIC_API

    public void Setup(Side side, int legId, float basinSize, Action collisionCallback)
    {
        if (side == Side.Bisection || side == Side.Gate || side == Side.Center)
            side = Side.Center;

        if (collisionCallback != null)
            OnCollisionWithBoat = collisionCallback;

        // Box definition.
        m_boxCollider = GetComponent<BoxCollider>();
        m_boxCollider.isTrigger = true;

        List<Vector3> legStartend = Singleton<GameplayManager>.Instance.GetLegEndPositions(legId);
        // With no end positions the box keeps its previous transform, though the callback and
        // trigger flag are already set.
        if (legStartend == null || legStartend.Count == 0)
            return;

        Vector3 size = m_boxCollider.size;
        Vector3 center = legStartend[0];
        // Both points get the same height, half the box's y size, so the look direction stays
        // horizontal.
        center.y = size.y * 0.5f;

        // Stop here if gate or bisection.
        if (legStartend.Count > 1)
        {
            Vector3 extremity = legStartend[1];
            extremity.y = center.y;

            transform.rotation = Quaternion.LookRotation(extremity - center);

            Vector3 eulerAngles = transform.eulerAngles;
            // After LookRotation aims local z along the line, turning by −90° on Y puts local x
            // along it, which the width below relies on.
            eulerAngles.y -= 90f;
            transform.eulerAngles = eulerAngles;

            // Gate or bisection case.
            if (side == Side.Center)
            {
                // Sets position in middle
                transform.position = (extremity + center) * 0.5f;

                // Sets width
                size.x = Vector3.Distance(center, extremity);
                m_boxCollider.size = size;

                side = ColliderSide = Side.Gate;
            }
            // Corner case.
            else
            {
                // Corner boxes span the basin diagonal, basinSize·√2: basinSize 10 gives about
                // 14.14 and an offset of 7.07, so one end of the box lies at the end point.
                size.x = basinSize * Mathf.Sqrt(2);
                m_boxCollider.size = size;

                float halfSquareDiagnonal = size.x * 0.5f;

                if (side == Side.Left)
                {
                    // The sign for point 0 (Left) or point 1 (Right) picks which way the box turns
                    // by 90°, so it extends perpendicular to the gate line from that point.
                    int yRotationSign = Singleton<GameplayManager>.Instance.GetLegEndPositionYAxisRotationSign(legId, 0);

                    Quaternion rot = Quaternion.Euler(0, yRotationSign * 90f, 0);
                    transform.eulerAngles = eulerAngles + rot.eulerAngles;

                    transform.position = center + (rot * (center - extremity).normalized) * halfSquareDiagnonal;
                }

                if (side == Side.Right)
                {
                    int yRotationSign = Singleton<GameplayManager>.Instance.GetLegEndPositionYAxisRotationSign(legId, 1);

                    Quaternion rot = Quaternion.Euler(0, yRotationSign * 90f, 0);
                    transform.eulerAngles = eulerAngles + rot.eulerAngles;

                    transform.position = extremity + (rot * (extremity - center).normalized) * halfSquareDiagnonal;
                }

                // TutoRight always turns by 270° instead of asking for a sign.
                if(side == Side.TutoRight)
                {
                    Quaternion rot = Quaternion.Euler(0, 270f, 0);
                    transform.eulerAngles = eulerAngles + rot.eulerAngles;

                    transform.position = extremity + (rot * (extremity - center).normalized) * halfSquareDiagnonal;
                }
            }

            name = GetType().ToString() + "_" + side.ToString();
        }

        // Simple end case
        else
        {
            // A single-point end has one corner box, so Right is handled as Left.
            if (side == Side.Right)
            {
                side = Side.Left;
                ColliderSide = Side.Left;
            }

            name = GetType().ToString() + "_" + side.ToString();

            Vector3? extremityPosition = Singleton<GameplayManager>.Instance.GetLegAverageEndPosition(legId + 1);
            Vector3? otherPosition = Singleton<GameplayManager>.Instance.GetLegAverageStartPosition(legId);

            if (extremityPosition.HasValue == false || otherPosition.HasValue == false)
                return;

            Vector3 extremity = extremityPosition.Value;
            extremity.y = center.y;

            Vector3 other = otherPosition.Value;
            other.y = center.y;

            size.x = basinSize * Mathf.Sqrt(2);
            m_boxCollider.size = size;
            float halfSquareDiagnonal = size.x * 0.5f;

            // Reverse of the bisector of the unit vectors toward the next leg's average end and
            // this leg's average start; with those along +x and +z, lookVector is (−0.71, 0,
            // −0.71).
            Vector3 lookVector = (Vector3.zero - (((extremity - center).normalized + (other - center).normalized).normalized));

            transform.rotation = Quaternion.LookRotation(lookVector);

            Vector3 eulerAngles = transform.eulerAngles;
            eulerAngles.y -= 90f;
            transform.eulerAngles = eulerAngles;

            // Left turns the bisector by the signed 90°, TutoRight by the opposite sign, and any
            // other side offsets straight along lookVector.
            if (side == Side.Left)
            {
                int yRotationSign = Singleton<GameplayManager>.Instance.GetLegEndPositionYAxisRotationSign(legId, 0);


                Quaternion rot = Quaternion.Euler(0, yRotationSign * 90f, 0);
                transform.eulerAngles = eulerAngles + rot.eulerAngles;

                transform.position = center + (rot * (Vector3.zero - lookVector)) * halfSquareDiagnonal;
            }
            else
            {
                if (side == Side.TutoRight)
                {
                    int yRotationSign = Singleton<GameplayManager>.Instance.GetLegEndPositionYAxisRotationSign(legId, 0);


                    Quaternion rot = Quaternion.Euler(0, yRotationSign * (-90f), 0);
                    transform.eulerAngles = eulerAngles + rot.eulerAngles;

                    transform.position = center + (rot * (Vector3.zero - lookVector)) * halfSquareDiagnonal;
                }
                else
                {
                    transform.position = center + lookVector * halfSquareDiagnonal;
                }
            }
        }
    }

    #endregion

    #region PRIVATE_METHODS

    private void OnTriggerEnter(Collider other)
    {
        // Skips anything without a Boat component and any boat with a BoatIACollision in its
        // children.
        if (other == null
            || other.gameObject.GetComponent<Boat>() == null
            || other.gameObject.GetComponentInChildren<BoatIACollision>() != null)
            return;

        if (OnCollisionWithBoat != null)
            OnCollisionWithBoat();
    }

    #endregion
}
