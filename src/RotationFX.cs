/*
 * Spins a UI Image and, optionally, one inner Image, pulsing their alpha and scale from the
 * accumulated rotation angle. Start finds both images and zeroes their rotation. Update advances
 * two angles each frame by their speeds in degrees per second and derives alpha and scale from the
 * absolute sine of those angles, so the pulses follow the spin. The match flags make the inner
 * image copy the outer rotation, scale or alpha instead of computing its own.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// FX that makes the object it is attached to spin, with optional size and alpha variation according to the rotation.
/// </summary>
[RequireComponent(typeof(Image))]
public class RotationFX : MonoBehaviour
{
    #region Unity inspector variables


#pragma warning disable


    [SerializeField]
    private bool m_shouldMatchBothRotations;
    [SerializeField]
    private bool m_shouldMatchBothScales;
    [SerializeField]
    private bool m_shouldMatchBothAlphas;

    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Image m_innerImage;

    private RectTransform m_rectTransform;
    private RectTransform m_innerRectTransform;


    [SerializeField]
    private bool m_shouldRotate = true;
    [SerializeField]
    private bool m_shouldScale = true;
    [SerializeField]
    private bool m_shouldChangeAlpha = true;
    [SerializeField]
    private float m_speed = -10;
    [SerializeField]
    private float m_innerSpeed = 3;
    [SerializeField]
    private float m_minAlpha = 0.3f;
    [SerializeField]
    private float m_minScale = 0.8f;
    [SerializeField]
    private float m_rotToScaleMultiplier = 4;
    [SerializeField]
    private float m_rotToAlphaMultiplier = 1;


#pragma warning restore


    #endregion


    #region Lifecycle
    private Vector3 m_outerRotation = Vector3.zero;
    private Vector3 m_innerRotation = Vector3.zero;


    /// <summary>
    /// Falls back to this object's own Image, and for the inner image to the first direct child
    /// that has one; if no inner image is found, only the outer image is animated.
    /// </summary>
    private void Start()
    {
        if (m_image == null)
        {
            m_image = GetComponent<Image>();
        }
        m_rectTransform = m_image.GetComponent<RectTransform>();

        if (m_innerImage == null)
        {
            int numChildren = m_rectTransform.childCount;

            if (numChildren > 0)
            {
                // Try to find an Image among the direct children
                Transform child;
                for (int i = 0; i < numChildren; i++)
                {
                    child = m_rectTransform.GetChild(i);
                    m_innerImage = child.GetComponent<Image>();

                    if (m_innerImage != null)
                    {
                        break;
                    }
                }
            }
        }

        m_innerRectTransform = m_innerImage == null ? null : m_innerImage.GetComponent<RectTransform>();

        m_rectTransform.eulerAngles = Vector3.zero;

        if (m_innerRectTransform != null)
        {
            m_innerRectTransform.eulerAngles = Vector3.zero;
        }

        m_outerRotation = Vector3.zero;
        m_innerRotation = Vector3.zero;
    }

    private void Update()
    {
        // The angle advances even when rotation is off, so the alpha and scale pulses keep
        // running.
        m_outerRotation.z += Time.deltaTime * m_speed;

        if (m_shouldRotate)
        {
            m_rectTransform.localEulerAngles = m_outerRotation;
        }

        if (m_innerRectTransform != null)
        {
            m_innerRotation.z += Time.deltaTime * m_innerSpeed;

            if (m_shouldRotate)
            {
                if (m_shouldMatchBothRotations)
                {
                    // Copying the world angles leaves the inner image with no rotation of its own
                    // relative to the outer one, so it turns with it.
                    m_innerRectTransform.eulerAngles = m_rectTransform.eulerAngles;
                }
                else
                {
                    m_innerRectTransform.localEulerAngles = m_innerRotation;
                }
            }
        }

        float val;
        Color col;

        if (m_shouldChangeAlpha)
        {
            col = m_image.color;
            // Alpha ranges from m_minAlpha to 1: with 0.3 and a multiplier of 1, an angle of 0
            // gives 0.3 and 90 degrees gives 1.
            val = Mathf.Abs(Mathf.Sin(m_outerRotation.z * m_rotToAlphaMultiplier * Mathf.Deg2Rad));
            col.a = m_minAlpha + val * (1 - m_minAlpha);
            m_image.color = col;
        }

        if (m_shouldScale)
        {
            // The multiplier sets how many pulses happen per turn. With 4 and m_minScale 0.8, 22.5
            // degrees gives scale 1 and 45 degrees gives 0.8, so at the default speed of -10
            // degrees per second one pulse lasts 4.5 seconds.
            val = Mathf.Abs(Mathf.Sin(m_outerRotation.z * m_rotToScaleMultiplier * Mathf.Deg2Rad));
            m_rectTransform.localScale = Vector3.one * (m_minScale + val * (1 - m_minScale));
        }

        Vector3 combinedRot = m_innerRotation + m_outerRotation;

        if (m_innerRectTransform != null)
        {
            if (m_shouldChangeAlpha)
            {
                col = m_innerImage.color;
                if (!m_shouldMatchBothAlphas)
                {
                    // Uses the sum of both angles and, unlike the outer alpha, no multiplier.
                    val = Mathf.Abs(Mathf.Sin(combinedRot.z * Mathf.Deg2Rad));
                    col.a = m_minAlpha + val * (1 - m_minAlpha);
                }
                else
                {
                    // The outer alpha was already written this frame, so the inner copy matches it
                    // exactly.
                    col.a = m_image.color.a;
                }
                m_innerImage.color = col;
            }

            if (m_shouldScale)
            {
                if (!m_shouldMatchBothScales)
                {
                    val = Mathf.Abs(Mathf.Sin(combinedRot.z * m_rotToScaleMultiplier * Mathf.Deg2Rad));
                    m_innerRectTransform.localScale = Vector3.one * (m_minScale + val * (1 - m_minScale));
                }
                else
                {
                    m_innerRectTransform.localScale = m_rectTransform.localScale;
                }
            }
        }
    }
    #endregion
}
