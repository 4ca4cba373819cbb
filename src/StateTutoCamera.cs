/*
 * A tutorial step that succeeds when the player switches camera point of view and fails if the
 * boat reaches a forbidden zone around the start line. _StartScenario places arrows at the first
 * leg's start positions, then shows a panel whose callback, _OnPanelShown, builds three
 * forbidden-zone colliders, shows the camera-button highlight and subscribes to
 * PlayerCameraController.OnPOVSwitch. The success and failure handlers each set their flag only
 * while neither flag is set, so whichever fires first decides the outcome. _Reset destroys the
 * colliders, hides the highlight, unsubscribes and removes the arrows; arrows are also removed on
 * failure and at scenario end.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTutoCamera : StateTutoBase
{
    #region Members

    /// <summary>
    /// Created in _OnPanelShown and destroyed and nulled in _Reset. All three come from the same
    /// prefab, set up for the centre, left and right sides.
    /// </summary>
    private GameObject m_forbiddenCenterCollider = null;
    private GameObject m_forbiddenLeftCollider = null;
    private GameObject m_forbiddenRightCollider = null;
    /// <summary>
    /// Arrows created in _StartScenario; emptied by _RemoveArrows.
    /// </summary>
    private List<GameObject> m_arrows = new List<GameObject>();

    #endregion

    #region StateBaseStruct Members

    public StateTutoCamera(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
                : base(stateData, index, legIndex, manager, null, true) { }

    #endregion

    #region StateBaseClass Members

    protected override void _StartScenario()
    {
        //Setup start line walls
        GameObject startCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        // This collider is temporary: it is set up only so its RotationY can orient the arrows,
        // and it is destroyed once they are placed.
        StartLineCollision startLineColliderCenter = startCollider.GetComponent<StartLineCollision>();
        startLineColliderCenter.Setup(StartLineCollision.Side.Center, m_manager.CurrentGameConfig.Course.Size, _OnForbiddenZoneReached);

        //Setup start arrows
        List<Vector3> legStartPositions = Singleton<GameplayManager>.Instance.GetLegStartPositions(0);

        // A null list counts as zero positions, so no arrows are made.
        int legStartPositionLength = legStartPositions != null ? legStartPositions.Count : 0;
        for (int i = 0; i < legStartPositionLength; i++)
        {
            GameObject startArrow = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartArrow"));
            if (startArrow != null)
            {
                startArrow.transform.position = legStartPositions[i];
                // Arrows are turned about the vertical axis by the negative of the start line's
                // RotationY; for example, a line at 30 degrees gives arrows at -30.
                startArrow.transform.eulerAngles = new Vector3(0f, -startLineColliderCenter.RotationY, 0f);

                m_arrows.Add(startArrow);
            }
        }
        Destroy(startCollider);

        if (TutorialPanel.Instance != null)
        {
            string key = "tutorial_camera_panel_mobile";
            string value = "Tu peux également changer de point de vue en appuyant sur le <color=#f39918ff>bouton de caméra</color>";
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get(key, string.Empty, value), _OnPanelShown);
        }
        else
        {
            // Without a panel the step goes on at once, so the zones and highlight are set up
            // either way.
            _OnPanelShown();
        }
    }

    private void _OnPanelShown()
    {
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Setup the forbidden zones
        m_forbiddenCenterCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineCollider = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        startLineCollider.Setup(StartLineCollision.Side.Center, courseSize, _OnForbiddenZoneReached);

        m_forbiddenLeftCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineColliderLeft = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        startLineColliderLeft.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached);

        m_forbiddenRightCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineColliderRight = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        startLineColliderRight.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached);

        // Setup the window highlights
        TutorialHighlightCameraButton[] highlights = Resources.FindObjectsOfTypeAll<TutorialHighlightCameraButton>();
        TutorialHighlightCameraButton highlight = highlights != null && highlights.Length > 0 ? highlights[0] : null;

        if(highlight != null)
        {
            highlight.Show();
        }

        // Setup the behaviours
        var playerCameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        // The POV listener is attached before the base start, which runs last, after the zones and
        // highlight exist.
        if(playerCameraController != null)
        {
            playerCameraController.OnPOVSwitch += _OnPOVSwitch;
        }

        // Call base
        base._StartScenario();
    }

    private void _OnPOVSwitch()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasSucceeded = true;
    }

    private void _RemoveArrows()
    {
        int arrowsLength = m_arrows != null ? m_arrows.Count : 0;
        for (int i = 0; i < arrowsLength; i++)
        {
            GameObject arrow = m_arrows[i];
            // Entries compare equal to null once Unity has destroyed their object, so those are
            // skipped.
            if (arrow == null)
            {
                continue;
            }

            Destroy(arrow);
        }

        // Clearing the list makes later calls from _EndScenario or _Reset do nothing.
        if (m_arrows != null)
        {
            m_arrows.Clear();
        }
    }

    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Arrows are removed at the moment of failure, not only at the end of the scenario.
        _RemoveArrows();

        m_hasFailed = true;
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        _RemoveArrows();

        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    protected override void _Reset()
    {
        if (m_forbiddenCenterCollider != null)
        {
            Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }

        if (m_forbiddenLeftCollider != null)
        {
            Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }

        if (m_forbiddenRightCollider != null)
        {
            Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }

        if (TutorialHighlightCameraButton.Instance != null)
        {
            TutorialHighlightCameraButton.Instance.Hide();
        }

        var playerCameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (playerCameraController != null)
        {
            // Removing the handler keeps a later start of this step from subscribing a second time
            // on the same controller.
            playerCameraController.OnPOVSwitch -= _OnPOVSwitch;
        }

        _RemoveArrows();

        base._Reset();
    }

    #endregion
}
