/*
 * Runs the tutorial step where the player must cross the starting line. _StartScenario shows a
 * translated panel and, once the panel reports shown (or at once when there is no panel),
 * _OnPanelShown spawns three copies of one collider prefab. The center copy reports success, and
 * the left and right copies report failure. It also places arrows at the leg 0 start positions.
 * Whichever outcome comes first sets m_hasSucceeded or m_hasFailed and blocks the other, and
 * _Reset destroys whatever spawned objects remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTutoStartLine : StateTutoBase
{
    /// <summary>
    /// Center copy of the collider prefab, wired to _OnStartLinePassed. It is destroyed and nulled
    /// on success or in _Reset.
    /// </summary>
    GameObject m_startlineCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;
    /// <summary>
    /// Arrow objects spawned in _OnPanelShown. _RemoveArrows destroys them and empties the list.
    /// </summary>
    List<GameObject> m_arrows = new List<GameObject>();

    public StateTutoStartLine(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager, null, true)
    {
    }

    protected override void _StartScenario()
    {
        // Display the panel before showing the starting line
        if (TutorialPanel.Instance != null)
        {
            // m_startDelayS is passed as the panel's delay, and _OnPanelShown is the callback the
            // panel runs once shown. The literal is the fallback text for the translation key.
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_start_line_panel", string.Empty, "Bien!\nMaintenant passe la <color=#4bec09ff>ligne de départ</color> dans le sens indiqué"), _OnPanelShown, m_startDelayS);
        }
        else
        {
            _OnPanelShown();
        }
    }

    void _OnPanelShown()
    {
        // Fallback length used when the manager, its config or its course is missing. Otherwise
        // the course size is what all three colliders are set up with.
        float courseSize = 1000;
        if (m_manager != null && m_manager.CurrentGameConfig != null && m_manager.CurrentGameConfig.Course != null)
        {
            courseSize = m_manager.CurrentGameConfig.Course.Size;
        }

        // Start Line Collider
        Object startLineColliderRef = Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider");
        // All three colliders are instances of the same loaded prefab. Only the Side given to
        // Setup and the callback differ between them.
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

        // Starting Arrows
        List<Vector3> legStartPositionList = Singleton<GameplayManager>.Instance.GetLegStartPositions(0);
        // A null list gives zero arrows. Each arrow sits at one start position of leg 0 and copies
        // only the Y rotation of the center collider, so every arrow faces the same way.
        int arrowCount = legStartPositionList != null ? legStartPositionList.Count : 0;
        for (int i = 0; i < arrowCount; i++)
        {
            GameObject arrow = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartArrow"));
            if (arrow != null)
            {
                arrow.transform.position = legStartPositionList[i];
                arrow.transform.eulerAngles = new Vector3(0.0f, startLineCollision.RotationY, 0.0f);
                m_arrows.Add(arrow);
            }
        }
        // The base scenario starts only after the colliders and arrows exist.
        base._StartScenario();
    }

    void _OnStartLinePassed()
    {
        // The first outcome wins: once the step has failed or succeeded, a later crossing does
        // nothing.
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Everything spawned is removed before success is set, so no side collider is left to
        // report a failure afterward.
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

        ShouldHightLightStarLine = false;
        ShouldHideStartLine = true;

        m_hasSucceeded = true;
    }

    void _RemoveArrows()
    {
        // In Unity a destroyed arrow compares equal to null, so it is skipped instead of being
        // destroyed twice. Clearing the list makes a repeat call do nothing.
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
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Failure is recorded only while no outcome exists, so touching a side collider after
        // crossing is ignored.
        m_hasFailed = true;
    }

    protected override void _Reset()
    {
        // Repeats the teardown done on success. Each field is nulled, so a reset that follows a
        // success destroys nothing twice.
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
