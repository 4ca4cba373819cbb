/*
 * Runs a tutorial step built on StateTutoBuoys2 that raises an AI turn order and fails the local
 * player on reaching zones attached to the AI boat. _StartScenario sets legGate to 1, shows the
 * three-length tip and runs _OnPanelShown. That method places a start-line collider flagged
 * IA_only, whose callback starts TurnIA, and starts _RegisterColliderOnIA before handing over to
 * base._OnPanelShown. The coroutine waits for the AI boat accessor and then attaches two collision
 * helpers to it, both reporting to _OnForbiddenZoneReached. The callbacks share the base flags
 * m_hasSucceeded and m_hasFailed.
 */
using System.Collections;
using UnityEngine;

public class StateTutoThreeLenghPrio : StateTutoBuoys2
{
    /// <summary>
    /// Center start-line collider flagged IA_only; its callback triggers the AI turn.
    /// </summary>
    private GameObject m_IA_turnCollider;
    private GameObject m_forbiddenBoatColliderFront;
    private GameObject m_forbiddenBoatCollider;
    private GameObject m_ValidatedBoatCollider;
    private GameObject m_HintSailCollider;

    public StateTutoThreeLenghPrio(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) 
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // legGate is a base field and is set before _OnPanelShown runs.
        legGate = 1;

        if (TutorialTipThreeLengthPrio.Instance)
        {
            TutorialTipThreeLengthPrio.Instance.Show();
        }

        _OnPanelShown();
    }

    protected override void _OnPanelShown()
    {
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        m_IA_turnCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCollisionCenter = m_IA_turnCollider.GetComponent<StartLineCollision>();
        // This collider is given legId -1 instead of a leg number.
        forbiddenCollisionCenter.Setup(StartLineCollision.Side.Center, bassinSize, _OnTurnZoneReached, legId: -1);
        forbiddenCollisionCenter.IA_only = true;
        // The AI boat accessor may still be null here, so its colliders are attached later by a
        // coroutine.
        m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

       

        base._OnPanelShown();
    }

    private IEnumerator _RegisterColliderOnIA()
    {
        // Polls once per frame; while the accessor stays null, no boat colliders are made.
        while (TutorialManager.Instance.Boat_IA_Accessor == null)
        {
            yield return new WaitForEndOfFrame();
        }

        float bassinSize = m_manager.CurrentGameConfig.Course.Size;
        m_forbiddenBoatCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
        // The BOAT collider gets 50 and the AXIS_FRONT collider gets the course size; both report
        // to the same failure callback.
        forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, 50f);
        m_forbiddenBoatColliderFront = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
        BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
        forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);
    }

    private void _OnTurnZoneReached()
    {
        m_manager.CoroutineProxy.StartCoroutine(TurnIA());
    }

    /// <summary>
    /// Raises IA_turnLeftOrder and lowers it once user 1's displayed heading leaves the range
    /// (-125, 0]. Starting at -60, the order stays raised frame after frame until the heading
    /// reaches -125 or below. Starting at 10, the loop ends at once and the order is lowered in the
    /// same frame.
    /// </summary>
    private IEnumerator TurnIA()
    {
        TutorialManager.Instance.IA_turnLeftOrder = true;

        while (Singleton<UsersManager>.Instance.GetUserById(1, false).BoatData.DisplayedState.Rotation.HeadingDegrees > -125f && Singleton<UsersManager>.Instance.GetUserById(1, false).BoatData.DisplayedState.Rotation.HeadingDegrees <= 0f)
        {
            yield return new WaitForEndOfFrame();
        }

        TutorialManager.Instance.IA_turnLeftOrder = false;
    }

    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }
        // Logs only the first failure, because later calls return above.
        Debug.LogWarning("Error mission, forbidden zone reached");
        m_hasFailed = true;
    }

    /// <summary>
    /// Marks success once and shows the green thumb if one exists.
    /// </summary>
    private void _OnLegValidated()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }
        m_hasSucceeded = true;
        if (TutorialHightlightGreenThumb.Instance)
        {
            TutorialHightlightGreenThumb.Instance.Show();
        }
    }


    /// <summary>
    /// Switches tips: shows the change-sail tip with its button prompt and hides the go-around tip,
    /// then relies on _HideHintSail to reverse this.
    /// </summary>
    private void _OnHintSail()
    {
        Debug.LogWarning("hint sail");
        if (TutorialTipChangeSail.Instance)
        {
            TutorialTipChangeSail.Instance.Show();
        }

        if (TutorialTipChangeSail.Instance)
        {
            TutorialTipChangeSail.Instance.OrderPressButton(true);
        }

        if (TutorialTipGoAroundBackUpwind.Instance)
        {
            TutorialTipGoAroundBackUpwind.Instance.Hide();
        }

        m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());

        // Destroyed and nulled after the first call, so later calls skip this.
        if (m_HintSailCollider != null)
        {
            GameObject.Destroy(m_HintSailCollider);
            m_HintSailCollider = null;
        }
    }

    private IEnumerator _HideHintSail()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }

        // Waits per frame until the local boat's sails report IsInGennaker, stopping early if the
        // step gets an outcome.
        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if (m_hasSucceeded || m_hasFailed)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        // Once the gennaker is up, the tips switch back and the green thumb shows.
        TutorialHightlightGreenThumb.Instance.Show();   

        if (TutorialTipGoAroundBackUpwind.Instance)
        {
            TutorialTipGoAroundBackUpwind.Instance.Show();
        }

        if (TutorialTipChangeSail.Instance)
        {
            TutorialTipChangeSail.Instance.Hide();
        }
    }

    /// <summary>
    /// Each field is null-checked, so colliders that were never created are skipped.
    /// </summary>
    protected override void _Reset()
    {
        if (m_forbiddenBoatCollider != null)
        {
            GameObject.Destroy(m_forbiddenBoatCollider);
            m_forbiddenBoatCollider = null;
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
        {
            TutorialHightlightControls.Instance.Hide();
        }

        if (TutorialTipThreeLengthPrio.Instance)
        {
            TutorialTipThreeLengthPrio.Instance.Hide();
        }
        base._Reset();
    }
}
