/*
 * Shows and hides its own GameObject, applying the serialized start state once, on the first Awake
 * or Toggle. Activating through Toggle can move a transform to the end of its sibling order and
 * deactivate every other toggle found. Force and _Init share m_isInit, so a state set through
 * Force is not overwritten by a later start-state setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectActiveToggle : MonoBehaviour
{
    bool m_isInit;

    [SerializeField] bool m_shouldStartActive;
    [SerializeField] bool m_shouldActiveOnlyOneAtATime;
    [SerializeField] bool m_shouldSetAsLastSiblingOnActive;
    [SerializeField] Transform m_targetTransform;

    public static void DeactiveAllBut(params GameObjectActiveToggle[] exceptions)
    {
        // A null exceptions array becomes an empty list, so every toggle found is deactivated.
        // FindObjectsOfType returns only active objects, so toggles that are already inactive are
        // skipped.
        List<GameObjectActiveToggle> exceptionList = exceptions == null ? new List<GameObjectActiveToggle>() :
            new List<GameObjectActiveToggle>(exceptions);

        GameObjectActiveToggle[] toggleArr = FindObjectsOfType<GameObjectActiveToggle>();
        int toggleCount = toggleArr != null ? toggleArr.Length : 0;
        for (int i = 0; i < toggleCount; ++i)
        {
            GameObjectActiveToggle toggle = toggleArr[i];
            if (toggle == null || exceptionList.Contains(toggle))
            {
                continue;
            }
            toggle.Force(false);
        }
    }

    public static void DeactiveAll()
    {
        GameObjectActiveToggle[] toggleArr = FindObjectsOfType<GameObjectActiveToggle>();
        int toggleCount = toggleArr != null ? toggleArr.Length : 0;
        for (int i = 0; i < toggleCount; ++i)
        {
            GameObjectActiveToggle toggle = toggleArr[i];
            if (toggle == null)
            {
                continue;
            }
            toggle.Force(false);
        }
    }

    void Awake()
    {
        _Init();
    }

    public void Toggle()
    {
        if (gameObject == null)
        {
            Debug.LogError("this.gameObject is null");
            return;
        }

        // The start state is applied first, so a Toggle before Awake flips from
        // m_shouldStartActive. With it false, the first Toggle activates the object.
        _Init();

        bool toggleValue = !gameObject.activeSelf;
        gameObject.SetActive(toggleValue);

        // Sibling reordering and exclusive deactivation happen only when the object becomes
        // active.
        if (!toggleValue)
        {
            return;
        }

        if (m_shouldSetAsLastSiblingOnActive)
        {
            if (m_targetTransform == null)
            {
                m_targetTransform = transform;
            }

            m_targetTransform.SetAsLastSibling();
        }

        if (m_shouldActiveOnlyOneAtATime)
        {
            DeactiveAllBut(this);
        }
    }

    public void Force(bool value)
    {
        gameObject.SetActive(value);
        // Marking init here stops a later Awake from resetting the forced state to
        // m_shouldStartActive.
        m_isInit = true;
    }

    void _Init()
    {
        if (m_isInit)
        {
            return;
        }
        gameObject.SetActive(m_shouldStartActive);
        m_isInit = true;
    }
}
