/*
 * Drives a tutorial step that passes when the player's boat reaches a centre start-line trigger
 * and fails when it meets any of three triggers attached to the AI boat. On start, the step's tip
 * panel is shown, the passing trigger is created right away and the base start follows. The
 * AI-boat triggers are created by a coroutine on the manager's proxy after that boat appears. Both
 * callbacks write the same base flags, so the first one decides the outcome, and _Reset destroys
 * the triggers and hides the panels.
 */
using UnityEngine;

public class StateTutoPrioUnderWindUpwindRight : StateTutoBase
{
    /// <summary>
    /// Failure triggers bound to the AI boat, filled in by _RegisterColliderOnIA and released by
    /// _Reset. They are null until the AI boat exists.
    /// </summary>
    GameObject m_forbiddenBoatColliderFront;
    GameObject m_forbiddenBoatColliderRear;
    GameObject m_forbiddenBoatCollider;
    /// <summary>
    /// Centre start-line trigger whose reach marks the step as passed.
    /// </summary>
    GameObject m_ValidatedBoatCollider;
    GameObject m_HintSailCollider;
    public StateTutoPrioUnderWindUpwindRight(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {    
        if(TutorialTipPrioUnderWindUpwindRight.Instance)
        {
            TutorialTipPrioUnderWindUpwindRight.Instance.Show();
    
        }
        // The panel is shown only if its singleton exists; trigger setup proceeds either way.
        _OnPanelShown();
    }

    void _OnPanelShown()
    {
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        m_ValidatedBoatCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision validatedBoatCollision = m_ValidatedBoatCollider.GetComponent<StartLineCollision>();
        validatedBoatCollision.Setup(StartLineCollision.Side.Center, bassinSize, _OnLegValidated, -1);

        // A Unity coroutine runs up to its first yield inside StartCoroutine. With the AI boat
        // already present, the failure triggers are therefore in place before base._StartScenario;
        // otherwise they arrive on a later frame.
        m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

        base._StartScenario();
    }

    System.Collections.IEnumerator _RegisterColliderOnIA()
    {
        // Checks at the end of each frame until the manager provides the AI boat, the anchor for
        // all three failure triggers.
        while (TutorialManager.Instance.Boat_IA_Accessor == null)
            yield return new WaitForEndOfFrame();

        // Course size is fetched again after waiting and given to the front and rear axis
        // triggers, while the boat-type trigger takes the fixed value 50.
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;
        m_forbiddenBoatCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider")) as GameObject;
        BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
        forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, 50.0f);

        m_forbiddenBoatColliderFront = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider")) as GameObject;
        BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);

        m_forbiddenBoatColliderRear = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider")) as GameObject;
        BoatIACollision forbiddenBoatCollisionRear = m_forbiddenBoatColliderRear.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionRear.Setup(BoatIACollision.Type.AXIS_REAR, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);
    }


    void _OnForbiddenZoneReached()
    {
        // The first outcome sticks: a forbidden contact after success changes nothing, and
        // repeated contacts after failure are dropped.
        if (m_hasSucceeded || m_hasFailed)
            return;

        Debug.LogWarning("Error mission, forbidden zone reached");
        m_hasFailed = true;
    }

    void _OnLegValidated()
    {
        // Reverse guard: reaching the line after a failure does not mark success, and this handler
        // can show the green thumb only once.
        if (m_hasSucceeded || m_hasFailed)
            return;
        m_hasSucceeded = true;
        if(TutorialHightlightGreenThumb.Instance)
            TutorialHightlightGreenThumb.Instance.Show();
    }

    void _OnHintSail()
    {
        Debug.LogWarning("hint sail");
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Show();
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(true);
        if(TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Hide();

        m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());

        if (m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }
    }

    System.Collections.IEnumerator _HideHintSail()
    {
        if(m_hasSucceeded || m_hasFailed)
            yield break;

        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if(m_hasSucceeded || m_hasFailed)
                yield break;
            yield return new WaitForEndOfFrame();
        }
        TutorialHightlightGreenThumb.Instance.Show();
        if(TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Show();
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Hide();
    }

    protected override void _Reset()
    {
        // Destroy-then-null per field, skipping nulls, so resetting before the AI-boat triggers
        // exist, or resetting twice, stays consistent.
        if (m_forbiddenBoatCollider != null)
        {
            GameObject.Destroy(m_forbiddenBoatCollider);
            m_forbiddenBoatCollider = null;
        }

        if (m_forbiddenBoatColliderRear != null)
        {
            GameObject.Destroy(m_forbiddenBoatColliderRear);
            m_forbiddenBoatColliderRear = null;
        }

        if (m_forbiddenBoatColliderFront != null)
        {
            GameObject.Destroy(m_forbiddenBoatColliderFront);
            m_forbiddenBoatColliderFront = null;
        }

        if (m_ValidatedBoatCollider != null)
        {
            GameObject.Destroy(m_ValidatedBoatCollider);
            m_ValidatedBoatCollider = null;
        }

        if (m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }

        if (TutorialHightlightControls.Instance != null)
            TutorialHightlightControls.Instance.Hide();
        
        if(TutorialTipPrioUnderWindUpwindRight.Instance)
            TutorialTipPrioUnderWindUpwindRight.Instance.Hide();
            
        base._Reset();
    }
}
