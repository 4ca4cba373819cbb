/*
 * Runs the upwind counterpart of the downwind step above. A single validation line of size 20 ends
 * the step in success. Three colliders tied to the AI boat end it in failure: the boat itself,
 * plus front and rear axes that are both sized to the course. The validation line is placed when
 * the scenario starts, while the AI colliders come from a coroutine that waits for the AI boat to
 * exist. Both outcomes share the base flags, the first callback to fire decides, and _Reset
 * destroys whatever colliders exist and hides the tips.
 */
using UnityEngine;
using System.Collections;
using AlvaRen.Common;
using AlvaRen.Common.Geography;
using AlvaRen.Common.Config;
using AlvaRen.Common.Advance;
using AlvaRen.Common.State;
using System.Collections.Generic;

public class StateTutoGoAroundBoatFrontUpwind : StateTutoBase
{
    /// <summary>
    /// Colliders owned by this state, created from prefabs during the scenario and destroyed and
    /// nulled in _Reset.
    /// </summary>
    private GameObject m_forbiddenBoatColliderFront;
    private GameObject m_forbiddenBoatColliderRear;
    private GameObject m_forbiddenBoatCollider;
    private GameObject m_ValidatedBoatCollider;

    private GameObject m_HintSailCollider;

   

    public StateTutoGoAroundBoatFrontUpwind(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager, null, true)
    {

    }

    protected override void _StartScenario()
    {
        // Unlike the downwind step, this passes 1f to Show; a missing tip singleton is skipped.
        if (TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Show(1f);

        _OnPanelShown();
    }

    private void _OnPanelShown()
    {
        m_ValidatedBoatCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineCollision = m_ValidatedBoatCollider.GetComponent<StartLineCollision>();
        // A single validation line of size 20 reports to _OnLegValidated, with -1 passed to
        // StartLineCollision as it stands.
        startLineCollision.Setup(StartLineCollision.Side.Center, 20f, _OnLegValidated, -1);
        // The AI boat may not exist yet, so its colliders are created later by a coroutine on the
        // manager's proxy, and the base start then runs.
        m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

        base._StartScenario();
    }

   
    IEnumerator _RegisterColliderOnIA()
    {
        // Polls at each frame end until the tutorial manager exposes the AI boat; no forbidden
        // collider exists before that.
        while (TutorialManager.Instance.Boat_IA_Accessor == null)
            yield return new WaitForEndOfFrame();
         
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        // The BOAT collider takes no size. The AXIS_FRONT and AXIS_REAR colliders below both get
        // the course size and share the same failure callback.
        m_forbiddenBoatCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
        forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached);


           
        m_forbiddenBoatColliderFront = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached,bassinSize);


           
        m_forbiddenBoatColliderRear = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollisionRear = m_forbiddenBoatColliderRear.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionRear.Setup(BoatIACollision.Type.AXIS_REAR, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached,bassinSize);
    }
      
 
    private void _OnForbiddenZoneReached()
    {
        // The first outcome wins: after success or failure, further forbidden contacts are
        // ignored.
        if (m_hasSucceeded || m_hasFailed)
            return;

        Debug.LogWarning("Error mission, forbidden zone reached");
        m_hasFailed = true;
    }

    private void _OnLegValidated()
    {
        // The guard keeps a crossing after a failure from counting, and keeps the green thumb from
        // being shown twice.
        if (m_hasSucceeded || m_hasFailed)
            return;

        m_hasSucceeded = true;
        if (TutorialHightlightGreenThumb.Instance)
            TutorialHightlightGreenThumb.Instance.Show();
    }

    /// <summary>
    /// Replaces the step tip with the change-sail tip and its button prompt, starts _HideHintSail,
    /// then destroys the hint collider if one is held.
    /// </summary>
    private void _OnHintSail()
    {
        Debug.LogWarning("hint sail");

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Show();

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(true);

        if (TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Hide();

        // The coroutine runs synchronously up to its first yield, so a step that is already
        // decided ends it during this call.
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

        // Waits each frame for the local user's displayed sails to report the gennaker, and gives
        // up as soon as the step is decided.
        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if (m_hasSucceeded || m_hasFailed)
                yield break;

            yield return new WaitForEndOfFrame();
        }

        // Only reached while the step is still open: the green thumb and the step tip come back,
        // and the change-sail tip goes away.
        TutorialHightlightGreenThumb.Instance.Show();
        if (TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Show();

        if (TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Hide();
    }

    /// <summary>
    /// Colliders are null-checked because the coroutine may not have run yet. The fields are nulled
    /// so a repeated reset is harmless, and the tips are hidden before the base reset.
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

        if( m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }

        if (TutorialHightlightControls.Instance != null)
            TutorialHightlightControls.Instance.Hide();

        if (TutorialTipGoAroundFrontUpwind.Instance)
            TutorialTipGoAroundFrontUpwind.Instance.Hide();
        base._Reset();
    }
}
