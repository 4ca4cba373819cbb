using UnityEngine;

/// <summary>
/// Drives local Y position and rotation from Perlin noise, so each object sways smoothly without a
/// physics body.
/// </summary>
public class SimpleBuoyancy : MonoBehaviour
{
	/// <summary>
	/// The maximum angle.
	/// </summary>
	[SerializeField] private Vector3 m_maxAngles = new Vector3 (6f, 6f, 6f);

	/// <summary>
	/// The maximum height.
	/// </summary>
	[SerializeField] private float m_maxHeight = 2f;

	/// <summary>
	/// The speed.
	/// </summary>
	[SerializeField] private float m_speed = 0.2f;

	/// <summary>
	/// The Weight ratio of how much we should move.
	/// </summary>
	public float Weight = 1f;

	/// <summary>
	/// The m_rotation.
	/// </summary>
	private Vector3 m_rotation = Vector3.zero;

	/// <summary>
	/// The m_indexes.
	/// </summary>
	private Vector4 m_indexes;

	/// <summary>
	/// My transform.
	/// </summary>
	private Transform thisTransform;

	/// <summary>
	/// The delta time.
	/// </summary>
	private float deltaTime;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Random offsets far apart give each instance its own part of the noise field, so objects
		// do not move in sync.
		m_indexes = new Vector4(Random.Range(0f, 10000f), Random.Range(0f, 10000f), Random.Range(0f, 10000f), Random.Range(0f, 10000f));
		thisTransform = transform;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		deltaTime = Time.deltaTime;
		m_indexes.x += deltaTime;
		m_indexes.y += deltaTime;
		m_indexes.z += deltaTime;
		m_indexes.w += deltaTime;
		// Weight scales both the noise speed and the amplitude; a Weight of 0 freezes the object
		// at height 0 with no rotation.
		float timeAndSpeed = m_speed * Weight;
		// PerlinNoise returns roughly 0..1, so subtracting 0.5 centres the swing: with 6 degrees
		// the angle stays near -3..3.
		m_rotation.z = (Mathf.PerlinNoise(m_indexes.x * timeAndSpeed, m_indexes.y * timeAndSpeed) - 0.5f) * m_maxAngles.x * Weight;
		m_rotation.x = (Mathf.PerlinNoise(m_indexes.z * timeAndSpeed, m_indexes.w * timeAndSpeed) - 0.5f) * m_maxAngles.y * Weight;
		m_rotation.y = (Mathf.PerlinNoise(m_indexes.y * timeAndSpeed, m_indexes.x * timeAndSpeed) - 0.5f) * m_maxAngles.z * Weight;
		// Only Y is overwritten, so X and Z stay free for other scripts; Y always oscillates
		// around 0 locally.
		thisTransform.localPosition = new Vector3(thisTransform.localPosition.x, (Mathf.PerlinNoise(m_indexes.y * timeAndSpeed, m_indexes.w * timeAndSpeed) - 0.5f) * m_maxHeight * Weight, thisTransform.localPosition.z);
		thisTransform.localEulerAngles = m_rotation;
	}
}
