/*
 * Removes its game object at start when the serialized status is HIDE_ON_OPTION_2D, and keeps it
 * for DISPLAY_ON_OPTION_2D.
 */
using UnityEngine;

public class MiniMapSwapOption : MonoBehaviour
{
    private enum statusOnOptionValue { DISPLAY_ON_OPTION_2D = 0, HIDE_ON_OPTION_2D = 1 };

    [SerializeField]
    private statusOnOptionValue status;

    [SerializeField]
    private int m_targetLayer = 11;

    void Start()
    {
        if (status == statusOnOptionValue.HIDE_ON_OPTION_2D)
        {
            Destroy(gameObject);
        }
    }
}
