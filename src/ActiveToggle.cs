/*
 * Mirrors a reference GameObject's own active flag onto a list of other objects, either matching
 * it or inverting it. Update reapplies it whenever that flag changes.
 */
using UnityEngine;

public class ActiveToggle : MonoBehaviour
{
    [SerializeField] private GameObject m_referenceGameObject;
    [SerializeField] private GameObject[] m_activables;
    [SerializeField] private bool m_activeWith;
    [SerializeField] private bool m_shouldApplyOnDisable;

    /// <summary>
    /// Holds the last activeSelf seen on the reference. Update compares against it, so _Apply runs
    /// only on a change and not every frame.
    /// </summary>
    private bool m_isRefActive;

    private void OnEnable()
    {
        // With nothing to drive, the component removes itself instead of polling every frame.
        if (m_activables == null || m_activables.Length == 0) {
            Destroy(this);
            return;
        }

        if (m_referenceGameObject == null) {
            m_referenceGameObject = gameObject;
        }

        _Apply();
    }

    private void OnDisable()
    {
        if (!m_shouldApplyOnDisable) {
            return;
        }

        _Apply();
    }

    private void Update()
    {
        if (m_referenceGameObject.activeSelf != m_isRefActive)
        {
            _Apply();
        }
    }

    private void _Apply(bool shouldUpdateActive = true)
    {
        if (shouldUpdateActive)
        {
            m_isRefActive = m_referenceGameObject.activeSelf;
        }

        // When m_activeWith is true the activables copy the reference state; when false they get
        // the inverse. For example, an active reference with m_activeWith false deactivates every
        // activable.
        bool activeValue = m_activeWith ? m_isRefActive : !m_isRefActive;

        {
            int count = m_activables.Length;
            for (int i = 0; i < count; ++i)
            {
                var activable = m_activables[i];
                if (activable == null) {
                    continue;
                }

                activable.SetActive(activeValue);
            }
        }
    }
}
