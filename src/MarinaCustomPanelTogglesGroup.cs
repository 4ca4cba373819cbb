/*
 * Extends TogglesGroup so each selection shows the panel root at the chosen index, hides the
 * others and re-shows the apply/cancel buttons container.
 */
using UnityEngine;

public class MarinaCustomPanelTogglesGroup : TogglesGroup
{
    [SerializeField] private GameObject[] m_panelRoots;
    [SerializeField] private GameObject m_applyCancelButtonsContainer;

    protected override void _Init()
    {
        // The listener is added before base._Init, so it is already registered for anything the
        // base initialisation raises on the selection event.
        m_onSelectionEvent.AddListener(_OnSelectionChanged);

        base._Init();
    }

    private void _OnSelectionChanged(int index)
    {
        m_applyCancelButtonsContainer.SetActive(false);

        int count = m_panelRoots.Length;
        if (count == 0) {
            return;
        }

        // An out-of-range index picks the nearest panel: with 3 panels, 5 becomes 2 and -1 becomes
        // 0. With no panels, the early return leaves the container hidden.
        index = Mathf.Clamp(index, 0, count - 1);
        for (int i = 0; i < count; ++i)
        {
            var panelGameObject = m_panelRoots[i];
            if (panelGameObject == null) {
                continue;
            }

            panelGameObject.SetActive(i == index);
        }

        m_applyCancelButtonsContainer.SetActive(true);
    }
}
