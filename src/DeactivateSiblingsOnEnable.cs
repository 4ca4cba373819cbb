/*
 * Hides each active sibling under the same parent when this object is enabled. If
 * m_shouldReactivateOnDisable is set, it records those siblings so that disabling this object
 * turns them back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeactivateSiblingsOnEnable : MonoBehaviour
{
    [SerializeField] private bool m_shouldReactivateOnDisable;
    private List<GameObject> m_toReactivate = new List<GameObject>();

    private void OnEnable()
    {
        // The list is emptied first, so only siblings hidden by this enable are restored later.
        m_toReactivate.Clear();
        var parent = transform.parent;
        for (int i = 0, count = parent.childCount; i < count; i++)
        {
            var child = parent.GetChild(i);
            if (child == null || child == transform) { continue;  }
            var rect = child;
            // Siblings that were already inactive are never recorded, so they stay off after this
            // object is disabled.
            if (rect.gameObject.activeSelf)
            {
                rect.gameObject.SetActive(false);
                if (m_shouldReactivateOnDisable)
                { m_toReactivate.Add(rect.gameObject); }
            }
        }
    }

    private void OnDisable()
    {
        for (int i = 0, count = m_toReactivate.Count; i < count; i++)
        {
            var react = m_toReactivate[i];
            if (react != null && !react.activeSelf) { react.SetActive(true); }
        }
    }
}
