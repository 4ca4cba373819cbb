/*
 * Runs a tutorial step that succeeds when a validation line collider reports a crossing and fails
 * when a collider tied to the AI boat reports contact. Starting the scenario shows the step's tip
 * and places two validation lines. A coroutine then waits for the AI boat and attaches a boat
 * collider and a front-axis collider to it. Success and failure share the base flags
 * m_hasSucceeded and m_hasFailed, and whichever callback fires first decides the outcome. _Reset
 * destroys every spawned collider and hides the tips before the base reset runs.
 */
using UnityEngine;
using System.Collections;
using AlvaRen.Common;
using AlvaRen.Common.Geography;
using AlvaRen.Common.Config;
using AlvaRen.Common.Advance;
using AlvaRen.Common.State;
using System.Collections.Generic;

public class StateTutoGoAroundBoatFrontDownwind : StateTutoBase
{
    /// <summary>
    /// Colliders owned by this state; each one that gets created comes from a prefab during the
    /// scenario and is destroyed and nulled in _Reset.
    /// </summary>
    private GameObject m_forbiddenBoatColliderFront;
    private GameObject m_forbiddenBoatColliderRear;
    private GameObject m_forbiddenBoatCollider;
    private GameObject m_ValidatedBoatCollider;

    private GameObject m_ValidatedBoatColliderOther;

    private GameObject m_HintSailCollider;

    public StateTutoGoAroundBoatFrontDownwind(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager, null, true)
    {

    }

    protected override void _StartScenario()
    {
        // The tip singleton may be absent, in which case the step starts without it.
        if (TutorialTipGoAroundFrontDownwind.Instance)
            TutorialTipGoAroundFrontDownwind.Instance.Show();

        _OnPanelShown();
    }

    private void _OnPanelShown()
    {
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;
        // Both validation lines come from the same prefab and report to _OnLegValidated. The first
        // gets size 20 and the second gets the course size read above; the trailing -3 and -4 go
        // to StartLineCollision as they stand.
        m_ValidatedBoatCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineCollision = m_ValidatedBoatCollider.GetComponent<StartLineCollision>();
        startLineCollision.Setup(StartLineCollision.Side.Center, 20f, _OnLegValidated, -3);
        m_ValidatedBoatColliderOther = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineCollision2 = m_ValidatedBoatColliderOther.GetComponent<StartLineCollision>();
        startLineCollision2.Setup(StartLineCollision.Side.Center, bassinSize, _OnLegValidated, -4);
        // The AI boat may not exist yet, so its colliders are made by a coroutine run on the
        // manager's coroutine proxy.
        m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

        // The base start is called last, after both validation lines exist.
        base._StartScenario();
    }

    IEnumerator _RegisterColliderOnIA()
    {
        // Polls at each frame end until the tutorial manager exposes the AI boat; until then no
        // forbidden collider is made.
        while (TutorialManager.Instance.Boat_IA_Accessor == null)
            yield return new WaitForEndOfFrame();
         
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        // The BOAT collider takes no size, while the AXIS_FRONT collider gets the course size,
        // which is read after the wait.
        m_forbiddenBoatCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
        forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached);
           
        m_forbiddenBoatColliderFront = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached,bassinSize);
    }
      
 
    private void _OnForbiddenZoneReached()
    {
        // The first outcome wins: once either flag is set, later contacts are ignored, so touching
        // a forbidden zone after validating cannot turn a success into a failure.
        if (m_hasSucceeded || m_hasFailed)
            return;

        Debug.LogWarning("Error mission, forbidden zone reached");
        m_hasFailed = true;
    }

    private void _OnLegValidated()
    {
        // The same guard stops a late crossing from overriding a failure or showing the green
        // thumb twice.
        if (m_hasSucceeded || m_hasFailed)
            return;

        m_hasSucceeded = true;
        if (TutorialHightlightGreenThumb.Instance)
            TutorialHightlightGreenThumb.Instance.Show();
    }

    /// <summary>
    /// Swaps the step tip for the change-sail tip with its button prompt, starts _HideHintSail to
    /// swap them back later, and destroys the hint collider if one is held.
    /// </summary>
    private void _OnHintSail()
    {
        Debug.LogWarning("hint sail");

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Show();

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(true);

        if (TutorialTipGoAroundFrontDownwind.Instance)
            TutorialTipGoAroundFrontDownwind.Instance.Hide();

        // Unity runs the coroutine up to its first yield during this call, so its opening outcome
        // check happens right here.
        m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());
        if (m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }
    }

    IEnumerator _HideHintSail()
    {
        if (m_hasSucceeded || m_hasFailed)
            yield break;

        // Waits frame by frame until the local user's displayed sails report the gennaker. The
        // check inside the loop ends the wait as soon as the step is decided, leaving the tips as
        // they are.
        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if (m_hasSucceeded || m_hasFailed)
                yield break;

            yield return new WaitForEndOfFrame();
        }

        // Reached only once the gennaker is set and the step is still open: the green thumb and
        // the step tip return, and the change-sail tip is hidden.
        TutorialHightlightGreenThumb.Instance.Show();
        if (TutorialTipGoAroundFrontDownwind.Instance)
            TutorialTipGoAroundFrontDownwind.Instance.Show();

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Hide();
    }

    /// <summary>
    /// Each collider is null-checked because the coroutine may not have created its colliders yet.
    /// Nulling the fields lets a later reset skip them. The tips are hidden before the base reset
    /// runs.
    /// </summary>
    protected override void _Reset()
    {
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

        if (m_ValidatedBoatColliderOther != null)
        {
            GameObject.Destroy(m_ValidatedBoatColliderOther);
            m_ValidatedBoatColliderOther = null;
        }

        if( m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }

        if (TutorialHightlightControls.Instance != null)
            TutorialHightlightControls.Instance.Hide();

        if (TutorialTipGoAroundFrontDownwind.Instance)
            TutorialTipGoAroundFrontDownwind.Instance.Hide();
        base._Reset();
    }
}
