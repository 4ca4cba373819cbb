/*
 * Gives a transform a gentle random roll and pitch from Perlin noise while its parent Boat isn't
 * flying, and zeroes its local rotation while it is.
 */
using UnityEngine;

public class BoatSimpleAnim : MonoBehaviour
{

    [SerializeField]
    private float m_speed = 0.2f;
    [SerializeField]
    private Vector2 m_maxAngles = new Vector2(6f, 6f);
    [SerializeField]
    private bool m_requireBoatComp = true;

	public float Weight = 1f;

    private Vector4 m_indexes;
    private Boat m_boatComp;
    private Transform m_selfTransform;
    private float deltaTime;

    private Vector3 m_rotation = Vector3.zero;

    void Start()
    {
        m_boatComp = GetComponentInParent<Boat>();
        // Without a parent Boat, the component disables itself unless m_requireBoatComp is false;
        // in that case it keeps animating.
        if (m_boatComp == null && m_requireBoatComp)
        {
            enabled = false;
        }
        // Random noise offsets per instance keep boats from swaying in step.
        m_indexes = new Vector4(
            Random.Range(0f, 10000f),
            Random.Range(0f, 10000f),
            Random.Range(0f, 10000f),
            Random.Range(0f, 10000f)
        );
        m_selfTransform = transform;
    }

    void Update()
    {
        if (m_boatComp != null && m_boatComp.IsFlying)
        {
            m_selfTransform.localEulerAngles = Vector3.zero;
        }
        else
        {
            deltaTime = Time.deltaTime;
            m_indexes.x += deltaTime;
            m_indexes.y += deltaTime;
            m_indexes.z += deltaTime;
            m_indexes.w += deltaTime;

			float lSpeed = m_speed * Weight;
            // Subtracting 0.5 centres the noise near zero, so with m_maxAngles.x 6 and Weight 1
            // the roll stays around ±3 degrees. With Weight 0.5, the noise advances at half speed
            // and the roll shrinks to about ±1.5 degrees.
            m_rotation.z = (Mathf.PerlinNoise(m_indexes.x * lSpeed, m_indexes.y * lSpeed) - 0.5f) * m_maxAngles.x * Weight;
	        m_rotation.x = (Mathf.PerlinNoise(m_indexes.z * lSpeed, m_indexes.w * lSpeed) - 0.5f) * m_maxAngles.y * Weight;
            m_selfTransform.localEulerAngles = m_rotation;
        }
        
    }
}
