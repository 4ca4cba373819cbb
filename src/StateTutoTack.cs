/*
 * Runs the steering steps of the tutorial, where the player turns the boat. In each step, three
 * copies of the start-line collider prefab fail the step if touched. StateTutoTack shows a panel,
 * highlights the direction controls and alternates the displayed key. It succeeds once direction
 * input has been held for three seconds in total or the heading has turned 45 degrees. The two
 * head-wind steps skip the panel, show one fixed key, and succeed once the heading is within 7.5
 * degrees of +40 or -40. Each success check is a coroutine on the manager's CoroutineProxy that
 * waits for m_isStarted before setting m_hasSucceeded.
 */
using System.Collections;
using UnityEngine;

public class StateTutoTack : StateTutoBase
{
    /// <summary>
    /// Combined left-plus-right hold time, in seconds, that passes the step. Holding both
    /// directions in one frame adds to both counters, so the total grows twice as fast.
    /// </summary>
    const float MIN_DIR_INPUT_TIME_TO_PASS = 3.0f; // seconds
    /// <summary>
    /// Turn in degrees away from the heading read when the check begins that passes the step on its
    /// own. For example, a start heading of 10 passes above 55 or below -35.
    /// </summary>
    const float MIN_ANGLE_DONE_TO_PASS = 45.0f;

    /// <summary>
    /// Accumulated hold times, summed against MIN_DIR_INPUT_TIME_TO_PASS and zeroed only in _Reset.
    /// </summary>
    float m_directionInputLeftDownTimeS;
    float m_directionInputRightDownTimeS;

    /// <summary>
    /// Three instances of the start-line prefab, all wired to _OnForbiddenZoneReached, so touching
    /// any of them fails this step.
    /// </summary>
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    public StateTutoTack(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager, null, true)
    {
    }

    protected override void _StartScenario()
    {
        // Display text before hightlighting buttons
        if (TutorialPanel.Instance != null)
        {
            // m_startDelayS is the panel delay. _OnPanelShown runs once the panel reports shown,
            // or directly when no panel exists.
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_tack_panel", string.Empty, "Dirige ton bateau vers la droite ou la gauche à l'aide des <color=#f39918ff>boutons de direction</color>"), _OnPanelShown, m_startDelayS);
        }
        else
        {
            _OnPanelShown();
        }

        // The check starts right away rather than from the panel callback, so input held while the
        // panel is showing already counts toward the three seconds.
        m_manager.CoroutineProxy.StartCoroutine(_CheckTackStep());
    }

    void _OnPanelShown()
    {
        // Without a course nothing is spawned and base._StartScenario is not called, but the check
        // coroutine started in _StartScenario keeps running.
        if (m_manager == null ||
            m_manager.CurrentGameConfig == null ||
            m_manager.CurrentGameConfig.Course == null)
        {
            return;
        }
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Forbidden Center Collider
        m_forbiddenCenterCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCenterCollision = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        forbiddenCenterCollision.Setup(StartLineCollision.Side.Center, courseSize, _OnForbiddenZoneReached);

        // Forbidden Left Collider
        m_forbiddenLeftCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenLeftCollision = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenLeftCollision.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached);

        // Forbidden Right Collider
        m_forbiddenRightCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenRightCollision = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenRightCollision.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached);

        // Buttons Highlight
        TutorialHightlightControls[] controls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        TutorialHightlightControls buttons = (controls != null && controls.Length > 0) ? controls[0] : null;
        if (buttons != null)
        {
            buttons.Show();
        }

        // Arrows
        {
            if(TutorialKeyDisplayManager.Instance)
            {
                // Starts the key display on LEFT. _SwitchLeftRight then flips it every 1.5
                // seconds.
                TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.LEFT);
            }
        }

        m_manager.CoroutineProxy.StartCoroutine(_SwitchLeftRight());
        base._StartScenario();
    }

    /// <summary>
    /// Loops with no exit condition, toggling the displayed key every 1.5 seconds: LEFT becomes
    /// RIGHT, and anything else becomes LEFT.
    /// </summary>
    IEnumerator _SwitchLeftRight()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.5f);

            if (TutorialKeyDisplayManager.Instance.currentKeyDisplayed == TutorialKeyDisplayManager.listOfKeyType.LEFT)
            {
                TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.RIGHT);
            } else {
                TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.LEFT);
            }
        }
    }

    IEnumerator _CheckTackStep()
    {
        // Exits at once if an outcome already exists.
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }

        // Reference heading, read once. The angle condition compares against it every frame.
        float startRotY = Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees;
        // The loop ends as soon as either goal is met. For example, left held 1.2 s plus right
        // held 1.8 s makes 3.0 s, or the heading moving from 10 to 56 gives a 46-degree change.
        while ((m_directionInputLeftDownTimeS + m_directionInputRightDownTimeS) < MIN_DIR_INPUT_TIME_TO_PASS &&
            Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - startRotY) < MIN_ANGLE_DONE_TO_PASS)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            // Both the on-screen buttons and the arrow keys count. Each held direction adds the
            // frame's Time.deltaTime.
            if ((OnScreenInput.Instance != null && OnScreenInput.Instance.IsLeftDown) || Input.GetKey("left"))
            {
                m_directionInputLeftDownTimeS += Time.deltaTime;
            }
            if ((OnScreenInput.Instance != null && OnScreenInput.Instance.IsRightDown) || Input.GetKey("right"))
            {
                m_directionInputRightDownTimeS += Time.deltaTime;
            }
            // One sample per frame, taken at the end of the frame.
            yield return new WaitForEndOfFrame();
        }

        // Wait untill the countdown has finished
        while (!m_isStarted)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return null;
        }

        // Checked again because a failure set during the last wait is not seen by the loop once
        // m_isStarted turns true.
        if (m_hasFailed)
        {
            yield break;
        }

        // Success is set only after m_isStarted is true and only if no forbidden collider has
        // fired.
        m_hasSucceeded = true;
    }

    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Failure is recorded only while no outcome exists. The check coroutine polls m_hasFailed
        // and stops when it is set.
        m_hasFailed = true;
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if(TutorialKeyDisplayManager.Instance)
        {
           // Hides the key display when the step ends.
           TutorialKeyDisplayManager.Instance.Hide();
        }
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    protected override void _Reset()
    {
        // Zeroing the hold times lets a retried step count input from scratch.
        m_directionInputLeftDownTimeS = 0.0f;
        m_directionInputRightDownTimeS = 0.0f;

        // Forbidden Center Collider
        if (m_forbiddenCenterCollider != null)
        {
            Object.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }
        // Forbidden Left Collider
        if (m_forbiddenLeftCollider != null)
        {
            Object.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }
        // Forbidden Right Collider
        if (m_forbiddenRightCollider != null)
        {
            Object.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }
        // Buttons Highlight
        if (TutorialHightlightControls.Instance != null)
        {
            // Hides the control highlight shown in _OnPanelShown, then the key display, before the
            // base reset.
            TutorialHightlightControls.Instance.Hide();
        }
        if(TutorialKeyDisplayManager.Instance)
        {
           TutorialKeyDisplayManager.Instance.Hide();
        }
        base._Reset();
    }
}

/// <summary>
/// Head-wind variant with no panel and one fixed RIGHT key, which succeeds once the heading is
/// close to +40 degrees.
/// </summary>
public class StateTutoTackHeadWind3_1 : StateTutoBase
{
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    public StateTutoTackHeadWind3_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager, null, true)
    {
    }

    protected override void _StartScenario()
    {
        // The colliders are spawned before the check coroutine starts, and neither waits for a
        // panel.
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckTackStep());
    }

    void _OnPanelShown()
    {
        // Reads the course size without null checks, so the manager, its config and its course
        // must all be set.
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Forbidden Center Collider
        m_forbiddenCenterCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCenterCollision = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        forbiddenCenterCollision.Setup(StartLineCollision.Side.Center, courseSize, _OnForbiddenZoneReached, 2);

        // Forbidden Left Collider
        m_forbiddenLeftCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenLeftCollision = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenLeftCollision.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached, 2);

        // Forbidden Right Collider
        m_forbiddenRightCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenRightCollision = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenRightCollision.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached, 2);

        // Buttons Highlight
        TutorialHightlightControls[] controls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        TutorialHightlightControls buttons = (controls != null && controls.Length > 0) ? controls[0] : null;
        if (buttons != null)
        {
            buttons.Show();
        }

        // Arrows
        {
            if(TutorialKeyDisplayManager.Instance)
            {
                // Shows RIGHT with a second argument of true. Unlike in StateTutoTack, no
                // coroutine switches it afterward.
                TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.RIGHT, true);
            }
        }

        base._StartScenario();
    }

    IEnumerator _CheckTackStep()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }
        // Keeps waiting while the heading is more than 7.5 degrees from 40, so any heading from
        // 32.5 to 47.5 inclusive passes. For example, 45 is 5 off and passes, while 30 is 10 off
        // and keeps waiting.
        while (Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - 40.0f) > 7.5f)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        // Wait untill the countdown has finished
        while (!m_isStarted)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            // Yields one frame at a time until m_isStarted is true, stopping early on failure.
            yield return null;
        }

        if (m_hasFailed)
        {
            yield break;
        }

        // Marks success, then shows the green-thumb highlight.
        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if(TutorialKeyDisplayManager.Instance)
        {
           // Clears the key display instead of hiding it as StateTutoTack does.
           TutorialKeyDisplayManager.Instance.Clear();
        }
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Only the first outcome counts. _CheckTackStep stops when it sees this flag.
        m_hasFailed = true;
    }

    /// <summary>
    /// Tears down the three colliders, hides the control highlight and clears the keys. This
    /// variant has no hold times to reset.
    /// </summary>
    protected override void _Reset()
    {
        // Forbidden Center Collider
        if (m_forbiddenCenterCollider != null)
        {
            Object.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }
        // Forbidden Left Collider
        if (m_forbiddenLeftCollider != null)
        {
            Object.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }
        // Forbidden Right Collider
        if (m_forbiddenRightCollider != null)
        {
            Object.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }
        // Buttons Highlight
        if (TutorialHightlightControls.Instance != null)
        {
            TutorialHightlightControls.Instance.Hide();
        }
        if(TutorialKeyDisplayManager.Instance)
        {
           TutorialKeyDisplayManager.Instance.Clear();
        }
        base._Reset();
    }
}

/// <summary>
/// Mirror of StateTutoTackHeadWind3_1: the displayed key is LEFT and the target heading is -40
/// degrees.
/// </summary>
public class StateTutoTackHeadWind3_2 : StateTutoBase
{
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    public StateTutoTackHeadWind3_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager, null, true)
    {
    }

    protected override void _StartScenario()
    {
        // Colliders first, then the heading check, with no panel in between.
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckTackStep());
    }

    void _OnPanelShown()
    {
        // Like the +40 variant, this reads the course size with no null checks.
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Forbidden Center Collider
        m_forbiddenCenterCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCenterCollision = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        forbiddenCenterCollision.Setup(StartLineCollision.Side.Center, courseSize, _OnForbiddenZoneReached, 2);

        // Forbidden Left Collider
        m_forbiddenLeftCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenLeftCollision = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenLeftCollision.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached, 2);

        // Forbidden Right Collider
        m_forbiddenRightCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenRightCollision = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenRightCollision.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached, 2);

        // Buttons Highlight
        TutorialHightlightControls[] controls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        TutorialHightlightControls buttons = (controls != null && controls.Length > 0) ? controls[0] : null;
        if (buttons != null)
        {
            buttons.Show();
        }
        // Arrows
        {
            if(TutorialKeyDisplayManager.Instance)
            {
                // LEFT with true, left unchanged for the whole step.
                TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.LEFT, true);
            }
        }
        base._StartScenario();
    }

    IEnumerator _CheckTackStep()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }
        // Subtracting -40 measures the distance from -40, so headings from -47.5 to -32.5 pass.
        // For example, -36 is 4 off and passes, while -50 is 10 off and keeps waiting.
        while (Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - -40.0f) > 7.5f)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        // Wait untill the countdown has finished
        while (!m_isStarted)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return null;
        }

        // Catches a failure set during the last frame of the wait above.
        if (m_hasFailed)
        {
            yield break;
        }

        // Success, then the green-thumb highlight, as in the +40 variant.
        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if(TutorialKeyDisplayManager.Instance)
        {
           // Clears the fixed LEFT key when the step ends.
           TutorialKeyDisplayManager.Instance.Clear();
        }
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // The first outcome wins. _CheckTackStep stops once this is set.
        m_hasFailed = true;
    }

    /// <summary>
    /// Same teardown as the +40 variant: colliders, control highlight, then key display.
    /// </summary>
    protected override void _Reset()
    {
        // Forbidden Center Collider
        if (m_forbiddenCenterCollider != null)
        {
            Object.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }
        // Forbidden Left Collider
        if (m_forbiddenLeftCollider != null)
        {
            Object.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }
        // Forbidden Right Collider
        if (m_forbiddenRightCollider != null)
        {
            Object.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }
        // Buttons Highlight
        if (TutorialHightlightControls.Instance != null)
        {
            TutorialHightlightControls.Instance.Hide();
        }
        if(TutorialKeyDisplayManager.Instance)
        {
           TutorialKeyDisplayManager.Instance.Clear();
        }
        base._Reset();
    }
}
