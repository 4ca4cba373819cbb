/*
 * Spins a UI Image around its Z axis at m_speed degrees per second from FixedUpdate, and snaps it
 * back to no rotation when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoRotateImage : MonoBehaviour
{
    [SerializeField]Image m_image;
    [SerializeField]float m_speed= 120.0f;

    void Awake()
    {
        // Falls back to an Image on the same GameObject when none is assigned in the Inspector.
        if (m_image == null)
            m_image = GetComponent<Image>();
    }

    void FixedUpdate()
    {
        if (m_image != null)
            m_image.rectTransform.Rotate(Vector3.forward * Time.deltaTime * m_speed);
    }

    private void OnDisable()
    {   
        if (m_image != null)
            m_image.rectTransform.localRotation = Quaternion.identity;
    }

}
