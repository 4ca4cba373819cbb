/*
 * Start-line tutorial step: _StartScenario builds at once, creating three start-line colliders,
 * showing a buoy highlight, placing arrows on arrow-enabled buoys and then starting the base
 * timer. The center collider reports success and the left and right ones report failure through
 * flags read by the base Update; _Reset destroys the colliders and arrows before the base reset.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class StateTutoBuoysSchool1_1 : StateTutoBase
{
    private GameObject m_legLineColliderCenter;
    private GameObject m_legLineColliderLeft;
    private GameObject m_legLineColliderRight;
    private List<GameObject> m_buoysArrows = new List<GameObject>();

    /// <summary>
    /// Start-line colliders receive legGate + 1, while the highlight uses legGate itself.
    /// </summary>
    protected int legGate = 1;

    public StateTutoBuoysSchool1_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        _OnPanelShown();
    }

    protected void _OnPanelShown()
    {
        float courseWidth = m_manager.CurrentGameConfig.Course.Size;

        // All three colliders come from this one prefab and differ by the Side and callback passed
        // to Setup.
        UnityEngine.Object startLineCollidersPrefab = Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider");

        m_legLineColliderCenter = (GameObject)UnityEngine.Object.Instantiate(startLineCollidersPrefab);
        StartLineCollision colliderCenter = m_legLineColliderCenter.GetComponent<StartLineCollision>();
        // With legGate 1 each collider gets 2 as its last Setup argument.
        colliderCenter.Setup(StartLineCollision.Side.Center, courseWidth, _OnLegValidated, legGate + 1);

        m_legLineColliderLeft = (GameObject)UnityEngine.Object.Instantiate(startLineCollidersPrefab);
        StartLineCollision colliderLeft = m_legLineColliderLeft.GetComponent<StartLineCollision>();
        colliderLeft.Setup(StartLineCollision.Side.Left, courseWidth, _OnForbiddenZoneReached, legGate + 1);

        // Unlike the leg-line states, the right collider is always created here.
        m_legLineColliderRight = (GameObject)UnityEngine.Object.Instantiate(startLineCollidersPrefab);
        StartLineCollision colliderRight = m_legLineColliderRight.GetComponent<StartLineCollision>();
        colliderRight.Setup(StartLineCollision.Side.Right, courseWidth, _OnForbiddenZoneReached, legGate + 1);

        TutorialHightlightBuoy[] highlightBuoys = Resources.FindObjectsOfTypeAll<TutorialHightlightBuoy>();
        TutorialHightlightBuoy colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 0 ? highlightBuoys[0] : null;
        if (colliderHLBuoy != null)
        {
            colliderHLBuoy.Show();
            // LegId takes legGate directly, as this class has no separate highlight gate.
            colliderHLBuoy.LegId = legGate;
        }

        // The second entry from FindObjectsOfTypeAll, possibly an inactive object, is deactivated.
        colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 1 ? highlightBuoys[1] : null;
        if (colliderHLBuoy != null)
        {
            colliderHLBuoy.gameObject.SetActive(false);
        }

        UnityEngine.Object buoysArrows = Resources.Load("Prefabs/Tutorial/TutorialBuoysArrows");
        // A null buoy list leaves count at 0.
        int count = Singleton<GameplayManager>.Instance.Buoys?.Count ?? 0;
        int arrowIndex = 1;
        for (int i = 0; i < count; i++)
        {
            var buoy = Singleton<GameplayManager>.Instance.Buoys[i];
            if (buoy == null || !buoy.AreArrowsActive)
                continue;

            GameObject arrow = UnityEngine.Object.Instantiate(buoysArrows) as GameObject;
            arrow.transform.position = buoy.transform.position;
            arrow.name = typeof(TutorialBuoysArrows).ToString() + "_" + arrowIndex;

            TutorialBuoysArrows arrowComp = arrow.GetComponent<TutorialBuoysArrows>();
            // Radius 4 on a port-rounding buoy gives scale -8; otherwise 8.
            arrowComp.Scale = buoy.Radius * (buoy.IsPortRounding ? -2 : 2);
            m_buoysArrows.Add(arrow);
            arrowIndex++;
        }

        // Starting last keeps Update from reading flags before the colliders exist.
        base._StartScenario();
    }

    private void _OnLegValidated()
    {
        // Ignored once either outcome is set, so success and failure never both become true.
        if (m_hasSucceeded || m_hasFailed)
            return;
        m_hasSucceeded = true;
    }

    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
            return;
        m_hasFailed = true;
    }

    protected override void _Reset()
    {
        // Each destroyed field is nulled so a repeated reset does nothing for it.
        if (m_legLineColliderCenter != null)
        {
            UnityEngine.Object.Destroy(m_legLineColliderCenter);
            m_legLineColliderCenter = null;
        }
        if (m_legLineColliderLeft != null)
        {
            UnityEngine.Object.Destroy(m_legLineColliderLeft);
            m_legLineColliderLeft = null;
        }
        if (m_legLineColliderRight != null)
        {
            UnityEngine.Object.Destroy(m_legLineColliderRight);
            m_legLineColliderRight = null;
        }
        if (TutorialHightlightBuoy.Instance != null)
        {
            TutorialHightlightBuoy.Instance.Hide();
        }

        if (m_buoysArrows != null)
        {
            int count = m_buoysArrows.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject arrow = m_buoysArrows[i];
                // Arrows destroyed elsewhere compare equal to null and are skipped.
                if (arrow == null)
                    continue;

                UnityEngine.Object.Destroy(arrow);
            }
            m_buoysArrows.Clear();
        }

        // Base reset last restores timers and stops the manager coroutines.
        base._Reset();
    }
}
