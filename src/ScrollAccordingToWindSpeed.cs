/*
 * Scrolls the main texture of the renderer's shared material along the overall wind each frame,
 * and puts the starting offset back on disable. It uses defaultSpeed and defaultDirection when
 * there is no WindManager or no Wind. Because the material is shared, every renderer using it
 * scrolls too.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class ScrollAccordingToWindSpeed : MonoBehaviour
{
    private MeshRenderer meshRenderer;

    [SerializeField] private float speedFactor = 1.0f;

    [SerializeField] private float defaultSpeed = 20.0f;
    [SerializeField] private float defaultDirection = 1.0f;

    private Vector2 m_startOffset = Vector2.zero;
    private void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            m_startOffset = meshRenderer.sharedMaterial.mainTextureOffset;
        }
    }

    private void Update()
    {
        if (!meshRenderer) { return; }

        float windSpeed = defaultSpeed;
        float windDirection = defaultDirection;

        if (Singleton<WindManager>.Instance != null)
        {
            var wind = Singleton<WindManager>.Instance.Wind;

            if (wind != null)
            {
                windSpeed = wind.GetOverallWind().Speed;
                windDirection = wind.GetOverallWind().Direction;
            }
        }

        float distanceRun = Time.deltaTime * windSpeed * speedFactor;

        // Turns the direction into a math angle. Direction 0 gives 90°, a pure y step that lowers
        // offset.y; direction 90 gives 0°, which raises offset.x. Repeat keeps both components
        // within 0 to 1.
        float directionOffset = -windDirection + 90f;
        float xOffset = Mathf.Cos(directionOffset * Mathf.Deg2Rad) * distanceRun;
        float yOffset = Mathf.Sin(directionOffset * Mathf.Deg2Rad) * distanceRun;

        Vector2 v = new Vector2(
            Mathf.Repeat(meshRenderer.sharedMaterial.mainTextureOffset.x + xOffset, 1),
            Mathf.Repeat(meshRenderer.sharedMaterial.mainTextureOffset.y - yOffset, 1));

        meshRenderer.sharedMaterial.mainTextureOffset = v;
    }

    private void OnDisable()
    {
        meshRenderer.sharedMaterial.mainTextureOffset = m_startOffset;
    }
}
