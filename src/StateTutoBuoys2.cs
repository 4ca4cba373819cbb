/*
 * Second buoy-rounding step: it shows no panel, fixes legGate to 2 on each start and builds the
 * scenario directly. Colliders for gate 2 report leg validation from the center and failure from
 * the TutoRight and optional right sides; a buoy is highlighted, arrows mark arrow-enabled buoys,
 * and the base timer starts last. The collider callbacks feed the base Update's success and
 * failure flags, and _Reset tears everything down.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public class StateTutoBuoys2 : StateTutoBase
{
    private GameObject m_legLineColliderCenter;
    private GameObject m_legLineColliderLeft;
    private GameObject m_legLineColliderRight;
    private List<GameObject> m_buoysArrows = new List<GameObject>();

    protected int legGate = 1;
    protected int legHighlightGate = -1;    // On which gate to highlight the buoys ?  Default : = legGate

    public StateTutoBuoys2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }
    
    protected override void _StartScenario()
    {
        // Set before _OnPanelShown so the colliders and, on first start, the highlight gate both
        // use 2.
        legGate = 2;
        _OnPanelShown();
    }
    
    /// <summary>
    /// Virtual here, so a subclass can replace the whole build.
    /// </summary>
    protected virtual void _OnPanelShown()
    {
        float courseWidth = m_manager.CurrentGameConfig.Course.Size;
            
        UnityEngine.Object legLineCollidersPrefab = Resources.Load("Prefabs/Tutorial/TutorialLegCollider");
        
        m_legLineColliderCenter = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
        LegCollision colliderCenter = m_legLineColliderCenter.GetComponent<LegCollision>();
        colliderCenter.Setup(LegCollision.Side.Center, legGate, courseWidth, _OnLegValidated);
            
        m_legLineColliderLeft = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
        LegCollision colliderTutoRight = m_legLineColliderLeft.GetComponent<LegCollision>();
        // The left field holds the TutoRight collider; only the Side value decides the zone.
        colliderTutoRight.Setup(LegCollision.Side.TutoRight, legGate, courseWidth, _OnForbiddenZoneReached);
        
        // The right collider exists only when the center collider reports Gate after Setup.
        if (colliderCenter.ColliderSide == LegCollision.Side.Gate)
        {
            m_legLineColliderRight = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
            LegCollision colliderRight = m_legLineColliderRight.GetComponent<LegCollision>();
            colliderRight.Setup(LegCollision.Side.Right, legGate, courseWidth, _OnForbiddenZoneReached);
        }

        // The -1 default becomes legGate on first build and stays, since _Reset leaves it alone.
        if (legHighlightGate == -1)
            legHighlightGate = legGate;
        
        TutorialHightlightBuoy[] highlightBuoys = Resources.FindObjectsOfTypeAll<TutorialHightlightBuoy>();
        TutorialHightlightBuoy colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 0 ? highlightBuoys[0] : null;
        if (colliderHLBuoy != null)
        {
            // LegId is set before Show, the reverse of the order in StateTutoBuoys.
            colliderHLBuoy.LegId = legHighlightGate;
            colliderHLBuoy.Show();
        }

        // Only the second entry of the FindObjectsOfTypeAll result, which may include inactive
        // objects, is deactivated.
        colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 1 ? highlightBuoys[1] : null;
        if (colliderHLBuoy != null)
        {
            colliderHLBuoy.gameObject.SetActive(false);
        }

        UnityEngine.Object buoysArrows = Resources.Load("Prefabs/Tutorial/TutorialBuoysArrows");
        // A null buoy list yields no arrows.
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
            // Negative scale marks port rounding: radius 2.5 gives -5, otherwise 5.
            arrowComp.Scale = buoy.Radius * (buoy.IsPortRounding ? -2 : 2);
            m_buoysArrows.Add(arrow);
            arrowIndex++;
        }

        // m_isStarted is set only after the colliders exist, so Update never judges a half-built
        // scenario.
        base._StartScenario();
    }
    
    private void _OnLegValidated()
    {
        // The first outcome wins; later callbacks are ignored.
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
        // Each collider is destroyed and nulled so later resets skip it.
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

        // Arrows already destroyed elsewhere compare equal to null and are skipped; the list is
        // emptied for the next build.
        if (m_buoysArrows != null)
        {
            int count = m_buoysArrows.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject arrow = m_buoysArrows[i];
                if (arrow == null)
                    continue;

                UnityEngine.Object.Destroy(arrow);
            }
            m_buoysArrows.Clear();
        }

        // The base reset runs after these objects are queued for destruction.
        base._Reset();
    }
}
