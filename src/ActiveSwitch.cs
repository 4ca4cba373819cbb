/*
 * Inverts the active state of other objects relative to this component. Enabling it deactivates
 * the listed GameObjects and disables the listed behaviours, and disabling it turns them all back
 * on.
 */
using UnityEngine;

public class ActiveSwitch : MonoBehaviour
{
    [SerializeField] private GameObject[] m_otherGameObjects;
    [SerializeField] private MonoBehaviour[] m_otherMonobehaviors;

    /// <summary>
    /// This is a write-only setter that pushes one value to both arrays. A null array counts as
    /// empty and null entries are skipped, so partly filled inspector lists are tolerated.
    /// </summary>
    private bool _AreOtherActive
    {
        set
        {
            {
                int count = m_otherGameObjects != null ? m_otherGameObjects.Length : 0;
                for (int i = 0; i < count; ++i)
                {
                    var other = m_otherGameObjects[i];
                    if (other == null) {
                        continue;
                    }

                    other.SetActive(value);
                }
            }

            {
                int count = m_otherMonobehaviors != null ? m_otherMonobehaviors.Length : 0;
                for (int i = 0; i < count; ++i)
                {
                    var other = m_otherMonobehaviors[i];
                    if (other == null) {
                        continue;
                    }

                    other.enabled = value;
                }
            }
        }
    }

    private void OnEnable()
    {
        _AreOtherActive = false;
    }

    private void OnDisable()
    {
        _AreOtherActive = true;
    }
}
