/*
 * Every frame, edit mode included, each Euler axis flagged in m_constraint is overwritten with the
 * matching value from m_eulerAngles, in world or local space, and unflagged axes are left as they
 * are.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ForceRotation : MonoBehaviour
{
    [Serializable]
    public struct Constraint
    {
        public bool X, Y, Z;
    }

    [SerializeField] bool m_isWorldSpace;
    [SerializeField] Constraint m_constraint;

    [SerializeField] Vector3 m_eulerAngles = Vector3.zero;

    Transform m_transform;

    void Start()
    {
        m_transform = transform;
    }

    void Update()
    {
        // Reading and writing in the same space keeps unconstrained axes at their current values.
        // With no axis flagged, the rotation is written back unchanged.
        Vector3 eulerAngles = m_isWorldSpace ? m_transform.eulerAngles : m_transform.localEulerAngles;

        if (m_constraint.X)
        {
            eulerAngles.x = m_eulerAngles.x;

        }

        if (m_constraint.Y)
        {
            eulerAngles.y = m_eulerAngles.y;
        }

        if (m_constraint.Z)
        {
            eulerAngles.z = m_eulerAngles.z;
        }

        if (m_isWorldSpace)
        {
            m_transform.eulerAngles = eulerAngles;
        }
        else
        {
            m_transform.localEulerAngles = eulerAngles;
        }
    }
}
