/*
 * Buoy-rounding tutorial step. _StartScenario shows an instruction panel, or goes straight on when
 * none exists, and _OnPanelShown then builds leg-line colliders for gate legGate, highlights a
 * buoy, places arrows on buoys and finally starts the base timer. The collider callbacks set the
 * success or failure flag that the base Update acts on, and _Reset destroys everything it created.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class StateTutoBuoys : StateTutoBase
{
    private GameObject m_legLineColliderCenter;
    private GameObject m_legLineColliderLeft;
    private GameObject m_legLineColliderRight;
    private List<GameObject> m_buoysArrows = new List<GameObject>();
    
    protected int legGate = 1;
    protected int legHighlightGate = -1;    // On which gate to highlight the buoys ?  Default : = legGate

    public StateTutoBuoys(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }
    
    protected override void _StartScenario()
    {
		if (TutorialPanel.Instance != null)
		{
			// Without a panel, _OnPanelShown runs at once instead of as the panel callback.
			TutorialPanel.Instance.Show(
                    Singleton<TranslationManager>.Instance.Get("tutorial_buoys_panel", string.Empty, 
                        "Maintenant rejoins la <color=#f39918ff>bouée</color> et <b>contourne-la</b> dans le sens indiqué"),
                _OnPanelShown, m_startDelayS, 0f);
		}
		else
		{
			_OnPanelShown();
		}
    }
    
    protected void _OnPanelShown()
    {
        float courseWidth = m_manager.CurrentGameConfig.Course.Size;
            
        UnityEngine.Object legLineCollidersPrefab = Resources.Load("Prefabs/Tutorial/TutorialLegCollider");
        
        m_legLineColliderCenter = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
        LegCollision colliderCenter = m_legLineColliderCenter.GetComponent<LegCollision>();
        // Crossing the center line validates the leg; the left collider marks failure.
        colliderCenter.Setup(LegCollision.Side.Center, legGate, courseWidth, _OnLegValidated);
            
        m_legLineColliderLeft = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
        LegCollision colliderLeft = m_legLineColliderLeft.GetComponent<LegCollision>();
        colliderLeft.Setup(LegCollision.Side.Left, legGate, courseWidth, _OnForbiddenZoneReached);
        
        // ColliderSide is read after Setup, so a right-side forbidden collider is added only when
        // the center collider reports Gate.
        if (colliderCenter.ColliderSide == LegCollision.Side.Gate)
        {
            m_legLineColliderRight = (GameObject)UnityEngine.Object.Instantiate(legLineCollidersPrefab);
            LegCollision colliderRight = m_legLineColliderRight.GetComponent<LegCollision>();
            colliderRight.Setup(LegCollision.Side.Right, legGate, courseWidth, _OnForbiddenZoneReached);
        }

        // The -1 sentinel is replaced on the first build and _Reset never restores it, so replays
        // keep that gate.
        if (legHighlightGate == -1)
            legHighlightGate = legGate;
        
        // FindObjectsOfTypeAll also returns inactive objects; only the first two array entries are
        // used, showing the first and deactivating the second.
        TutorialHightlightBuoy[] highlightBuoys = Resources.FindObjectsOfTypeAll<TutorialHightlightBuoy>();
        TutorialHightlightBuoy colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 0 ? highlightBuoys[0] : null;
        if (colliderHLBuoy != null)
        {
            colliderHLBuoy.Show();
            colliderHLBuoy.LegId = legHighlightGate;
        }

        colliderHLBuoy = highlightBuoys != null && highlightBuoys.Length > 1 ? highlightBuoys[1] : null;
        if (colliderHLBuoy != null)
        {
            colliderHLBuoy.gameObject.SetActive(false);
        }

        UnityEngine.Object buoysArrows = Resources.Load("Prefabs/Tutorial/TutorialBuoysArrows");
        // A null buoy list gives zero arrows rather than an exception.
        int count = Singleton<GameplayManager>.Instance.Buoys?.Count ?? 0;
        int arrowIndex = 1;
        for (int i = 0; i < count; i++)
        {
            var buoy = Singleton<GameplayManager>.Instance.Buoys[i];
            if (buoy == null || !buoy.AreArrowsActive)
                continue;

            GameObject arrow = UnityEngine.Object.Instantiate(buoysArrows) as GameObject;
            arrow.transform.position = buoy.transform.position;
            // The suffix counts spawned arrows only: with buoys 0 and 2 arrow-enabled, names end
            // _1 and _2.
            arrow.name = typeof(TutorialBuoysArrows).ToString() + "_" + arrowIndex;

            TutorialBuoysArrows arrowComp = arrow.GetComponent<TutorialBuoysArrows>();
            // The sign carries the rounding side: radius 3 gives -6 for port rounding, 6
            // otherwise.
            arrowComp.Scale = buoy.Radius * (buoy.IsPortRounding ? -2 : 2);
            m_buoysArrows.Add(arrow);
            arrowIndex++;
        }

        // Started last, so Update only reads the flags once all colliders exist.
        base._StartScenario();
    }
            
    private void _OnLegValidated()
    {
        // First outcome wins: a success blocks a later forbidden-zone failure and the reverse.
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
        // Fields are nulled after Destroy so repeated resets skip them.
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
        // Hides the singleton highlight; the second array entry deactivated in _OnPanelShown is
        // not reactivated here.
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
                if (arrow == null)
                    continue;

                UnityEngine.Object.Destroy(arrow);
            }
            m_buoysArrows.Clear();
        }

        // Base reset runs last, stopping coroutines and restoring timers after the scene objects
        // are queued for destruction.
        base._Reset();
    }
}
