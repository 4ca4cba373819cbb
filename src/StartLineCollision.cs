/*
 * Builds a trigger box on a leg's start line, or beside it, from two points, and calls a callback
 * when a qualifying boat enters. Setup takes the points from GameplayManager's leg start, falling
 * back to the previous leg's end. When legId is negative, it takes them from HiddenDoorTuto
 * instead, so −1 maps to door 0 and −2 to door 1. The Center box spans the line; the Left and
 * Right boxes extend outward from its ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class StartLineCollision : MonoBehaviour
{
    public Action OnCollisionWithBoat;

    private BoxCollider m_boxCollider;

    #region ENUM

    public enum Side
    {
        Center,
        Left,
        Right,
        Hidden,
    }

    #endregion

    #region PROPERTIES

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

    /// <summary>
    /// When true, only boats with a BoatIACollision child trigger the callback; when false, only
    /// boats without one.
    /// </summary>
    public bool IA_only = false;
    #region PUBLIC_API

    public void Setup(Side side, float basinSize, Action collisionCallback, int legId = 0)
    {
        name = GetType().ToString() + "_" + side.ToString();

        if (collisionCallback != null)
            OnCollisionWithBoat = collisionCallback;

        // Box definition.
        m_boxCollider = GetComponent<BoxCollider>();
        m_boxCollider.isTrigger = true;

        List<Vector3> legStartend = Singleton<GameplayManager>.Instance.GetLegStartPositions(legId);
        if (legStartend == null)
            legStartend = Singleton<GameplayManager>.Instance.GetLegEndPositions(legId - 1);

        if (legId < 0)
        {
            legStartend = HiddenDoorTuto.Instance.GetHiddenDoor(-legId-1, basinSize);
        }

        // Indexing needs at least two points; the hidden-door path supplies exactly two.
        Vector3 leftHalf = legStartend[0];
        Vector3 rightHalf = legStartend[1];

        Vector3 size = m_boxCollider.size;
        leftHalf.y = size.y * 0.5f;
        rightHalf.y = leftHalf.y;
        float width = Vector3.Distance(leftHalf, rightHalf);

        transform.rotation = Quaternion.LookRotation(rightHalf - leftHalf);

        Vector3 eulerAngles = transform.eulerAngles;
        eulerAngles.y -= 90f;
        transform.eulerAngles = eulerAngles;

        if (side == Side.Center)
        {
            Vector3 center = (rightHalf + leftHalf) * 0.5f;
            transform.position = center;

            size.x = width;
            m_boxCollider.size = size;

            return;
        }

        // Each side box is the basin diagonal minus the line width: basinSize 10 and a 4-wide line
        // give about 10.14. Its centre sits 5.07 beyond its end of the line, so the box starts at
        // that end.
        size.x = basinSize * Mathf.Sqrt(2) - width;
        m_boxCollider.size = size;
        float halfSquareDiagnonal = size.x * 0.5f;

        if (side == Side.Left)
        {
            transform.position = leftHalf + (leftHalf - rightHalf).normalized * halfSquareDiagnonal;
        }

        if (side == Side.Right)
        {
            transform.position = rightHalf + (rightHalf - leftHalf).normalized * halfSquareDiagnonal;
        }
    }

    #endregion

    #region PRIVATE_METHODS

    private void OnTriggerEnter(Collider other)
    {
        if (IA_only == false && (other == null
            || other.gameObject.GetComponent<Boat>() == null
            || other.gameObject.GetComponentInChildren<BoatIACollision>() != null))
            return;

        if (IA_only == true && (other == null
            || other.gameObject.GetComponent<Boat>() == null
            || other.gameObject.GetComponentInChildren<BoatIACollision>() == null))
            return;

        if (OnCollisionWithBoat != null)
            OnCollisionWithBoat();
    }

    #endregion
}
