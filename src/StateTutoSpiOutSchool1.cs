/*
 * A tutorial step that passes once the local user's displayed sails are in gennaker and
 * m_isStarted is true, and fails if the boat touches any of three start-line triggers.
 * _StartScenario fixes legGate first. _OnPanelShown then builds the centre, left and right
 * triggers with legGate + 1, enables the right sail button and its tip, and runs the base start.
 * _CheckSpi polls through the manager's coroutine proxy. Subclasses change only legGate and the
 * polling coroutine, and rely on this class's _Reset and _EndScenario to clear the triggers and
 * the press-button prompt.
 */
using System.Collections;
using UnityEngine;

public class StateTutoSpiOutSchool1 : StateTutoBase
{
    const float MIN_DIR_INPUT_TIME_TO_PASS = 2.0f;      
    const float MIN_ANGLE_DONE_TO_PASS = 30.0f;

    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;
    /// <summary>
    /// Protected so subclasses can set it before _OnPanelShown. The triggers receive legGate + 1: 2
    /// here gives 3, 3 in StateTutoSpiInSchool1 gives 4, and 4 in StateTutoSpiOutSchool2 gives 5.
    /// </summary>
    protected int legGate = 1;
    public StateTutoSpiOutSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) { }

    protected override void _StartScenario()
    {
        legGate = 2;
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckSpi());
    }    

    protected  void _OnPanelShown()
    {
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        m_forbiddenCenterCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision forbiddenCenterCollision = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // All three triggers route to the same failure handler, so touching any side ends the step
        // the same way.
        forbiddenCenterCollision.Setup(StartLineCollision.Side.Center, bassinSize, _OnForbiddenZoneReached, legGate + 1);
        m_forbiddenLeftCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision forbiddenLeftCollision = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenLeftCollision.Setup(StartLineCollision.Side.Left, bassinSize, _OnForbiddenZoneReached, legGate + 1);
        m_forbiddenRightCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision forbiddenRightCollision = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenRightCollision.Setup(StartLineCollision.Side.Right, bassinSize, _OnForbiddenZoneReached, legGate + 1);

        if(TutorialUI.Instance)
            TutorialUI.Instance.SetButtonRightSail(true);
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.Show();
        
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(true);
        
        base._StartScenario();
    }

    /// <summary>
    /// Private and not virtual, so a subclass that starts its own _CheckSpi runs that copy instead
    /// of this one. It waits each end of frame for the gennaker, then each frame for m_isStarted,
    /// and only m_hasFailed aborts either wait.
    /// </summary>
    IEnumerator _CheckSpi()
    {     
        if (m_hasSucceeded || m_hasFailed)
            yield break;
        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if (m_hasFailed)
                yield break;
            yield return new WaitForEndOfFrame();
        }


        while (!m_isStarted)
        {
            if (m_hasFailed)
                yield break;
           yield return null;
        }
        // Rechecked after the last wait so that a failure arriving on the same frame as the start
        // still wins.
        if (m_hasFailed)
            yield break;
        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    /// <summary>
    /// The press-button prompt is withdrawn at the end as well as on reset, so it does not stay on
    /// screen into the next step.
    /// </summary>
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(false);
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    /// <summary>
    /// First outcome wins, and unlike the sibling steps it logs nothing on failure.
    /// </summary>
    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
            return;

        m_hasFailed = true;
    }

    /// <summary>
    /// Destroys and nulls only the triggers that exist, so resetting twice or before _OnPanelShown
    /// is harmless.
    /// </summary>
    protected override void _Reset()
    {
        if (m_forbiddenCenterCollider != null)
        {
            GameObject.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }

        if (m_forbiddenLeftCollider != null)
        {
            GameObject.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }

        if (m_forbiddenRightCollider != null)
        {
            GameObject.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }

        if (TutorialHightlightControls.Instance != null)
            TutorialHightlightControls.Instance.Hide();

        if(TutorialTipChangeSail.Instance)
            TutorialTipChangeSail.Instance.OrderPressButton(false);
        base._Reset();
    }
}
