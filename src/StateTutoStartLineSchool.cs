/*
 * Runs a start-line step for the school tutorials that has no panel and no arrows. _StartScenario
 * calls _OnPanelShown directly. That method spawns three copies of one collider prefab, sized from
 * the course: the center copy reports success, and the left and right copies report failure. It
 * then starts the base scenario. The numbered subclasses only pass their constructor arguments
 * through and override _StartScenario with the same direct call, so they behave like
 * StateTutoStartLineSchool1. The first outcome sets m_hasSucceeded or m_hasFailed and blocks the
 * other, and _Reset removes anything still spawned.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTutoStartLineSchool1 : StateTutoBase
{
    /// <summary>
    /// Center collider wired to _OnStartLinePassed. It is destroyed and nulled on success or in
    /// _Reset.
    /// </summary>
    GameObject m_startlineCollider;
    /// <summary>
    /// Side colliders wired to _OnForbiddenZoneReached, so touching either one fails the step.
    /// </summary>
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;
    List<GameObject> m_arrows = new List<GameObject>();

    public StateTutoStartLineSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager, null, true)
    {
    }

    /// <summary>
    /// No panel is shown, so the colliders exist as soon as the scenario starts.
    /// </summary>
    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }

    /// <summary>
    /// Protected so the numbered subclasses can call it from their own _StartScenario.
    /// </summary>
    protected void _OnPanelShown()
    {
        // Requires m_manager, its config and its course to be non-null, because the size is read
        // without any checks.
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Start Line Collider
        Object startLineColliderRef = Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider");
        m_startlineCollider = (GameObject)Object.Instantiate(startLineColliderRef);
        StartLineCollision startLineCollision = m_startlineCollider.GetComponent<StartLineCollision>();
        startLineCollision.Setup(StartLineCollision.Side.Center, courseSize, _OnStartLinePassed);

        // Forbidden Left Collider
        m_forbiddenLeftCollider = (GameObject)Object.Instantiate(startLineColliderRef);
        StartLineCollision forbiddenLeftCollision = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenLeftCollision.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached);

        // Forbidden Right Collider
        m_forbiddenRightCollider = (GameObject)Object.Instantiate(startLineColliderRef);
        StartLineCollision forbiddenRightCollision = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenRightCollision.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached);

        // The base scenario starts only after the three colliders are in place.
        base._StartScenario();
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        // Passes both flags through to the base unchanged.
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    void _OnStartLinePassed()
    {
        // Ignored once an outcome exists, so a repeated crossing cannot set success twice or
        // override a failure.
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // All spawned objects are removed before m_hasSucceeded is set, so a side collider cannot
        // report failure afterward.
        _RemoveArrows();

        // Start Line Collider
        if (m_startlineCollider != null)
        {
            Object.Destroy(m_startlineCollider);
            m_startlineCollider = null;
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

        // Updates the base-class start-line flags before the step is marked as passed.
        ShouldHightLightStarLine = false;
        ShouldHideStartLine = true;

        m_hasSucceeded = true;
    }

    void _RemoveArrows()
    {
        // Destroyed entries compare equal to null in Unity and are skipped. Clear makes a repeat
        // call do nothing.
        int arrowCount = m_arrows != null ? m_arrows.Count : 0;
        for (int i = 0; i < arrowCount; i++)
        {
            GameObject arrow = m_arrows[i];
            if (arrow != null)
            {
                Object.Destroy(arrow);
            }
        }
        if (m_arrows != null)
        {
            m_arrows.Clear();
        }
    }

    void _OnForbiddenZoneReached()
    {
        // Failure counts only before any outcome, so hitting a side after crossing the line is
        // ignored.
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasFailed = true;
    }

    protected override void _Reset()
    {
        // Same teardown as on success. Nulling each field keeps a reset after success from
        // destroying anything twice.
        _RemoveArrows();

        // Start Line Collider
        if (m_startlineCollider != null)
        {
            Object.Destroy(m_startlineCollider);
            m_startlineCollider = null;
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

        base._Reset();
    }
}

public class StateTutoStartLineSchool10 : StateTutoStartLineSchool1
{
    /// <summary>
    /// Passes its arguments straight to StateTutoStartLineSchool1.
    /// </summary>
    public StateTutoStartLineSchool10(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }
    /// <summary>
    /// Same direct call as the parent, so this step also starts without a panel.
    /// </summary>
    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool2 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool3 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool3(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool4 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool4(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool5 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool5(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool6 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool6(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool7 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool7(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool8 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool8(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}

public class StateTutoStartLineSchool9 : StateTutoStartLineSchool1
{
    public StateTutoStartLineSchool9(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Start right away
        _OnPanelShown();
    }
}
